/*
 * A dialog-style activity that asks for a name and returns it to the caller. CreateIntentForReturn
 * packs the title, the prompt, the initial text and a list of names to refuse, and OnCreate
 * applies them. OK finishes with Result.Ok and a "newname" extra, unless the entry is empty or
 * already taken.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Widget;

using LanraVia.Localization;

namespace LanmeTra
{
	[Activity(Theme = "@android:style/Theme.Holo.Light.Dialog", ExcludeFromRecents = true)]
	public class NameDbObject : Activity
	{
		internal static Intent CreateIntentForReturn(Context context, string title, string message, string input, List<string> nonames = null)
		{
			var intent = new Intent(context, typeof(NameDbObject));
			intent.PutExtra("title", title);
			intent.PutExtra("message", message);
			intent.PutExtra("input", input);
			intent.PutStringArrayListExtra("nonames", nonames);
			return intent;
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.NewDatabase);

			string title = this.Intent.GetStringExtra("title");
			if (title != null)
			{
				this.Title = title;
			}
			string message = this.Intent.GetStringExtra("message");
			if (message != null)
			{
				TextView tv = FindViewById<TextView>(Resource.Id.txtTitle);
				tv.Text = message;
			}
			string input = this.Intent.GetStringExtra("input");
			if (input != null)
			{
				// The edit box is bound only when an input extra is present; the shown callers
				// always pass one, either the current name or "".
				txtNewname = FindViewById<EditText>(Resource.Id.txtNewDB);
				txtNewname.Text = input;
				// A prompt containing this phrase switches the field to numeric input.
				if (message.Contains(" new total distance "))
				{
					this.txtNewname.InputType = InputTypes.ClassNumber;
				}
			}
			Nonames = this.Intent.GetStringArrayListExtra("nonames");

			FindViewById<Button>(Resource.Id.cmdOk).Click += new EventHandler(btnOk_Click);
			FindViewById<Button>(Resource.Id.cmdCancel).Click += new EventHandler(btnCancel_Click);

			FindViewById<Button>(Resource.Id.cmdCancel).Text = AppResources.AppBarCancelText;
		}

		private IList<string> Nonames;
		private EditText txtNewname;

		void btnOk_Click(object sender, EventArgs e)
		{
			string newname = txtNewname.Text.Trim();
			// An empty or blank entry does nothing and leaves the dialog open.
			if (!string.IsNullOrEmpty(newname))
			{
				// The trimmed entry is compared in lower case, so it matches only list entries
				// stored in lower case; a match shows a toast and keeps the dialog open.
				if (Nonames != null && Nonames.Contains(newname.ToLower()))
				{
					Toast.MakeText(this, AppResources.MessageFileExists + ": " + newname, ToastLength.Long).Show();
				}
				else
				{
					var data = new Intent();
					// The returned name is trimmed and keeps its original case.
					data.PutExtra("newname", newname);
					this.SetResult(Result.Ok, data);
					HelperAndroid.HideKeyboard(this, txtNewname);
					this.Finish();
				}
			}
		}

		void btnCancel_Click(object sender, EventArgs e)
		{
			var data = new Intent();
			this.SetResult(Result.Canceled, data);
			HelperAndroid.HideKeyboard(this, txtNewname);
			this.Finish();
		}
	}
}
