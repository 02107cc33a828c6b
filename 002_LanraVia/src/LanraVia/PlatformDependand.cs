/*
 * Static settings and factory delegates shared across the app: the OS value, the application
 * title, and creators for Here routing and geocoding. RouteEx falls back to NaviNone when
 * CreateHereNavi is null.
 */
using LanraVia.Navi;
using LanraVia.Portal;
using System.Collections.Generic;

namespace LanraVia
{
  // --- use other platform for real
  public class PlatformDependand
  {
    public enum OS
    {
      WindowsstoreappPhone,
      Windowsstoreapp,
      WP8,
      Android,
      IOS
    }
    public static OS OS_Platform { get; set; }
    public delegate LanraVia.Navi.INavi NaviHereCreateDelegate(LanraVia.Db.Route route, List<LanraVia.Db.RouteWaypoint> rwps);
    public static NaviHereCreateDelegate CreateHereNavi;

    public delegate IOnlinePortal GeocodingHereCreateDelegate();
    public static GeocodingHereCreateDelegate CreateHereGeocoder;

    private static string _applicationTitle;
    public static string ApplicationTitle { get { return _applicationTitle; } set { _applicationTitle = value; } }
  }
}
