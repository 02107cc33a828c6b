/*
 * Builds and shows a dialog for choosing how a RouteEx is routed, with the choices stored as bit
 * flags in its NaviOptions. The constructor loads the radio buttons, the hidden tour checkbox and
 * the provider spinner from those flags, shows the dialog and schedules a first calculation. Each
 * radio change or spinner selection runs GetFlags to write the controls back into the flags and
 * then CalcRoute. The calculation callback, posted to the UI thread, enables OK only on success,
 * locks the controls while busy and shows the summary.
 */
using LanraVia.Localization;
using System;
using System.Collections.Generic;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using LanraVia;
using LanraVia.Db;

namespace LanmeTra
{
  public class NaviOptionsChooser
  {
    /// <summary>
    /// The route is changed in place; GetFlags writes NaviOptions straight into it, so Cancel does
    /// not restore the earlier flags.
    /// </summary>
    LanraVia.Db.RouteEx naviroute;

    Android.Views.View view;

    RadioButton rbNavOffroad, rbNavOnroad;
    RadioButton rbNavShortest, rbNavFast;
    RadioButton rbNavDrive, rbNavWalk;
    TextView txtResult;

    AlertDialog dialog;
    Spinner spinner;
    CheckBox chkNavTour;

    bool calcbusy;

    /// <summary>
    /// ok_action is invoked without a null check, so it is required; cancel_action is optional.
    /// </summary>
    public NaviOptionsChooser(LanraVia.Db.RouteEx naviroute, Context context, Action ok_action, Action cancel_action = null)
    {
      this.naviroute = naviroute;

      this.view = LayoutInflater.From(context).Inflate(Resource.Layout.naviroutedialog, null);

      this.view.FindViewById<Button>(Resource.Id.btn_navoptions).Click += NaviOptionsDialog_Click;
      this.txtResult = this.view.FindViewById<TextView>(Resource.Id.txt_summary);
      // Falls back to the generic route-option text while the mark has no summary yet.
      this.txtResult.Text = naviroute.Mark.Summary != null ? naviroute.Mark.Summary : AppResources.RouteOption;

      this.rbNavOffroad = view.FindViewById<RadioButton>(Resource.Id.rb_Offroad);
      this.rbNavOnroad = view.FindViewById<RadioButton>(Resource.Id.rb_Onroad);
      this.rbNavShortest = view.FindViewById<RadioButton>(Resource.Id.rb_Shortest);
      this.rbNavFast = view.FindViewById<RadioButton>(Resource.Id.rb_Fast);
      this.rbNavDrive = view.FindViewById<RadioButton>(Resource.Id.rb_Drive);
      this.rbNavWalk = view.FindViewById<RadioButton>(Resource.Id.rb_Walk);
      this.chkNavTour = view.FindViewById<CheckBox>(Resource.Id.chk_route_tour);
      this.chkNavTour.Text = "debug " + String.Format(AppResources.ThisIsA, "Tour");
      // The tour checkbox is loaded from bit NaviIsTour even though it is hidden, so GetFlags writes
      // that bit back unchanged.
      this.chkNavTour.Checked = HelperX.IsFlagSet(naviroute.NaviOptions, EnumsConsts.eFlags.NaviIsTour);
      this.chkNavTour.Visibility = ViewStates.Gone;

      // A route that follows a track (NaviFollowTrack) keeps Onroad disabled (EnableRbs), so it is offroad.
      this.rbNavOffroad.Checked = HelperX.IsFlagSet(naviroute.NaviOptions, EnumsConsts.eFlags.NaviOffroad) || HelperX.IsFlagSet(naviroute.NaviOptions, EnumsConsts.eFlags.NaviFollowTrack);
      // Onroad counts as chosen if any one of the on-road source bits is set; the spinner shows
      // Bing in place of Here (NaviOnroadHere), which has no provider here.
      this.rbNavOnroad.Checked = 
        HelperX.IsFlagSet(naviroute.NaviOptions, EnumsConsts.eFlags.NaviOnroadHere) ||
        HelperX.IsFlagSet(naviroute.NaviOptions, EnumsConsts.eFlags.NaviOnroadGoogle) ||
        HelperX.IsFlagSet(naviroute.NaviOptions, EnumsConsts.eFlags.NaviOnroadBing)  ||
        HelperX.IsFlagSet(naviroute.NaviOptions, EnumsConsts.eFlags.NaviOnroadOsm) ||
        HelperX.IsFlagSet(naviroute.NaviOptions, EnumsConsts.eFlags.NaviOnroadOsmLocal);
      this.rbNavShortest.Checked = HelperX.IsFlagSet(naviroute.NaviOptions, EnumsConsts.eFlags.NaviShortest);
      this.rbNavFast.Checked = HelperX.IsFlagSet(naviroute.NaviOptions, EnumsConsts.eFlags.NaviFastest);
      this.rbNavDrive.Checked = HelperX.IsFlagSet(naviroute.NaviOptions, EnumsConsts.eFlags.NaviDriving);
      this.rbNavWalk.Checked = HelperX.IsFlagSet(naviroute.NaviOptions, EnumsConsts.eFlags.NaviWalking);

      // The resource must split into at least four '|'-separated labels, in the order shortest,
      // fast, drive, walk; fewer parts throw IndexOutOfRangeException here.
      string[] rbLabels = AppResources.NaviOptions.Split('|');
      this.rbNavShortest.Text = rbLabels[0];
      this.rbNavFast.Text = rbLabels[1];
      this.rbNavDrive.Text = rbLabels[2];
      this.rbNavWalk.Text = rbLabels[3];

      this.rbNavOffroad.CheckedChange += NaviOptionsDialog_CheckedChange;
      this.rbNavOnroad.CheckedChange += NaviOptionsDialog_CheckedChange;
      this.rbNavShortest.CheckedChange += NaviOptionsDialog_CheckedChange;
      this.rbNavFast.CheckedChange += NaviOptionsDialog_CheckedChange;
      this.rbNavDrive.CheckedChange += NaviOptionsDialog_CheckedChange;
      this.rbNavWalk.CheckedChange += NaviOptionsDialog_CheckedChange;

      this.spinner = this.view.FindViewById<Spinner>(Resource.Id.route_online_spinner);
      List<string> items = new List<string>();
      items.Add("Bing Online");
      items.Add("Google Online");
      // Spinner positions map to providers in GetFlags: 0 is Bing and 1 is Google.
      ArrayAdapter<string> dataAdapter = new ArrayAdapter<string>(context, Android.Resource.Layout.SimpleSpinnerItem, items);
      dataAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
      spinner.Adapter = dataAdapter;
      // NaviOnroadGoogle selects item 1 and NaviOnroadOsm selects item 2 when the spinner lists it;
      // otherwise item 0 is selected.
      if (HelperX.IsFlagSet(naviroute.NaviOptions, EnumsConsts.eFlags.NaviOnroadGoogle)) spinner.SetSelection(1);
      else if (HelperX.IsFlagSet(naviroute.NaviOptions, EnumsConsts.eFlags.NaviOnroadOsm) && spinner.Count > 2) spinner.SetSelection(2);
      else spinner.SetSelection(0);
      // A provider selection rewrites the flags and recalculates at once, whatever the Onroad
      // state.
      spinner.ItemSelected += (sender, e) => { this.GetFlags(); this.CalcRoute(); };
      // Called only after the spinner is assigned, because EnableRbs also sets spinner.Enabled.
      this.EnableRbs(true);

      AlertDialog.Builder builder = new AlertDialog.Builder(context);
      builder.SetTitle(naviroute.Destination)
        .SetNegativeButton(AppResources.DialogCancel, (s, ev) => { if (cancel_action != null) cancel_action.Invoke(); })
        .SetPositiveButton("Ok", (s, ev) =>
        {
          // The positive button is disabled by CalcRoute until a calculation succeeds, so
          // ok_action normally runs only for a calculated route.
          ok_action.Invoke();
        })
        .SetView(view);

      dialog = builder.Create();
      dialog.Show();

      // Due in 500 ms with period -1 (Timeout.Infinite), so it fires once. The callback runs on a
      // thread-pool thread, which is why CalcRoute posts its UI updates to the view.
      TimerCallback timerDelegate = new TimerCallback((status) => { CalcRoute();  });
      Timer timer = new Timer(timerDelegate, null, 500, -1); // never again


    }


