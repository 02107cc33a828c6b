/*
 * Activity that edits one map entry in swipeable tabs: a details tab and a cache tab. Callers hand
 * over the entry through the static Edit before the activity starts, and OnCreate and the
 * fragments read that static field. SaveChanges refuses a blank name; otherwise it saves the entry
 * and flags the map page to rebuild its maps.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Android.Text;
using CtlSwipeView;
using LanraVia;
using LanraVia.Db;
using LanraVia.Localization;

namespace LanmeTra
{
	[Activity(MainLauncher = false)]
    public class MapInfoPage : PivotControl
    {
    	internal  static MapEx Thismark;
        
    	/// <summary>
    	/// Only stores the entry; an IMarkEx that is not a MapEx leaves Thismark null.
    	/// </summary>
    	public static void Edit(IMarkEx markex)
        {
			// this is a static page for internal use only
            Thismark = markex as MapEx;
		}

        protected override void  OnCreate(Bundle savedInstanceState)
        {
            InitMarksInfo(Thismark);
			LayoutId = Resource.Layout.CtlPivotFrame;
			PagerContainerId = Resource.Id.PagerMapInfo;
			IndicatorContainerId = Resource.Id.IndicatorMapInfo;			
			
			FragmentsPvi =  new FragmentPvi[]
			                  {
			                  		new MapInfoDetailsFragment(),					// Name  		Info
									new MapInfoCacheFragment(),  					// ---- cache ---
			                  };
			base.OnCreate(savedInstanceState);
        }

        public override bool SaveChanges()
        {
            // A whitespace-only name counts as blank: the message is shown, nothing is saved and
            // false is returned.
            if (string.IsNullOrWhiteSpace(Thismark.Mark.Name))
            {
                HelperAndroid.MessageBox(AppResources.MessageDatabaseName, "", false);
                return false;
            }
			
			Thismark.Save(false); //NO REMARK
			MapPage.NeedMapsRecreate = true;
			return true;
        }
	}
}
