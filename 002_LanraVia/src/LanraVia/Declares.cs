// The enums that AppSettings stores for the map, the cloud and the compass.
namespace LanraVia.Declares.Map
{
	public enum eMapMode
	{
		Road
	}
}

namespace LanraVia.Declares.Clouds
{
	public enum eClouds
	{
		Skydrive
	}
}

namespace LanraVia.Declares.CompassControl
{
	public enum eCompassMode
	{
		Gps
	}
}
