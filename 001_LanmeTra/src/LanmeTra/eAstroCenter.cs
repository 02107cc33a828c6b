namespace LanmeTra
{
	/// <summary>
	/// The place the astro page computes sun and moon for; stored as int in AppSettings.AstroCenter.
	/// </summary>
	public enum eAstroCenter
	{
		FocusCenter = 0,
		MyPostion = 1
	}
}
