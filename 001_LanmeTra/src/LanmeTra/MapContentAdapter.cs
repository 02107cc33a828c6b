/*
 * Expandable list adapter over grouped map marks: each inner list is a group and each mark a child
 * row. Group rows show a typed count and buttons to toggle, zoom to or remove the whole group;
 * child rows do the same for one mark, and tapping a name opens its editor. Buttons on recycled
 * rows keep their first handler and carry their position in Tag: the group index on group rows,
 * group * 10000 + child on child rows, decoded by GetMark and RemoveMark. Actions change the
 * shared _content lists and the marks directly and set static MapPage flags such as
 * NeedDeleteCheck and ZoomOnShow.
 */
using System;
using System.Collections.Generic;

using Android.Widget;
using Android.Views;
using Android.App;
using Android.Runtime;
using Android.Content;

using LanraVia.Db;
using LanraVia.Geo;

using Activity = Android.App.Activity;
using Android.Content.Res;
using Android.Util;

namespace LanmeTra
{

/// <summary>
/// Creates the list view row of each item in the list
/// 
/// Tag in the list elements
/// group buttons: group number
/// child name and buttons: group number * 10000 + number of the mark in the group
///     
/// </summary>
public class MapContentAdapter : BaseExpandableListAdapter
    {
    /// <summary>
    /// Multiplier for child Tags, e.g. group 2, child 35 gives 20035, which decodes back to 2 and
    /// 35; child indexes must stay below 10000 to decode correctly.
    /// </summary>
    private const int ff = 10000;
		
    protected Activity context;
    /// <summary>
    /// The caller's list is used as is; remove actions change it in place.
    /// </summary>
    protected List<List<IMarkEx>> _content;
	
	// css classes	(values read in ctor)
	private int visbuttontrueid;
	private int visbuttonfalseid;
	private int showbuttonid;
	private int removebuttonid;

    public MapContentAdapter(Activity context, List<List<IMarkEx>> content) {
        this.context = context;
		_content = content;
		visbuttontrueid = HelperAndroid.StyleId(context.Theme, Resource.Attribute.visbuttonTrue);
		visbuttonfalseid = HelperAndroid.StyleId(context.Theme, Resource.Attribute.visbuttonFalse);
		showbuttonid = HelperAndroid.StyleId(context.Theme, Resource.Attribute.showButton);
		removebuttonid = HelperAndroid.StyleId(context.Theme, Resource.Attribute.removeButton);
    }
    
    public override int GroupCount {
        get { return _content.Count; }
    }

    public override int GetChildrenCount(int groupPosition)
	{
		// Any exception, such as an out-of-range group, counts as no children.
		try {
			return _content[groupPosition].Count;
		} catch (Exception) {
			return 0;
		}
    }
	
	// helper
    private IMarkEx GetMark(int groupPosition, int childPosition)
    {
		// Returns null instead of throwing for an invalid position.
		try {
			return _content[groupPosition][childPosition];
		} catch(Exception) {
			return null;
		}
    }
	private IMarkEx GetMark(int tag) {
		int gp = tag / ff; 
		// cp is tag modulo ff.
		int cp = tag - gp * ff;
		return GetMark(gp, cp);
	}
	private void RemoveMark(int tag) {
		int gp = tag / ff; 
		int cp = tag - gp * ff;
		// Tags of the later children now point one slot too far until NotifyDataSetChanged rebinds
		// the rows.
		_content[gp].RemoveAt(cp);
	}

#region Group Rows
    public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
    {
        if (convertView == null) {
			convertView = LayoutInflater.From(context).Inflate(Resource.Layout.mapLayerList, parent, false);
		}
		
		TextView name = convertView.FindViewById<TextView>(Resource.Id.MapContentName);
		var markList = _content[groupPosition];
        if ((markList != null) && (markList.Count > 0)) 
        {
			// The label uses the datatype of the first mark together with the group's count.
			name.Text = DbHelper.CountRecords(DbHelper.Datatype(markList[0].Mark), _content[groupPosition].Count);
		} else
		{
			name.Text = "Empty";
		}

		// The group counts as visible if any one mark is not hidden.
		var noneVisible = true;
		foreach( var m in _content[groupPosition])
			if (! m.Hidden)
			{
				noneVisible = false;
				break;
			}
		
		// visible button
		var visbutton = convertView.FindViewById<ImageButton>(Resource.Id.MapContentVisible);
		visbutton.SetImageResource(noneVisible ? visbuttonfalseid : visbuttontrueid);
		// Tag is null only on a newly inflated view, so each button gets its handler once;
		// rebinding a recycled view only updates the Tag.
		if (visbutton.Tag == null) {
			visbutton.Click += visiblegroup_Click;
		}
		visbutton.Tag = groupPosition;
		
		// showbutton
		var showbutton = convertView.FindViewById<ImageButton>(Resource.Id.MapContentShow);
		showbutton.SetImageResource(showbuttonid);
		if (showbutton.Tag == null) {
			showbutton.Click += showgroup_Click;
		}
		showbutton.Tag = groupPosition;
		
		// remove button
		var removebutton = convertView.FindViewById<ImageButton>(Resource.Id.MapContentRemove);
		removebutton.SetImageResource(removebuttonid);
		if (removebutton.Tag == null) {
			removebutton.Click += removegroup_Click;
		}
		removebutton.Tag = groupPosition;
		return convertView;
    }
	
