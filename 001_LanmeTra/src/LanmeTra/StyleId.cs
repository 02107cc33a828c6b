namespace LanmeTra
{
	/// <summary>
	/// Theme attributes of menu icons, cast to int and resolved through HelperAndroid.StyleId.
	/// </summary>
	public enum StyleId
	{
		menu_table_add = Resource.Attribute.menu_table_add,
		menu_record_add = Resource.Attribute.menu_record_add,
		menu_paste = Resource.Attribute.menu_paste,
		menu_records_delete = Resource.Attribute.menu_records_delete,
		menu_records_show = Resource.Attribute.menu_records_show,
		menu_copy = Resource.Attribute.menu_copy
	}
}
