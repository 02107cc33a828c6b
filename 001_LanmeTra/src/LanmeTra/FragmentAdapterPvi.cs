/*
 * Pager adapter over a fixed FragmentPvi array: the page count, the fragments, the page titles and
 * the icon ids are all read from the array assigned to FragmentsPvi.
 */
using System;
using Android.Support.V4.View;
using Android.Support.V4.App;
using Android.Runtime;
using Java.Lang;

namespace LanmeTra
{

    [Preserve(AllMembers = true)]
    public class FragmentAdapterPvi : FragmentPagerAdapter
    {
        public FragmentPvi[] FragmentsPvi { get; set; }

        public FragmentAdapterPvi(FragmentManager p0) : base(p0) { }

        /// <summary>
        /// FragmentsPvi must be set before the pager asks for Count; while it is null, this throws
        /// NullReferenceException.
        /// </summary>
        public override int Count { get { return FragmentsPvi.Length ; } }

     
        public override Android.Support.V4.App.Fragment GetItem(int index)
        {
            // Returns the stored instance itself, so each page always uses the same fragment
            // object from the array.
            return FragmentsPvi[index] ;
        }

        
        public override Java.Lang.ICharSequence GetPageTitleFormatted(int index)
        {
            return new Java.Lang.String(((FragmentPvi)GetItem(index)).Name);
        }

        public int GetIconResId(int index)
        {
            return ((FragmentPvi)GetItem(index)).Icon;
        }
    }
}
