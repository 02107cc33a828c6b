using System;
using Android.OS;
using Android.Views;

namespace LanmeTra
{
	/// <summary>
	/// Base of the tab pages shown by PivotControl through FragmentAdapterPvi. A subclass sets
	/// LayoutId and Name in its constructor; the layout is inflated here, so the subclass only looks
	/// its views up on View from OnActivityCreated on.
	/// </summary>
	public class FragmentPvi : Android.Support.V4.App.Fragment
	{
		/// <summary>
		/// The layout this page inflates.
		/// </summary>
		public int LayoutId { get; set; }

		/// <summary>
		/// The tab title.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The tab icon's drawable id; 0 for none.
		/// </summary>
		public int Icon { get; set; }

		public FragmentPvi()
		{
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// The pages add their own items to the activity's options menu.
			SetHasOptionsMenu(true);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(LayoutId, container, false);
		}

		/// <summary>
		/// Called when the pager shows this page.
		/// </summary>
		public virtual void OnActivated()
		{
		}

		/// <summary>
		/// Copies the page's form into its record; PivotControl calls it on every page before it saves.
		/// </summary>
		public virtual void Save()
		{
		}
	}
}
