/*
 * Dialog-themed activity that shows a message passed in intent extras. "title" replaces the window
 * title. "message" is shown as HTML or plain text. "exception" shows a button that saves debug
 * text to a file, and "killonok" makes the app stop when the dialog goes away. ExcludeFromRecents
 * keeps the dialog out of the recent-apps list.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace LanmeTra
{
	[Activity (ExcludeFromRecents=true, Theme="@android:style/Theme.Holo.Light.Dialog")]			
	public class MessageBox : Activity
	{
		bool killonok;
		
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
		
	        // set content
    	    this.SetContentView(Resource.Layout.msgbox);

			// Read once in OnCreate and checked in OnStop.
			killonok = this.Intent.GetBooleanExtra("killonok", false);
			
			// title?
			string title = this.Intent.GetStringExtra("title");
			if (title!=null) this.Title = title;
			
			// message
			string message = this.Intent.GetStringExtra("message");
			if (message!=null) 
			{
				TextView tv = this.FindViewById<TextView>(Resource.Id.MsgBoxTextView);
            	tv.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
				// A message containing "<html>" or "<br>" is rendered as HTML, so its links work
				// through the LinkMovementMethod set above; any other message is shown as literal
				// text.
				if (message.Contains("<html>") || message.Contains("<br>"))
					tv.TextFormatted = Android.Text.Html.FromHtml(message);
				else
					tv.Text = message;
			}
			
			// exception?
			bool isexeption = this.Intent.GetBooleanExtra("exception", false);
			if (isexeption)
			{
	    	    Button btnSave = FindViewById<Button>(Resource.Id.MsgBoxBtnSave);
	    	    btnSave.Visibility = ViewStates.Visible;
	            btnSave.Click += new EventHandler(btnSave_Click);
			}
			
			// ok button //
    	    Button btnOk = FindViewById<Button>(Resource.Id.MsgBoxBtnOk);
            btnOk.Click += new EventHandler(btnOk_Click);

		}
		
		
        protected override void OnStop()
        {
            base.OnStop();

			// The check is in OnStop rather than in the OK handler, so leaving the dialog any way
			// (OK, save, back or home) stops the app and kills the process when killonok was set.
			if (killonok) {
				App.StopQvm();
                global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid()); 
			}
        }
		
		
		void btnSave_Click(object sender, EventArgs e)
		{
			string filename = HelperExceptions.SaveDebugTxt();
			Android.Widget.Toast.MakeText(this, "saved to " + filename, Android.Widget.ToastLength.Long).Show();
			this.Finish();
		}
		
		void btnOk_Click(object sender, EventArgs e)
		{
			this.Finish();
		}
	}
}
