// Stand-in for OsmSharp 4 OsmSharp.UI.Map.Map (the layer list behind a map view).
using System;
using System.Collections.Generic;
using OsmSharp.Math.Geo;
using OsmSharp.Math.Geo.Projections;
using OsmSharp.UI.Map.Layers;
using OsmSharp.UI.Renderer;
using OsmSharp.UI.Renderer.Primitives;

namespace OsmSharp.UI.Map
{
    /// <summary>An ordered list of layers (index 0 is drawn first) over a web mercator projection.</summary>
    public class Map
    {
        private readonly List<Layer> _layers = new List<Layer>();

        public Map()
        {
            Projection = new WebMercator();
        }

        public IProjection Projection { get; private set; }

        public int LayerCount
        {
            get { lock (_layers) return _layers.Count; }
        }

        public Layer this[int idx]
        {
            get { lock (_layers) return _layers[idx]; }
        }

        public void AddLayer(Layer layer)
        {
            lock (_layers) _layers.Add(layer);
            layer.Changed += OnLayerChanged;
            OnLayerChanged(layer);
        }

        public void InsertLayer(int idx, Layer layer)
        {
            lock (_layers) _layers.Insert(idx, layer);
            layer.Changed += OnLayerChanged;
            OnLayerChanged(layer);
        }

        public bool RemoveLayer(Layer layer)
        {
            bool removed;
            lock (_layers) removed = _layers.Remove(layer);
            layer.Changed -= OnLayerChanged;
            if (removed) OnLayerChanged(layer);
            return removed;
        }

        /// <summary>Closes every layer.</summary>
        public void Close()
        {
            foreach (var layer in Layers()) layer.Close();
        }

        /// <summary>Raised when a layer is added, removed or reports a change.</summary>
        internal event Action Changed;

        private void OnLayerChanged(Layer layer)
        {
            Changed?.Invoke();
        }

        internal List<Layer> Layers()
        {
            lock (_layers) return new List<Layer>(_layers);
        }

        /// <summary>Tells every visible layer about the new view, then collects what each
        /// visible layer would draw, in layer order.</summary>
        internal List<KeyValuePair<Layer, List<Primitive2D>>> Render(float zoomFactor, GeoCoordinate center, View2D view)
        {
            var result = new List<KeyValuePair<Layer, List<Primitive2D>>>();
            foreach (var layer in Layers())
            {
                if (!layer.IsVisible) continue;
                layer.ViewChanged(this, zoomFactor, center, view, view);
                var drawn = new List<Primitive2D>();
                var got = layer.Get(zoomFactor, view);
                if (got != null) drawn.AddRange(got);
                result.Add(new KeyValuePair<Layer, List<Primitive2D>>(layer, drawn));
            }
            return result;
        }

        /// <summary>Tells every layer that pending view work is no longer needed.</summary>
        internal void ViewChangedCancel()
        {
            foreach (var layer in Layers()) layer.ViewChangedCancel();
        }
    }
}
