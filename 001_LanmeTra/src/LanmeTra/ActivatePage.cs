using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using LanraVia.Helper;
using LanraVia.Localization;

namespace LanmeTra
{
	/// <summary>
	/// Licence entry: name, e-mail, serial-no and activation key are packed into a UserId the way
	/// LanraVia.Helper.Activation stores it, and Activation checks them. Only an accepted entry is
	/// saved in App.Settings.UserId and replaces App.UserActivation; a refused one leaves the
	/// running trial as it is and shows Activation's errors.
	/// </summary>
	[Activity(Theme = "@android:style/Theme.Holo.Light.Dialog", ExcludeFromRecents = true)]
	public class ActivatePage : Activity
	{
		/// <summary>
		/// The field separator of Activation.UserId.
		/// </summary>
		const char sep = '#';

		EditText txtName, txtEmail, txtSerial, txtKey;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.ActivatePage);

			this.Title = AppResources.ActivateAppTitle;

			var current = App.UserActivation;
			FindViewById<TextView>(Resource.Id.ActivateMessage).Text = AppResources.ActivatePageMessage + "\n"
				+ (current != null && current.Ok ? AppResources.ActivateStatusOk : AppResources.ActivateStatusDemo);

			txtName = FindViewById<EditText>(Resource.Id.ActivateName);
			txtName.Hint = AppResources.TextLoginUsername;
			txtEmail = FindViewById<EditText>(Resource.Id.ActivateEmail);
			txtEmail.Hint = "E-Mail";
			txtSerial = FindViewById<EditText>(Resource.Id.ActivateSerial);
			txtSerial.Hint = "Serial-no, e.g. 12345-23456-34567";
			txtKey = FindViewById<EditText>(Resource.Id.ActivateKey);
			txtKey.Hint = "Activation key";

			// The entry stored so far.
			if (current != null)
			{
				txtName.Text = current.Name ?? "";
				txtEmail.Text = current.EMail ?? "";
				txtSerial.Text = current.Serial ?? "";
				txtKey.Text = current.ActivationKey ?? "";
			}

			FindViewById<Button>(Resource.Id.ActivateBtnOk).Click += new EventHandler(btnOk_Click);
			var btnCancel = FindViewById<Button>(Resource.Id.ActivateBtnCancel);
			btnCancel.Text = AppResources.AppBarCancelText;
			btnCancel.Click += (s, e) => { this.Finish(); };
		}

		void btnOk_Click(object sender, EventArgs e)
		{
			string deviceid = App.HelperOS.GetUniqueDeviceId();
			string userid = txtName.Text.Trim() + sep + txtEmail.Text.Trim() + sep + txtSerial.Text.Trim() + sep + deviceid + sep + txtKey.Text.Trim();

			var activation = new Activation(userid, deviceid, (msg) => HelperAndroid.MessageBox(msg, "", false, true));
			HelperAndroid.HideKeyboard(this, txtKey);
			if (activation.Ok)
			{
				App.Settings.UserId = activation.UserId;
				App.UserActivation = activation;
				HelperAndroid.MessageBoxOk(AppResources.ActivatePageSuccess, this, (s, ev) => { this.Finish(); });
			}
			else
			{
				string message = AppResources.ActivatePageNoSuccess;
				if (!string.IsNullOrEmpty(activation.Error))
					message += "\n" + activation.Error;
				HelperAndroid.MessageBoxOk(message, this, null);
			}
		}
	}
}
