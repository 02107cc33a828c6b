/*
 * Checks an online XML feed for a newer release of the running app. The constructor parses the
 * app's four-part version. CheckUpdate then downloads and deserialises the feed, finds the entry
 * with the same name and compares packed versions. When the feed entry is newer, it fetches that
 * entry's readme and builds an HTML notice. Result and Html expose the outcome, and Result reads
 * Checking until CheckUpdate has finished.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using LanraVia;
using LanraVia.Localization;

namespace LanmeTra
{
	public class OnlineUpdate
	{
		public class UpdateInfoApp
		{
			public string Name;
			public DateTime Date;
			public int Major;
			public int Minor;
			public int Build;
			public int Revision;
			public string Comment_de;
			public string Comment_en;
			public int Filesize;
			public string Download;
            public string Readme;

            internal string VersionString { get { return string.Format("{0}.{1}.{2}.{3}", Major, Minor, Build, Revision); } }
            internal long VersionLong { get { return ((long)Major << 48) + ((long)Minor << 32) + ((long)Build << 16) + Revision; } }
        }
		public class UpdateInfo
		{
			public List<UpdateInfoApp> Apps;
			public UpdateInfo()
			{ Apps = new List<UpdateInfoApp>();
			}
		}
		string _updateXmlFile;
        UpdateInfoApp _currentApp;

        string _html;
        /// <summary>
        /// Newlines in the stored text become &lt;br&gt; so that plain readme or error text renders
        /// as HTML lines.
        /// </summary>
        public string Html { get { if (!string.IsNullOrEmpty(_html)) { return _html.Replace("\n", "<br>"); } else { return ""; } } }
		/// <summary>
		/// NewVersion is an alias with the same value as HasUpdate.
		/// </summary>
		public enum eResult { Checking, NoUpdate, HasUpdate, Error, NewVersion = HasUpdate}
		eResult _result; public eResult Result { get { return _result; } }
		public OnlineUpdate(string updatexml, string appversion, string appname)
		{
            string[] parts = appversion.Split('.');
            // A version without exactly four dot-separated parts leaves the feed address and the
            // current app unset. int.Parse below throws on any part that isn't a whole number.
            if (parts.Length != 4) { return; }
			_updateXmlFile = updatexml;
			_result = eResult.Checking;
            _currentApp = new UpdateInfoApp
            {   Name = appname,
                Major = int.Parse(parts[0]),
                Minor = int.Parse(parts[1]),
                Build = int.Parse(parts[2]),
                Revision = int.Parse(parts[3])
            };
		}
		public async Task CheckUpdate()
		{ _html = ""; _result = eResult.Checking;
			HelperWeb.DownloadResult result1 = await HelperWeb.DownloadAsyncResult(_updateXmlFile, HelperWeb.eWhat.text);
            // On a failed feed download, Html carries the download's error message instead of a
            // notice.
            if (!result1.IsOk) { _result = eResult.Error; _html = result1.ErrorMessage; }
            else
            { _result = eResult.NoUpdate;
                // A feed that fails to deserialise leaves info null, so the result stays NoUpdate
                // with empty Html. A feed with no entry of this name ends the same way.
                UpdateInfo info = HelperX.DeserialiseXmlString<UpdateInfo>(result1.ResultAsString, out Exception ex);
                if (info != null)
				{ foreach (UpdateInfoApp app in info.Apps)
					{ if (app.Name == _currentApp.Name)
						{ if (app.VersionLong > _currentApp.VersionLong )
							{ HelperWeb.DownloadResult result2 = await HelperWeb.DownloadAsyncResult(app.Readme, HelperWeb.eWhat.text);
								string readmetxt;
								// A failed readme download still reports the update, with the
								// error message shown where the readme text would go.
								if (result2.IsOk) { readmetxt = result2.ResultAsString; }
								else { readmetxt = result2.ErrorMessage; }
								_html = AppResources.TextNewVersion + app.VersionString + "<br>" +
									HelperX.HtmlLink(app.Download) + "<br><br>" +
									(AppResources.ResourceLanguage == "de" ? app.Comment_de : app.Comment_en) +
									"<br>" + readmetxt + "<br>";
								_result = eResult.HasUpdate;
							}
							else
							{ _html = AppResources.TextNoNewVersion;
							}
							// Only the first entry whose name matches is examined, whether or not
							// it turned out to be newer.
							break;
						}
					}
				}
			}
		}
	}
}
