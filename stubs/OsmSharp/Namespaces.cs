// Stand-in for OsmSharp 4 namespaces that the code only imports; each holds one placeholder type.
namespace OsmSharp.Math.Geo.Simple { internal static class NamespacePlaceholder { } }
namespace OsmSharp.Tools.Math.Geo { internal static class NamespacePlaceholder { } }
namespace OsmSharp.Geo.Geometries { internal static class NamespacePlaceholder { } }
namespace OsmSharp.Collections.Tags { internal static class NamespacePlaceholder { } }
namespace OsmSharp.Osm { internal static class NamespacePlaceholder { } }
namespace OsmSharp.Units.Distance { internal static class NamespacePlaceholder { } }
namespace OsmSharp.UI.Map.Styles { internal static class NamespacePlaceholder { } }
namespace OsmSharp.Android { internal static class NamespacePlaceholder { } }
namespace OsmSharp.Android.UI { internal static class NamespacePlaceholder { } }
namespace OsmSharp.Android.UI.Controls { internal static class NamespacePlaceholder { } }
namespace OsmSharp.Routing.Osm.Streams { internal static class NamespacePlaceholder { } }
namespace OsmSharp.Routing.Osm.Interpreter { internal static class NamespacePlaceholder { } }
