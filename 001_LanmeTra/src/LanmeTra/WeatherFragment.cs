/*
 * Fetches the current weather for the device location from an online service and lists it in a
 * ListView, with a status label for progress and errors. The last result is kept in a field, so
 * when the view is rebuilt it is shown again rather than requested again. The button always starts
 * a new request.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using LanraVia.Localization;
using static LanraVia.WeatherOnline;
using LanraVia.Geo;

namespace LanmeTra
{
    class WeatherFragment : FragmentPvi
    {
        ListView lstWeather;
        WeatherListAdapter adpWeather;

        TextView lblMessage;
        Weather current_weather = null;

        public WeatherFragment()
        {
            this.LayoutId = Resource.Layout.weather;
            this.Name = AppResources.TextWeather;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            lstWeather = this.View.FindViewById<ListView>(Resource.Id.listView_weather);
            lblMessage = this.View.FindViewById<TextView>(Resource.Id.textweather);

            this.View.FindViewById<Button>(Resource.Id.buttonWeather).Click += WeatherFragment_Click;

            if (current_weather == null)
                GetWeather(App.GpsHelper.MyLocation.Location);
            else
                ShowWeather();

        }

        void WeatherFragment_Click(object sender, EventArgs e)
        {
            GetWeather(App.GpsHelper.MyLocation.Location);
        }

        void GetWeather(Coordinate coo)
        {
			// The callback may arrive after the view is gone, so it returns early in that case;
			// otherwise it posts to the view's UI thread before touching widgets. A null result
			// means the request failed.
			Action<Weather> ac = w => 
            {
                var view = View;
                if (view == null)
                    return;
                view.Post(() =>
                {
                    if (w != null)
                    {
                        this.current_weather = w;
                        ShowWeather();
                    }
                    else
                        lblMessage.Text = "error requesting weather online";
                });

            };

            if (coo.IsOk)
            {
                lblMessage.Text = "requesting weather...";
                // The old list is cleared while a request is pending, so stale data is not shown
                // next to the status text.
                lstWeather.Adapter = null;
                OpenWeathermapOrg.GetWeather(coo, ac);
            }
            else
                lblMessage.Text = "no location";
        }

        void ShowWeather()
        {
            // Requires current_weather to be set, and both callers reach this point only once it
            // is non-null.
            this.adpWeather = new WeatherListAdapter(this.Activity, this.current_weather);
            this.lstWeather.Adapter = adpWeather;

            if (this.current_weather.location.IsOk)
                lblMessage.Text = this.current_weather.location.ToStringCoo();
            else
                lblMessage.Text = "no location";
        }
    }
}
