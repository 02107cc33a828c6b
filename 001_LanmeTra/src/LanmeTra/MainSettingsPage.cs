using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Net.Http;
using System.Diagnostics;


#if Android

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content.PM;

using Android.Support.V4.App;
using Android.Support.V4.View;
using LanraVia;
using LanraVia.Localization;
using LanraVia.Live.Azure;
using Java.Security;
using Geo = LanraVia.Geo;

#endif

namespace LanmeTra
{
    [Activity]
    public class MainSettingsPage : Activity
    {

        protected override void OnCreate(Bundle bundle)
        {
            Title = Title + App.UserActivation.TitleExpire + " - " + AppResources.MainSettingsPageTitle;

            base.OnCreate(bundle);

            var viewResource = Resource.Layout.MainSettingsPage;

            SetTheme(App.Settings.LightTheme ? Resource.Style.AppTheme : Resource.Style.AppThemeDark);

            SetContentView(viewResource);

            {
                this.FindViewById<TextView>(Resource.Id.textTrackResolution).Text = AppResources.TracklogResolution;
                var rg = this.FindViewById<RadioGroup>(Resource.Id.radioGroupTrackResolution);
                rg.CheckedChange += (sender, e) =>
                {
                    if (rg.CheckedRadioButtonId == Resource.Id.radioButtonTrackResolutionFull)
                    {
                        App.Settings.TracklogResolution = 75;
                    }
                    else if (rg.CheckedRadioButtonId == Resource.Id.radioButtonTrackResolutionMed)
                    {
                        App.Settings.TracklogResolution = 50;
                    }
                    else if (rg.CheckedRadioButtonId == Resource.Id.radioButtonTrackResolutionNoLimit)
                    {
                        App.Settings.TracklogResolution = 0;
                    }
                };

                {
                    var rb = this.FindViewById<RadioButton>(Resource.Id.radioButtonTrackResolutionMed);
                    rb.Text = AppResources.TracklogResolutionMed;
                    rb.Checked = App.Settings.TracklogResolution == 50;
                }

                {
                    var rb = this.FindViewById<RadioButton>(Resource.Id.radioButtonTrackResolutionNoLimit);
                    rb.Text = AppResources.TracklogResolutionFull;
                    rb.Checked = App.Settings.TracklogResolution == 0;
                }

                {
                    var rb = this.FindViewById<RadioButton>(Resource.Id.radioButtonTrackResolutionFull);
                    rb.Text = AppResources.TracklogResolutionLow;
                    rb.Checked = App.Settings.TracklogResolution == 75;
                }
            }

            {
                var ck = this.FindViewById<CheckBox>(Resource.Id.checkBoxNoPowerSave);
                ck.Text = AppResources.SettingsNoPowerSave;
                ck.Checked = App.Settings.NoPowerSave;
                ck.CheckedChange += (sender, e) =>
                {
                    App.Settings.NoPowerSave = ck.Checked;
                };
            }

            {
                var ck = this.FindViewById<CheckBox>(Resource.Id.checkBoxAllowGpsBackground);
                ck.Text = AppResources.SettingsAllowGpsBackground;
                ck.Checked = App.Settings.AllowGpsBackground;
                ck.CheckedChange += (sender, e) =>
                {
                    App.Settings.AllowGpsBackground = ck.Checked;
                };
            }

            {
                var ck = this.FindViewById<CheckBox>(Resource.Id.checkBoxAutoCenter);
                ck.Text = AppResources.SettingsAutoCenter;
                ck.Checked = App.Settings.AutoCenterLocation;
                ck.CheckedChange += (sender, e) =>
                {
                    App.Settings.AutoCenterLocation = ck.Checked;
                };
            }

            {
                var ck = this.FindViewById<CheckBox>(Resource.Id.checkBoxNaviAutoRecalc);
                ck.Text = AppResources.SettingsNaviAutoRecalc;
                ck.Checked = App.Settings.NaviAutoRecalc;
                ck.CheckedChange += (sender, e) => { App.Settings.NaviAutoRecalc = ck.Checked; };
            }

            {
                var ck = this.FindViewById<CheckBox>(Resource.Id.checkBoxNaviVoice);
                ck.Text = AppResources.SettingsNaviVoice;
                ck.Checked = App.Settings.NaviVoice;
                ck.CheckedChange += (sender, e) => { App.Settings.NaviVoice = ck.Checked; };
            }

            {
                var ck = this.FindViewById<CheckBox>(Resource.Id.checkBoxUpdateAutoCheck);
                ck.Text = AppResources.SettingsUpdateAutoCheck;
                ck.Checked = App.Settings.UpdateAutoCheck;
                ck.CheckedChange += (sender, e) =>
                {
                    App.Settings.UpdateAutoCheck = ck.Checked;
                };
            }


            // ++ General
            this.FindViewById<TextView>(Resource.Id.textSectionGeneral).Text = AppResources.TextGeneral;
            {
                var rg = this.FindViewById<RadioGroup>(Resource.Id.radioGroupTheme);
                rg.CheckedChange += (sender, e) =>
                {
                    if (rg.CheckedRadioButtonId == Resource.Id.rbLightTheme)
                    {
                        App.Settings.LightTheme = true;
                    }
                    else if (rg.CheckedRadioButtonId == Resource.Id.rbDarkTheme)
                    {
                        App.Settings.LightTheme = false;
                    }
                };

                {
                    var rb = this.FindViewById<RadioButton>(Resource.Id.rbLightTheme);
                    rb.Text = "App Style Light";
                    rb.Checked = App.Settings.LightTheme;
                }

                {
                    var rb = this.FindViewById<RadioButton>(Resource.Id.rbDarkTheme);
                    rb.Text = "Dark";
                    rb.Checked = !App.Settings.LightTheme;
                }

            }

            {
                var ck = this.FindViewById<CheckBox>(Resource.Id.checkBoxInfoOnWp);
                ck.Text = "Info in record list";
                ck.Checked = App.Settings.InfoInRecordlist;
                ck.CheckedChange += (sender, e) =>
                {
                    App.Settings.InfoInRecordlist = ck.Checked;
                };
            }

            {
                var ck = this.FindViewById<CheckBox>(Resource.Id.checkBoxDownloadWifi);
                ck.Text = AppResources.ParamTileWifi;
                ck.Checked = App.Settings.TileDownloadNeedWifi;
                ck.CheckedChange += (sender, e) =>
                {
                    App.Settings.TileDownloadNeedWifi = ck.Checked;
                };
            }

            {
                this.FindViewById<TextView>(Resource.Id.textSectionWpMobName).Text = "Name of new Waypoints";

                var rb10 = this.FindViewById<RadioButton>(Resource.Id.radioButtonMobName1);
                rb10.Text = "User";
                rb10.Checked = App.Settings.MobNameMode == 1;
                rb10.CheckedChange += (sender, e) =>
                {
                    if (rb10.Checked)
                        App.Settings.MobNameMode = 1;
                };
                Action ShowMobRenumber = () =>
                {
                    rb10.Text = "User" + " (" + HelperX.NewWpName(App.Settings.MobNameNextNumber, App.Settings.MobNameFormat) + ")";
                };



                var rb11 = this.FindViewById<RadioButton>(Resource.Id.radioButtonMobName2);
                rb11.Text = "Automatic, Date";
                rb11.Checked = App.Settings.MobNameMode == 0;
                rb11.CheckedChange += (sender, e) =>
                {
                    if (rb11.Checked)
                        App.Settings.MobNameMode = 0;
                };
                var editNext = this.FindViewById<EditText>(Resource.Id.editMobNumber);
                editNext.Text = App.Settings.MobNameNextNumber.ToString();
                editNext.AfterTextChanged += (sender, e) =>
                    {
                        int value = App.Settings.MobNameNextNumber;
                        if (int.TryParse(editNext.Text, out value))
                        {
                            App.Settings.MobNameNextNumber = value;
                        }
                        ShowMobRenumber();
                    };
                var editFormat = this.FindViewById<EditText>(Resource.Id.editMobFormat);
                editFormat.Text = App.Settings.MobNameFormat;
                editFormat.AfterTextChanged += (sender, e) =>
                    {
                        App.Settings.MobNameFormat = editFormat.Text;
                        ShowMobRenumber();
                    };
            }

            {
                Spinner spinner = FindViewById<Spinner>(Resource.Id.spinnerCoords);

                var coords = new List<Geo.Units.eCoordinatesystem>() { Geo.Units.eCoordinatesystem.WGS84Deg, Geo.Units.eCoordinatesystem.WGS84DMSec, Geo.Units.eCoordinatesystem.WGS84DDec, Geo.Units.eCoordinatesystem.WGS84UTM };
                var entdeckung = coords.IndexOf(App.Settings.Coordinatesystem);

                var dataAdapter = new ArrayAdapter<Geo.Units.eCoordinatesystem>(this, Android.Resource.Layout.SimpleSpinnerItem, coords);
                dataAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                spinner.Adapter = dataAdapter;
                spinner.SetSelection(entdeckung);

                spinner.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) =>
                     {
                         if (App.Settings.Coordinatesystem != coords[e.Position])
                         {
                             App.Settings.Coordinatesystem = coords[e.Position];
                             Geo.Coordinatesystems.Init(App.Settings.Coordinatesystem);
                         }
                     };
            }
            {
                Spinner spinner2 = FindViewById<Spinner>(Resource.Id.spinnerUnits);

                var units = new List<Geo.Units.eUnits>() { Geo.Units.eUnits.Meter, Geo.Units.eUnits.Feet, Geo.Units.eUnits.Miles };
                var entdeckung = units.IndexOf(App.Settings.Units);

                var dataAdapter = new ArrayAdapter<Geo.Units.eUnits>(this, Android.Resource.Layout.SimpleSpinnerItem, units);
                dataAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                spinner2.Adapter = dataAdapter;
                spinner2.SetSelection(entdeckung);

                spinner2.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) =>
                    {
                        if (App.Settings.Units != units[e.Position])
                        {
                            App.Settings.Units = units[e.Position];
                            Geo.Units.Init(App.Settings.Units);
                        }
                    };
            }