    void NaviOptionsDialog_Click(object sender, EventArgs e)
    {
      LinearLayout layoptions = view.FindViewById<LinearLayout>(Resource.Id.container_navoptions);
      // Toggles the options panel between shown and hidden.
      layoptions.Visibility = (layoptions.Visibility == ViewStates.Visible) ? ViewStates.Gone : ViewStates.Visible;
    }

    void NaviOptionsDialog_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
      // Acts only when the sender becomes unchecked. Where checking one button clears its partner,
      // this gives one recalculation per switch instead of two; a button that becomes checked
      // without another being cleared triggers nothing.
      if (!(sender as RadioButton).Checked)
      {
        // The enable state is refreshed first, so the on-road sub-options follow the new Onroad
        // state before the flags are read.
        this.EnableRbs(true);
        GetFlags();
        CalcRoute();
      }
    }

    void GetFlags()
    {
      // Starts from the current flags, so bits not handled here, such as NaviFollowTrack, are
      // kept.
      int flags = naviroute.NaviOptions;
      // All on-road source bits are cleared first so that at most one source is set from the
      // spinner below.
      HelperX.FlagClear(ref flags, EnumsConsts.eFlags.NaviOnroadGoogle | EnumsConsts.eFlags.NaviOnroadBing | EnumsConsts.eFlags.NaviOnroadOsm | EnumsConsts.eFlags.NaviOnroadOsmLocal | EnumsConsts.eFlags.NaviOnroadHere);
      // Any previous local routing graph is dropped on every call; only the spinner position 3
      // branch opens a new one.
      naviroute.ClearLocalRoutingGraph();

      if (rbNavOnroad.Checked)
      {
        if (spinner.SelectedItemPosition == 0)
        {
          HelperX.FlagSet(ref flags, EnumsConsts.eFlags.NaviOnroadBing);
        }
        else if (spinner.SelectedItemPosition == 1)
        {
          HelperX.FlagSet(ref flags, EnumsConsts.eFlags.NaviOnroadGoogle);
        }
        else if (spinner.SelectedItemPosition == 2)
        {
          HelperX.FlagSet(ref flags, EnumsConsts.eFlags.NaviOnroadOsm);
        }
        else if (spinner.SelectedItemPosition == 3)
        {
          try
          {
            // The file is opened here and handed to the route; if opening fails, the exception is
            // reported and bit NaviOnroadOsmLocal stays clear.
            naviroute.LocalRoutingGraph = new System.IO.FileStream("/sdcard/qvm_data/vector/namibia_osm.rte.qmz", System.IO.FileMode.Open, System.IO.FileAccess.Read);
            HelperX.FlagSet(ref flags, EnumsConsts.eFlags.NaviOnroadOsmLocal);
          }
          catch (Exception exc)
          {
            HelperExceptions.ExeptionMessage(exc, true);
          }
        }
      }
      
      // FlagSet with a bool sets or clears each bit. For example, with Offroad checked and Onroad
      // unchecked, NaviOffroad is set and no provider bit is set, while the four sub-option bits
      // still copy their buttons even though those buttons are disabled.
      HelperX.FlagSet(ref flags, EnumsConsts.eFlags.NaviOffroad, this.rbNavOffroad.Checked);
      HelperX.FlagSet(ref flags, EnumsConsts.eFlags.NaviShortest, this.rbNavShortest.Checked);
      HelperX.FlagSet(ref flags, EnumsConsts.eFlags.NaviFastest, this.rbNavFast.Checked);
      HelperX.FlagSet(ref flags, EnumsConsts.eFlags.NaviDriving, this.rbNavDrive.Checked);
      HelperX.FlagSet(ref flags, EnumsConsts.eFlags.NaviWalking, this.rbNavWalk.Checked);
      HelperX.FlagSet(ref flags, EnumsConsts.eFlags.NaviIsTour, this.chkNavTour.Checked);

      // The flags are written back once, after all the bits have been computed.
      naviroute.NaviOptions = flags;
    }


