/*
 * Builds and shows, from the constructor alone, a dialog for the database search settings. Six
 * checkboxes mirror bits of App.Settings.SearchDbFlags, and a text field shows FindRadiusMeter in
 * kilometres. Nothing is written back until Ok is pressed. Ok rebuilds the flag mask from the
 * checkbox states and parses the radius, storing each only if it passes its check, while Cancel
 * leaves the settings untouched.
 */
using System;

namespace LanmeTra
{
	public class FindOptions
	{
		Android.Views.View _view;
		Android.App.AlertDialog _dialog;
		Android.Content.Context _context;

		public FindOptions (Android.Content.Context context)
		{
			_context = context;
			_view = Android.Views.LayoutInflater.From(context).Inflate(Resource.Layout.findoptions, null);
			// f holds the current flag mask for the initial checkbox states; the Ok handler
			// captures this same variable and reuses it after resetting it.
			var f = App.Settings.SearchDbFlags;

			// Checkboxen initialisieren
			var chk1 = _view.FindViewById<Android.Widget.CheckBox>(Resource.Id.chkFind1);
			chk1.Text = LanraVia.Localization.AppResources.TextDbWps;
			chk1.Checked = LanraVia.HelperX.IsFlagSet(f, (int)LanraVia.Db.eSearchWhat.Waypoint);

			var chk2 = _view.FindViewById<Android.Widget.CheckBox>(Resource.Id.chkFind2);
			chk2.Text = LanraVia.Localization.AppResources.TextDbRoutes;
			chk2.Checked = LanraVia.HelperX.IsFlagSet(f, (int)LanraVia.Db.eSearchWhat.Route);

			var chk3 = _view.FindViewById<Android.Widget.CheckBox>(Resource.Id.chkFind3);
			chk3.Text = LanraVia.Localization.AppResources.TextDbTracks;
			chk3.Checked = LanraVia.HelperX.IsFlagSet(f, (int)LanraVia.Db.eSearchWhat.Track);

			var chk4 = _view.FindViewById<Android.Widget.CheckBox>(Resource.Id.chkFind4);
			chk4.Text = LanraVia.Localization.AppResources.TextDbMaps;
			chk4.Checked = LanraVia.HelperX.IsFlagSet(f, (int)LanraVia.Db.eSearchWhat.Map);

			var chk5 = _view.FindViewById<Android.Widget.CheckBox>(Resource.Id.chkFind5);
			chk5.Text = "Name";
			chk5.Checked = LanraVia.HelperX.IsFlagSet(f, (int)LanraVia.Db.eSearchWhat.Name);

			var chk6 = _view.FindViewById<Android.Widget.CheckBox>(Resource.Id.chkFind6);
			chk6.Text = "Info";
			chk6.Checked = LanraVia.HelperX.IsFlagSet(f, (int)LanraVia.Db.eSearchWhat.Text);

			_view.FindViewById<Android.Widget.TextView>(Resource.Id.textfind0).Text = LanraVia.Localization.AppResources.FindInDb;
			_view.FindViewById<Android.Widget.TextView>(Resource.Id.numberFindRadius).Text = LanraVia.Localization.AppResources.FindInArea;

			var txtRadius = _view.FindViewById<Android.Widget.EditText>(Resource.Id.numberFindRadius);
			// Integer division: a stored 2500 m shows as "2", and any value below 1000 m shows as
			// "0".
			txtRadius.Text = (App.Settings.FindRadiusMeter / 1000).ToString();

			var builder = new Android.App.AlertDialog.Builder(context);
			builder.SetTitle (LanraVia.Localization.AppResources.FindOptions)
				.SetNegativeButton (LanraVia.Localization.AppResources.DialogCancel, (s, ev) =>  { })
				.SetPositiveButton ("Ok", (s, ev) =>  {
				// Resetting to zero means the stored mask is rebuilt from the six checkbox states
				// alone, each FlagSet call applying one box to one bit.
				f = 0;
				LanraVia.HelperX.FlagSet(ref f, (int)LanraVia.Db.eSearchWhat.Waypoint, chk1.Checked);
				LanraVia.HelperX.FlagSet(ref f, (int)LanraVia.Db.eSearchWhat.Route, chk2.Checked);
				LanraVia.HelperX.FlagSet(ref f, (int)LanraVia.Db.eSearchWhat.Track, chk3.Checked);
				LanraVia.HelperX.FlagSet(ref f, (int)LanraVia.Db.eSearchWhat.Map, chk4.Checked);
				LanraVia.HelperX.FlagSet(ref f, (int)LanraVia.Db.eSearchWhat.Name, chk5.Checked);
				LanraVia.HelperX.FlagSet(ref f, (int)LanraVia.Db.eSearchWhat.Text, chk6.Checked);
				// With every box unchecked the mask stays 0 and the previous flags are kept, so a
				// search always has at least one category.
				if (f > 0)  // min 1 muss immer gechkt sein !
					App.Settings.SearchDbFlags = f;

				int radius = 0;
				// Text that is not a number, or is zero or negative, keeps the old radius; an
				// entry of "5" is stored as 5000 m.
				if (Int32.TryParse (txtRadius.Text, out radius) && radius > 0)
					App.Settings.FindRadiusMeter = radius * 1000;
			});
            builder.SetView(_view);
            _dialog = builder.Create();
			// The dialog is shown straight from the constructor, so callers only need to create
			// the object.
			_dialog.Show ();
		}
	}
}
