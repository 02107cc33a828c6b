// Stand-in for OsmSharp 4 OsmSharp.UI.Map.Layers.Layer (base of the maker's map layers).
using System;
using System.Collections.Generic;
using OsmSharp.Math.Geo;
using OsmSharp.UI.Renderer;
using OsmSharp.UI.Renderer.Primitives;

namespace OsmSharp.UI.Map.Layers
{
    /// <summary>One layer of a map: told about view changes, asked for what it draws.</summary>
    public abstract class Layer
    {
        protected Layer()
        {
            IsVisible = true;
        }

        public object Tag { get; set; }

        public bool IsVisible { get; set; }

        /// <summary>The area the layer covers; null when unknown.</summary>
        public virtual GeoCoordinateBox Envelope
        {
            get { return null; }
        }

        protected internal virtual void ViewChanged(Map map, float zoomFactor, GeoCoordinate center, View2D view, View2D extraView)
        {
        }

        protected internal virtual void ViewChangedCancel()
        {
        }

        protected internal abstract IEnumerable<Primitive2D> Get(float zoomFactor, View2D view);

        public virtual void Close()
        {
        }

        internal event Action<Layer> Changed;

        /// <summary>Tells the map that this layer has new content to draw.</summary>
        protected void RaiseLayerChanged()
        {
            Changed?.Invoke(this);
        }
    }
}