    void EnableRbs(bool enable)
    {

      // The four sub-options and the spinner are usable only with Onroad checked. For example,
      // EnableRbs(true) with Offroad checked enables the two main buttons and disables the rest.
      bool enable2 = rbNavOnroad.Checked && enable; // short,fast,vehi,ped
      this.rbNavOffroad.Enabled = enable;
      this.rbNavOnroad.Enabled = enable;
      this.rbNavShortest.Enabled = enable2;
      this.rbNavFast.Enabled = enable2;
      this.rbNavDrive.Enabled = enable2;
      this.rbNavWalk.Enabled = enable2;
      this.spinner.Enabled = enable2;

      // When bit NaviFollowTrack is set, Onroad stays disabled whatever the argument was.
      if (HelperX.IsFlagSet(naviroute.NaviOptions, EnumsConsts.eFlags.NaviFollowTrack))
      {
        this.rbNavOnroad.Enabled = false;
      }
    }


    void CalcRoute()
    {
      // Does nothing unless the route reports NeedRecalc, in which case the summary and the OK
      // button keep their previous state.
      if (naviroute.NeedRecalc)
      {
        Action<LanraVia.Navi.NaviStatus> _action =
        delegate(LanraVia.Navi.NaviStatus result)
        {
          // The result may arrive on a worker thread, so the view updates are posted to the UI
          // thread.
          view.Post(new Action(() =>
          {// needs UI thread
            // OK is enabled only for a successful result, and the radio buttons stay disabled
            // while the result reports IsBusy.
            dialog.GetButton((int)DialogButtonType.Positive).Enabled = result.ResultOk;
            EnableRbs(!result.IsBusy);
            txtResult.Text = result.ResultSummary;
            
          }));
        };
        naviroute.Calculate(_action, true);
      }
    }


  }
}