            InitMapSettings();



        }
        void InitMapSettings()
        {
            {
                var ck = this.FindViewById<CheckBox>(Resource.Id.mapcheckBoxCompass);
                ck.Enabled = false;
                ck.Text = AppResources.TextCompass;
                ck.Checked = App.Settings.MapSettingCompass;
                ck.CheckedChange += (sender, e) =>
                {
                    App.Settings.MapSettingCompass = ck.Checked;
                };
            }


            {
                var ck = this.FindViewById<CheckBox>(Resource.Id.checkBoxHeadingUp);
                ck.Text = AppResources.MapSettingHeadingUp;
                ck.Checked = App.Settings.MapSettingHeadingUp;
                ck.CheckedChange += (sender, e) =>
                {
                    App.Settings.MapSettingHeadingUp = ck.Checked;

                };
            }


            {
                var ck = this.FindViewById<CheckBox>(Resource.Id.mapcheckBoxColormodedark);
                ck.Enabled = false;
                ck.Text = AppResources.MapSettingColormodeDark;
                ck.Checked = App.Settings.MapSettingColormodeDark;
                ck.CheckedChange += (sender, e) =>
                {
                    App.Settings.MapSettingColormodeDark = ck.Checked;
                };
            }


            {
                var ck = this.FindViewById<CheckBox>(Resource.Id.mapcheckBoxPitch60);
                ck.Enabled = false;
                ck.Text = AppResources.MapSettingPitch60;
                ck.Checked = App.Settings.MapSettingPitch60;
                ck.CheckedChange += (sender, e) =>
                {
                    App.Settings.MapSettingPitch60 = ck.Checked;

                };
            }

            {
                var ck = this.FindViewById<CheckBox>(Resource.Id.mapcheckBoxLandmarks);
                ck.Enabled = false;
                ck.Text = AppResources.MapDisplayLandmarks;
                ck.Checked = App.Settings.MapDisplayLandmarks;
                ck.CheckedChange += (sender, e) =>
                {
                    App.Settings.MapDisplayLandmarks = ck.Checked;
                };
            }

            {
                var ck = this.FindViewById<CheckBox>(Resource.Id.mapcheckBoxTraffic);
                ck.Enabled = false;
                ck.Text = AppResources.MapDisplayTraffic;
                ck.Checked = App.Settings.MapDisplayTraffic;
                ck.CheckedChange += (sender, e) =>
                {
                    App.Settings.MapDisplayTraffic = ck.Checked;
                };
            }


            {
                var ck = this.FindViewById<CheckBox>(Resource.Id.mapcheckBoxStatusBar);
                ck.Text = AppResources.StatusBarVisible;
                ck.Checked = App.Settings.StatusBarVisible;

                ck.CheckedChange += (sender, e) =>
                {
                    App.Settings.StatusBarVisible = ck.Checked;
                };
            }

            {
                var ck = this.FindViewById<CheckBox>(Resource.Id.mapcheckBoxCursorAddress);
                ck.Text = AppResources.MapSettingsCursorAddress;
                ck.Checked = App.Settings.MapSettingsCursorAddress;

                ck.CheckedChange += (sender, e) =>
                {
                    App.Settings.MapSettingsCursorAddress = ck.Checked;
                };
            }




            // map scale factor
            {
                var rbmap1 = this.FindViewById<RadioButton>(Resource.Id.radioButtonMapScale1);
                if (App.Settings.MapScaleFactorF == 1f)
                    rbmap1.Checked = true;
                rbmap1.CheckedChange += (s, e) =>
                {
                    if (rbmap1.Checked)
                        App.Settings.MapScaleFactorF = 1f;
                };


                var rbmap2 = this.FindViewById<RadioButton>(Resource.Id.radioButtonMapScale2);
                if (App.Settings.MapScaleFactorF == 2f)
                    rbmap2.Checked = true;
                rbmap2.CheckedChange += (s, e) =>
                {
                    if (rbmap2.Checked)
                        App.Settings.MapScaleFactorF = 2f;
                };


                var rbmap3 = this.FindViewById<RadioButton>(Resource.Id.radioButtonMapScale3);
                if (App.Settings.MapScaleFactorF == 3f)
                    rbmap3.Checked = true;
                rbmap3.CheckedChange += (s, e) =>
                {
                    if (rbmap3.Checked)
                        App.Settings.MapScaleFactorF = 3f;
                };


                var rbmap4 = this.FindViewById<RadioButton>(Resource.Id.radioButtonMapScale4);
                if (App.Settings.MapScaleFactorF == 4f)
                    rbmap4.Checked = true;
                rbmap4.CheckedChange += (s, e) =>
                {
                    if (rbmap4.Checked)
                        App.Settings.MapScaleFactorF = 4f;
                };
            }

            // mark scale factor
            {
                var rbMark1 = this.FindViewById<RadioButton>(Resource.Id.radioButtonMarkScale05);
                if (App.Settings.MarkScaleFactorF == 0.5f)
                    rbMark1.Checked = true;
                rbMark1.CheckedChange += (s, e) =>
                {
                    if (rbMark1.Checked)
                        App.Settings.MarkScaleFactorF = 0.5f;
                };


                var rbMark2 = this.FindViewById<RadioButton>(Resource.Id.radioButtonMarkScale075);
                if (App.Settings.MarkScaleFactorF == 0.75f)
                    rbMark2.Checked = true;
                rbMark2.CheckedChange += (s, e) =>
                {
                    if (rbMark2.Checked)
                        App.Settings.MarkScaleFactorF = 0.75f;
                };


                var rbMark3 = this.FindViewById<RadioButton>(Resource.Id.radioButtonMarkScale1);
                if (App.Settings.MarkScaleFactorF == 1f)
                    rbMark3.Checked = true;
                rbMark3.CheckedChange += (s, e) =>
                {
                    if (rbMark3.Checked)
                        App.Settings.MarkScaleFactorF = 1f;
                };




                var rbMark4 = this.FindViewById<RadioButton>(Resource.Id.radioButtonMarkScale15);
                if (App.Settings.MarkScaleFactorF == 1.5f)
                    rbMark4.Checked = true;
                rbMark4.CheckedChange += (s, e) =>
                {
                    if (rbMark4.Checked)
                        App.Settings.MarkScaleFactorF = 1.5f;
                };

                var rbMark5 = this.FindViewById<RadioButton>(Resource.Id.radioButtonMarkScale2);
                if (App.Settings.MarkScaleFactorF == 2f)
                    rbMark5.Checked = true;
                rbMark5.CheckedChange += (s, e) =>
                {
                    if (rbMark5.Checked)
                        App.Settings.MarkScaleFactorF = 2f;
                };
            }


            FindViewById<TextView>(Resource.Id.textMapScaleHint).Text = AppResources.MapScaleHint;
            FindViewById<TextView>(Resource.Id.textMarkScaleHint).Text = AppResources.MarkScaleHint;


            this.FindViewById<Button>(Resource.Id.btnQmzKey).Text = AppResources.QvKeyMapexport;
            this.FindViewById<Button>(Resource.Id.btnQmzKey).Click += btnQmzKey_Click;
        }

        void btnQmzKey_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(App.Settings.QmzKey))
            {
                App.Settings.QmzKey = HelperAzure.CreateRandomKey();
            }
            var key = App.Settings.QmzKey;
            this.StartActivityForResult(NameDbObject.CreateIntentForReturn(this.Application, AppResources.QvKeyMapexport, AppResources.QvKeyMapexportHint, App.Settings.QmzKey, null), (int)eActivityRequestCode.Rename);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok && requestCode == (int)eActivityRequestCode.Rename)
            {
                string newname = data.GetStringExtra("newname");
                App.Settings.QmzKey = newname;
            }
        }

    }


}
