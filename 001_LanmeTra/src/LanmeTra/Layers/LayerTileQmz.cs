// Stand-in for the maker's LayerTileQmz (OsmSharp 4 fork, missing from the repo): the tiles of an
// offline tile map (a .qmz archive read by LanraVia's QmzManager, or another ITileLoader) for the
// visible area.
using System;

using LanraVia.Db;
using LanraVia.Tiles;

namespace OsmSharp.UI.Map.Layers {
	/// <summary>
	/// Tiles come from the loader (QmzManager: outside the map's zoom range or not in the archive
	/// there is none, and a tile not there is not asked for again). Closing the layer disposes the
	/// loader, which closes the archive. A failing read (e.g. a key that does not match) is
	/// reported through the loader's progress reporter.
	/// </summary>
	public class LayerTileQmz : LayerTileBase {
		public LayerTileQmz(MapItem map, ITileLoader loader)
			: base(map, loader, 80) {
		}

		protected override TimeSpan MissingRetry {
			get { return TimeSpan.MaxValue; }
		}

		protected override string Kind {
			get { return "qmz tiles"; }
		}
	}
}