	void visiblegroup_Click(object sender, EventArgs e)
	{
		ImageButton btn = (ImageButton)sender;
		int gp = (int)btn.Tag;
		// If every mark is hidden, all are shown; otherwise all are hidden. An empty group has
		// nothing to change.
		bool allhidden = true;
		foreach(var m in _content[gp]) 
			if (! m.Hidden) {
				allhidden = false;
				break;
			}
		foreach(var m in _content[gp]) 
			m.Hidden = ! allhidden;
		NotifyDataSetChanged();
		MapPage.NeedDeleteCheck = true;
	}
	void showgroup_Click(object sender, EventArgs e)
	{
		ImageButton btn = (ImageButton)sender;
		int gp = (int)btn.Tag;
		LocationArea bb = new LanraVia.Geo.LocationArea();
		// Unhides every mark and joins their bounding boxes, so the map zooms to the whole group
		// once this activity closes.
		foreach(var m in _content[gp]) {
			m.Hidden = false;
			bb.Join(m.BoundingBox);
		}
		MapPage.ZoomOnShow = bb;
		MapPage.NeedDeleteCheck = true;
		context.Finish();	// Activity MapLayers;
	}
		
	void removegroup_Click(object sender, EventArgs e)
	{
		ImageButton btn = (ImageButton)sender;
		int gp = (int)btn.Tag;
		// On Yes each mark is made invisible and saved, then the group is emptied; its row stays
		// and shows "Empty".
		HelperAndroid.MessageBoxIfYes("Remove all from map?", context, (s,ev) => {
			foreach(var m in _content[gp]) {
				m.Mark.Visible = false;
				m.Save(false);
			}
			_content[gp].Clear();
			NotifyDataSetChanged();
		MapPage.NeedDeleteCheck = true;
		});
	}
	
	#endregion

#region ExtendendRows
	
	public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
	{
		if (convertView == null) {
			convertView = LayoutInflater.From(context).Inflate(Resource.Layout.mapLayerListChild, parent, false);
		}		
		var item = GetMark(groupPosition, childPosition);

		TextView name = convertView.FindViewById<TextView>(Resource.Id.MapChildName);
		// Name2 is appended directly to the mark name.
		name.Text = item.Mark.Name + item.Name2;
		if (name.Tag == null) {
			name.Click += name_Click;
		}
		name.Tag = groupPosition * ff + childPosition;	// markier name
		
		// showbutton
		var showbutton = convertView.FindViewById<ImageButton>(Resource.Id.MapChildShow);
		showbutton.SetImageResource(showbuttonid);
		if (showbutton.Tag == null) {
			showbutton.Click += showchild_Click;
		}
		showbutton.Tag = groupPosition * ff + childPosition;
		
		// visiblebutton
		var visbutton = convertView.FindViewById<ImageButton>(Resource.Id.MapChildVisible);
		visbutton.SetImageResource(item.Hidden ? visbuttonfalseid : visbuttontrueid);
		if (visbutton.Tag == null) {
			visbutton.Click += visiblechild_Click;
		}
		visbutton.Tag = groupPosition * ff + childPosition;
		var removebutton = convertView.FindViewById<ImageButton>(Resource.Id.MapChildRemove);
		removebutton.SetImageResource(removebuttonid);
		if (removebutton.Tag == null) {
			removebutton.Click += removechild_Click;
		}
		removebutton.Tag = groupPosition * ff + childPosition;
		
		return convertView;
	}
	
	// handles the onclick of the name and the buttons
	
	void name_Click(object sender, EventArgs e) {
		TextView txt = (TextView)sender;
		LanraVia.Db.IMarkEx item = GetMark((int)txt.Tag);
		// EditMark returns the activity type for the mark or null; an activity starts only for a
		// non-null type.
		Type t = LanmeTra.MarkInfo.EditMark(item);
		if (t != null)
			context.StartActivity(new Intent(context, t));
	}

	void showchild_Click(object sender, EventArgs e)
	{
		ImageButton btn = (ImageButton)sender;
		LanraVia.Db.IMarkEx item = GetMark((int)btn.Tag);
		// Unhides the mark and sets it as the zoom target, then closes this activity.
		item.Hidden = false;
		MapPage.ZoomOnShow = item.BoundingBox;
		context.Finish();
	}
	void visiblechild_Click(object sender, EventArgs e)
	{
		ImageButton btn = (ImageButton)sender;
		LanraVia.Db.IMarkEx item = GetMark((int)btn.Tag);
		// Updates only this button's icon; the group row's icon is recalculated on the next
		// rebind.
		item.Hidden = !item.Hidden;
		btn.SetImageResource( item.Hidden ? visbuttonfalseid : visbuttontrueid);
		MapPage.NeedDeleteCheck = true;
	}
	
	void removechild_Click(object sender, EventArgs e)
	{
		ImageButton btn = (ImageButton)sender;
		LanraVia.Db.IMarkEx markex = GetMark((int)btn.Tag);
		
		// The mark is looked up before the dialog opens; on Yes the Tag is decoded again to remove
		// the same position.
		HelperAndroid.MessageBoxIfYes("Remove from map?", context, (s,ev) => {
			markex.Mark.Visible = false;
			markex.Save(false);
			RemoveMark((int)btn.Tag);
			NotifyDataSetChanged();
		MapPage.NeedDeleteCheck = true;
		});
	}
	#endregion
	
#region System Funcstions for Class
    /// <summary>
    /// Ids are all 0 and items null; the adapter identifies rows only through its own view Tags.
    /// </summary>
    public override long GetChildId(int groupPosition, int childPosition)
    {
		return 0;
    }
	
	public override Java.Lang.Object GetGroup(int groupPosition) {
		return null;
	}

	public override long GetGroupId(int groupPosition) {
		return 0;
	}
	public override Java.Lang.Object GetChild(int groupPosition, int childPosition) {
		return null;
	}
 
	public override bool HasStableIds {
		get { return false; }
	}

	public override bool IsChildSelectable(int groupPosition, int childPosition) {
		return true;
	}
#endregion
}
}
