// Stand-in for the CtlSwipeView tab strip (a ViewPager indicator library): the tab titles of a
// ViewPager; selecting a page raises PageSelected.
using System;
using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Widget;

namespace CtlSwipeView
{
    /// <summary>
    /// Forwards the attached ViewPager's page selections as PageSelected events and passes
    /// CurrentItem and data-change calls through to that pager.
    /// </summary>
    public class TabPageIndicator : LinearLayout
    {
        ViewPager _pager;

        public TabPageIndicator(Context context) : base(context) { }
        public TabPageIndicator(Context context, IAttributeSet attrs) : base(context) { }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public void SetViewPager(ViewPager pager)
        {
            _pager = pager;
            _pager.PageSelected += (s, e) => PageSelected?.Invoke(this, new PageSelectedEventArgs(e.Position));
        }

        public int CurrentItem
        {
            get { return _pager == null ? 0 : _pager.CurrentItem; }
            set { if (_pager != null) _pager.CurrentItem = value; }
        }

        public void NotifyDataSetChanged()
        {
            _pager?.Adapter?.NotifyDataSetChanged();
        }
    }

    public class PageSelectedEventArgs : EventArgs
    {
        public PageSelectedEventArgs(int position) { Position = position; }
        public int Position { get; }
    }
}
