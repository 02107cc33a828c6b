/*
 * Supplies an ExpandableListView with search results as one group: the group row shows a status
 * text, and each child row shows one IMarkEx. AddToList appends results and re-sorts the whole
 * list in the requested order. Every method that changes the data ends with NotifyDataSetChanged
 * so the list redraws. SelectThis records a selected index that widens that row's info text, and
 * in map mode the info line is hidden. GetGroup and GetChild return null and every id is 0, so
 * rows are addressed by position only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using LanraVia;
using LanraVia.Db;
using LanraVia.Portal;

namespace LanmeTra
{
	public class FindResultListAdapter: BaseExpandableListAdapter
	{
		protected Android.App.Activity _context;
		private List<IMarkEx> _results;
		private bool _mapmode;
		private string _statustext;
		/// <summary>
		/// -1 matches no child index, so until a selection is made every row shows a one-line info.
		/// </summary>
		private int _selectedpos = -1;

		public FindResultListAdapter (Android.App.Activity context, bool mapmode)
		{
			_mapmode = mapmode;
			_context = context;
			_results = new List<IMarkEx> ();
		}

		public void ClearList()
		{
			// A new list replaces the old one instead of clearing it, so a list obtained earlier
			// through Results keeps its items.
			_results = new List<IMarkEx> ();
			this.NotifyDataSetChanged();
		}

		public void AddToList (List<IMarkEx> results, eSortResult sort)
		{
			// New results are appended before sorting, so they are sorted together with earlier
			// ones; any other sort value keeps arrival order.
			_results.AddRange (results);

			// Sort results
			if (sort == eSortResult.Min) 
				_results.Sort (new SortDist ());
            else if (sort == eSortResult.MinFavorite) 
                _results.Sort(new SortLastUsed());
            else if (sort == eSortResult.MinRank) 
                _results.Sort(new SortRating());
			
			this.NotifyDataSetChanged ();
		}

		public void UpdateStatus (string statustext)
		{
			_statustext = statustext;
			this.NotifyDataSetChanged ();
		}

		internal IMarkEx SelectThis(int position)
		{
			// position must be a valid child index, because the list indexer throws otherwise; the
			// redraw applies the six-line limit to the new row.
			_selectedpos = position;
			this.NotifyDataSetChanged ();
			return _results [position];
		}

		internal List<IMarkEx> Results
		{
			get { return _results; }
		}

		// Sortieren nach Entfernung
		class SortDist: Comparer<IMarkEx>
		{
			public override int Compare (IMarkEx x, IMarkEx y)
			{
				// A mark without a Vector compares equal to any other, so distance does not decide
				// its place in the result.
				if (x.Vector != null && y.Vector != null)
					return x.Vector.Distance.CompareTo (y.Vector.Distance);
				else
					return 0;
			}
		}

        // Sortieren nach Benutzung der Nadel
        class SortLastUsed : Comparer<IMarkEx>
        {
            public override int Compare(IMarkEx x, IMarkEx y)
            {
                // - wegen umgekehrtem Sortieren
                return -x.Mark.LastUsed.CompareTo(y.Mark.LastUsed);
            }
        }

        // Sortieren nach Bewertung
        class SortRating : Comparer<IMarkEx>
        {
            public override int Compare(IMarkEx x, IMarkEx y)
            {
                // - wegen umgekehrtem Sortieren
                return -x.Mark.Rating.CompareTo(y.Mark.Rating);
            }
        }

		public override int GroupCount 
		{
			// Only group 0 exists; its row carries the status text, and ProcessResults expands it
			// when results arrive.
			get { return 1; }
		}

		public override int GetChildrenCount (int groupPosition) 
		{
			return _results.Count; 
		}

		public override Android.Views.View GetGroupView (int groupPosition, bool isExpanded, Android.Views.View convertView, Android.Views.ViewGroup parent)
		{
			if (convertView == null)
			{
				convertView = Android.Views.LayoutInflater.From(_context).Inflate (Resource.Layout.findresult_group, parent, false);
			}
			var text = convertView.FindViewById<TextView>(Resource.Id.titlefind);
			// Recycled views are overwritten each time, so the header always shows the latest
			// status.
			text.Text = _statustext;
			return convertView;
		}

		public override Android.Views.View GetChildView (int groupPosition, int childPosition, bool isLastChild, Android.Views.View convertView, Android.Views.ViewGroup parent)
		{
			IMarkEx res = _results[childPosition];

			if (convertView == null) 
			{
				convertView = Android.Views.LayoutInflater.From (_context).Inflate (Resource.Layout.findresultchild, parent, false);
			}

			// When a vector text V exists, the row reads "V,  " followed by the name; otherwise it
			// shows only the name.
			String entf = (res.Vector != null) ? res.Vector.ToString() : "";
			if (!String.IsNullOrWhiteSpace(entf))
				entf += ",  ";

			TextView text = convertView.FindViewById<TextView>(Resource.Id.titlecachefind);
			text.Text = entf + res.Mark.Name;
			if (_mapmode)
				convertView.FindViewById<TextView>(Resource.Id.infocachefind).Visibility = ViewStates.Gone;			
			else
            {
                TextView info = convertView.FindViewById<TextView>(Resource.Id.infocachefind);
                info.Text = HelperX.RemoveHtmlTags(res.Mark.Info);
                // The selected row can grow to six lines and the others are held to one; because
                // SelectThis notifies, the rows redraw with the new limits.
                info.SetMaxLines((childPosition == this._selectedpos) ? 6 : 1);
            }

			return convertView;
		}

		public override long GetChildId (int groupPosition, int childPosition) 
		{ 
			// Every child and every group reports id 0.
			return 0; 
		}

		public override Java.Lang.Object GetGroup (int groupPosition) 
		{ 
			return null; 
		}

		public override long GetGroupId (int groupPosition) 
		{ 
			return 0; 
		}

		public override Java.Lang.Object GetChild (int groupPosition, int childPosition) 
		{ 
			return null; 
		}

		public override bool HasStableIds  
		{
			get { return true; }
		}

		public override bool IsChildSelectable (int groupPosition, int childPosition) 
		{ 
			return true; 
		}

	}
}
