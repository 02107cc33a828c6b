/*
 * Holds per-map state for a layer that shows several vector maps at once. SingleQmv bundles one
 * map with its settings, theme and layer, and disposing it disposes its VectorMap.
 * LayerMultiQmvChild draws nothing itself and returns no primitives. It registers its map with the
 * parent LayerMultiQmv, shares the parent's back colour, and on Close removes its entry from the
 * parent's list.
 */
using System;
using System.Collections.Generic;
using OsmSharp.Math.Geo;
using OsmSharp.Math.Geo.Simple;
using OsmSharp.Math.Primitives;
using OsmSharp.UI.Map.Styles;
using OsmSharp.UI.Renderer;
using OsmSharp.UI.Renderer.Primitives;
using LanraVia.Qmv;
using LanraVia;
using LanraVia.Db;

namespace OsmSharp.UI.Map.Layers
    {
	public class SingleQmv : IDisposable
        {
		internal RenderThemeEx _renderTheme { get; set; }
		internal MapItem _map { get; set; }
		internal VecmapSettings _vmapsettings { get; set; }
		internal VectorMap _vecMap { get; set; }
		internal Layer _layer { get; set; }

		/// <summary>
		/// True only when the layer's Tag is an IMarkEx whose Hidden flag is set.
		/// </summary>
		internal bool Hidden => _layer != null && _layer.Tag is IMarkEx && ((IMarkEx)_layer.Tag).Hidden;
		internal bool HiddenPrevious { get; set; }

		public void Dispose()
            {
			_vecMap.Dispose();
            }
        }


    public class LayerMultiQmvChild : Layer
        {

		LayerMultiQmv _parent;

		public LanraVia.Qmv.VectorMap VectorMap => _vecMap;
		LanraVia.Qmv.VectorMap _vecMap;

		public LayerMultiQmvChild( LayerMultiQmv parent, LanraVia.Qmv.VectorMap vecmap, bool test)
		 :base() 
			{
			_parent = parent;
			_vecMap = vecmap;
			_parent.AddQmv(_vecMap, this);
			}
			

		public static LayerMultiQmvChild Create(LayerMultiQmv parent, LanraVia.Qmv.VectorMap vecmap)
            {

			// Returns null when a map with the same database path is already registered, so one
			// file never appears twice.
			if ( parent.AllQmvs.Find ( x => x._vecMap.Connection.DatabasePath == vecmap.Connection.DatabasePath ) != null) return null;
			return new LayerMultiQmvChild(parent, vecmap,true);
			}

		public override int? BackColor { get => _parent.BackColor; set => _parent.BackColor = value; }


		protected override void ViewChanged ( OsmSharp.UI.Map.Map map, float zoomFactor, GeoCoordinate center, View2D view, View2D extraView )
			{
			}

		protected override IEnumerable<Primitive2D> Get(float zoomFactor, View2D view)
			{
			return new List<Primitive2D>();
			}


        public override void Close()
            {
            base.Close();
			foreach ( var q in _parent.AllQmvs )
				{
				if ( q._vecMap.Equals ( this._vecMap ) )
					{
					_parent.AllQmvs.Remove ( q );
					// Returns right after Remove, because continuing to enumerate the modified
					// list would throw.
					return;
					}
				}
			}

        }


}
