namespace LanmeTra
{
	/// <summary>
	/// Request codes of StartActivityForResult.
	/// </summary>
	public enum eActivityRequestCode
	{
		Rename = 1
	}
}
