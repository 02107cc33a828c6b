/*
 * Tracks whether the app runs activated or in a limited trial. The constructor records the start
 * time and device id, then assigns the stored user id, which splits into name, e-mail, serial,
 * device id and activation key. Each setter checks its value and appends problems to Error instead
 * of throwing. Ok needs an empty Error and a 35-character key; until then, TitleExpire counts down
 * the trial minutes and calls the supplied callback when they run out.
 */
using LanraVia.Db;
using LanraVia.Localization;
using LanraVia.Portal;
using System;

namespace LanraVia.Helper
{
	public class Activation
	{
		const double max_demo_minutes = 10;
		public string Error;
		string name;
		public bool Ok { get { return string.IsNullOrEmpty(Error) && !string.IsNullOrEmpty(ActivationKey) && ActivationKey.Length == 35; } }
		public string ActivationKey { get; set; }
		public string TitleExpire
		{
			get
			{
				if (Ok)
				{ return "";
				}
				else
				{ double demomin = max_demo_minutes - (DateTime.Now - startapp).TotalMinutes;
					if (demomin > 0) return " (Trial " + System.Math.Round(demomin) + "min)"; else DemoFinishEndApp(AppResources.DemoMessage); return "";
				}
			}
		}
		public string Name
		{
			get { return name; }
			set {
				// Names shorter than three characters after trimming are rejected and noted in
				// Error.
				if (value.Trim().Length >= 3)
				{ name = value.Trim();
				}
				else
					HelperX.AddToString(ref Error, ", ", "Name too short");
			}
		}
		string serial;
		public string Serial
		{
			get { return serial; }
			set{ if (PlatformDependand.OS_Platform == PlatformDependand.OS.Android)
				{ string s = value.Trim();
					// On Android a serial must be 17 characters long with exactly two dashes
					// removed, as in the example message; other platforms accept it unchecked.
					if (s.Length == 17 && s.Replace("-", "").Length == 15)
					{ serial = s;
					}
					else
					{ HelperX.AddToString(ref Error, ", ", "Serial-no must have 15 digits only, e.g. 12345-23456-34567");
					}
				}
				else
				{ serial = value;
				}
			}
		}
		string email;
		public string EMail
		{
			get { return email; }
			set { if (HelperX.IsProperEmail(value))
					{ email = value.Trim();
				} else HelperX.AddToString(ref Error, ", ", "EMail wrong format");
			}
		}
		public string DeviceID8
		{ get
			{ string email_clean = email.ToLower().Replace(" ", "");
                // The hash is formatted in hexadecimal with at least four digits, then left-padded
                // to eight. For example, 0x1A2B gives "00001A2B", while a negative hash already
                // yields eight digits.
                string result = email_clean.GetHashCode().ToString("X4");
                if (result.Length < 8) result = (new String('0', 8 - result.Length)) + result;
                return result;
            }

        }
		string deviceid, saved_deviceid;
		char sep = '#';
		/// <param name="demoendap">function to end Activity in Android</param>
		public Activation(string userid, string this_deviceid, Action<string> demoendap)
		{
			// The device id must be set before UserId is assigned, because that setter compares it
			// with the saved one.
			deviceid = this_deviceid;
			startapp = DateTime.Now;
			DemoFinishEndApp = demoendap;
			this.UserId = userid;  //Sets activation key
		}
		System.Action<string> DemoFinishEndApp;
		DateTime startapp;
		public string UserId
		{
            get	{ string te = Name + sep + EMail + sep + Serial + sep + deviceid + sep + ActivationKey; 
                    return Encrypt(te); }
			set{ string decry = Decrypt(value);
                string[] tab = decry.Split(sep);  //sep = '#';
                // Exactly five '#'-separated fields are needed, so a '#' inside any field breaks
                // the record into demo mode. Assigning through the properties runs their checks.
                if (tab.Length == 5)
                { Name = tab[0]; EMail = tab[1]; Serial = tab[2]; saved_deviceid = tab[3]; ActivationKey = tab[4];
                    if (!string.IsNullOrEmpty(deviceid) && deviceid != saved_deviceid)
                    {
                        // The mismatch message replaces, rather than appends to, any errors that
                        // earlier setters have reported.
                        Error = AppResources.ActivateStatusDemo + "\nDeviceId mismatch, now: " + deviceid + ", saved: " + saved_deviceid;
                    }
                }
                else 
				{ name = ""; email = ""; serial = ""; saved_deviceid = ""; ActivationKey = "";
					Error = AppResources.ActivateStatusDemo;
				}
			}
		}
		private string Encrypt(string uid)
		{ return uid;
		}
		private string Decrypt(string uid)
		{ return uid;
		}
	}
}
