/*
 * Tab that lists a track's points grouped by segment in an expandable list. The adapter is built
 * once in OnActivityCreated from TrackInfoPage.ThismarkEx.Track. Tapping a point only writes its
 * position to the debug log.
 */
using System.Diagnostics;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Text;
using LanraVia.Geo;
using LanraVia.Db;
using LanraVia.Localization;

namespace LanmeTra
{
    class TrackInfoPointsFragment : FragmentPvi 
    {
        public TrackInfoPointsFragment ()
		{
			Name = AppResources.TextDbTrackpoints; 
			LayoutId = Resource.Layout.FragmentTrackInfoPoints;
		}

        TrackPointsSegmentsAdapter adpSegmentsPoints;
        ExpandableListView lstSegmentsPoints;

        public override void OnActivityCreated (Bundle savedInstanceState)
        {
            base.OnActivityCreated (savedInstanceState);
			var segments = TrackInfoPage.ThismarkEx.Track;
            // The adapter takes the track's segments as they are when the tab's activity is
            // created.
            adpSegmentsPoints = new TrackPointsSegmentsAdapter(Activity, segments);
            lstSegmentsPoints = View.FindViewById<ExpandableListView>(Resource.Id.lstSegmentsPoints);
            lstSegmentsPoints.SetAdapter(adpSegmentsPoints);
        }

        public override void OnResume()
        {
            base.OnResume();
            // Subscribed on resume and removed on pause, so exactly one handler is attached while
            // the tab is visible, however often it is resumed.
            lstSegmentsPoints.ChildClick += lstSegmentsPoints_ChildClick;
        }

        public override void OnPause()
        {
            base.OnPause();
            lstSegmentsPoints.ChildClick -= lstSegmentsPoints_ChildClick;
        }

        void lstSegmentsPoints_ChildClick(object sender, ExpandableListView.ChildClickEventArgs e)
        {
            // GroupPosition picks the segment and ChildPosition the point within it, as the
            // adapter lays them out; for example, group 1, child 0 is the first point of the
            // second segment.
            var point = adpSegmentsPoints.GetPoint(e.GroupPosition, e.ChildPosition);
            Debugger.Log(1, "lstSegmentsPoints_ChildClick", point.Pos.ToString());
        }
    }
}
