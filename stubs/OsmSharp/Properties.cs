// Stand-in for OsmSharp 4: lets the OsmSharp.Android stand-in (the map view) drive the layers.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("OsmSharp.Android")]
