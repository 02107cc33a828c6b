using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace LanmeTra
{
	/// <summary>
	/// Modal progress screen: shows a message with a busy indicator, runs the work handed to
	/// CreateIntent and waits for ShowResult. ShowResult with a text shows it with an OK button;
	/// ShowResult(null) just closes the screen. Back does nothing while the work is busy.
	/// </summary>
	[Activity(Theme = "@android:style/Theme.Holo.Light.Dialog", ExcludeFromRecents = true)]
	public class ProgressInfo : Activity
	{
		/// <summary>
		/// A Task cannot travel in an Intent, so CreateIntent leaves the work here for OnCreate.
		/// </summary>
		static Task _work;
		static ProgressInfo _current;
		/// <summary>
		/// A result that arrived before the screen was created; OnCreate shows it.
		/// </summary>
		static bool _hasPendingResult;
		static string _pendingResult;
		static readonly object _locker = new object();

		TextView txtMessage;
		ProgressBar progressBar;
		Button btnOk;
		bool done;

		internal static Intent CreateIntent(Context context, string title, string message, Task work = null)
		{
			lock (_locker)
			{
				_work = work;
				_hasPendingResult = false;
				_pendingResult = null;
			}
			var intent = new Intent(context, typeof(ProgressInfo));
			intent.PutExtra("title", title);
			intent.PutExtra("message", message);
			return intent;
		}

		/// <summary>
		/// Ends the busy state: a text is shown with an OK button, null closes the screen. May be
		/// called from any thread.
		/// </summary>
		internal static void ShowResult(string message)
		{
			ProgressInfo current;
			lock (_locker)
			{
				current = _current;
				if (current == null)
				{
					_hasPendingResult = true;
					_pendingResult = message;
					return;
				}
			}
			current.RunOnUiThread(() => current.Show(message));
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.ProgressInfo);

			string title = this.Intent.GetStringExtra("title");
			if (title != null)
				this.Title = title;

			txtMessage = FindViewById<TextView>(Resource.Id.ProgressInfoText);
			txtMessage.Text = this.Intent.GetStringExtra("message") ?? "";
			progressBar = FindViewById<ProgressBar>(Resource.Id.ProgressInfoBar);
			progressBar.Visibility = ViewStates.Visible;
			btnOk = FindViewById<Button>(Resource.Id.ProgressInfoBtnOk);
			btnOk.Visibility = ViewStates.Gone;
			btnOk.Click += (s, e) => { this.Finish(); };

			Task work;
			bool haspending;
			string pending;
			lock (_locker)
			{
				_current = this;
				work = _work;
				_work = null;
				haspending = _hasPendingResult;
				pending = _pendingResult;
				_hasPendingResult = false;
				_pendingResult = null;
			}

			if (haspending)
				Show(pending);

			if (work != null)
			{
				// A failing work reports its error as the result.
				work.ContinueWith((t) =>
				{
					if (t.IsFaulted)
						ShowResult(t.Exception.GetBaseException().Message);
				});
				work.Start();
			}
		}

		protected override void OnDestroy()
		{
			lock (_locker)
			{
				if (_current == this)
					_current = null;
			}
			base.OnDestroy();
		}

		public override void OnBackPressed()
		{
			if (done)
				base.OnBackPressed();
		}

		void Show(string message)
		{
			done = true;
			if (message == null)
			{
				this.Finish();
				return;
			}
			progressBar.Visibility = ViewStates.Gone;
			txtMessage.Text = message;
			btnOk.Visibility = ViewStates.Visible;
		}
	}
}
