/*
 * Merges several vector maps into one map layer and turns them into a single drawable scene.
 * ViewChanged decides whether a rebuild is needed, by checking the visible area, zoom, map count,
 * hidden flags and overlay state. RecreateScene then rebuilds the scene under a lock from each
 * visible map's raster tiles, lines and POIs, styled by that map's render theme. Lines are
 * simplified to the current degrees per pixel and kept in a cache keyed by line id, and tile
 * images are kept in a cache keyed by tile id. Get, which takes the same lock, returns the tile
 * images first and then the scene's primitives, while counters gathered during the rebuild become
 * the status text sent through the progress delegate.
 */
using OsmSharp.Math.Geo;
using OsmSharp.Math.Geo.Projections;
using OsmSharp.UI.Map;
using OsmSharp.UI.Renderer;
using OsmSharp.UI.Renderer.Images;
using OsmSharp.UI.Renderer.Primitives;
using OsmSharp.UI.Renderer.Scene;
using LanraVia;
using LanraVia.Qmv;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace OsmSharp.UI.Map.Layers
{
    /// <summary>
    /// Each entry in AllQmvs carries its own vector map, settings and render theme, while the
    /// scene, the caches and the counters are shared by all entries.
    /// </summary>
    public class LayerMultiQmv : Layer
    {
        /// <summary>
        /// Web Mercator projection that turns every line, point and tile corner into scene
        /// coordinates; the map's own projection is only used in ViewChanged to get the zoom level
        /// and the view box.
        /// </summary>
        private IProjection _projection;
        /// <summary>
        /// Rebuilt by RecreateScene and read by Get; both use this object as their lock, so a read
        /// never sees a half-built scene.
        /// </summary>
        private Scene2D _scene;
        /// <summary>
        /// Box used for the last rebuild, which is the view enlarged by 1.2; it stays null until
        /// the first rebuild, so the first ViewChanged always rebuilds.
        /// </summary>
        private GeoCoordinateBox _currentBox = null;

        /// <summary>
        /// Zoom of the last rebuild; NeedRefresh zeroes it so the next comparison in ViewChanged
        /// forces a rebuild and a full line-cache clear.
        /// </summary>
        private float _currentZoom;

        /// <summary>
        /// Per-rebuild counters, reset at the start of RecreateScene and written into MapStatus in
        /// the slots labelled "from db", "rendered" and "too small".
        /// </summary>
        private int _l1;
        private int _l2;
        private int _p1;
        private int _p2;
        private int _pois1;
        private int _pois2;
        private int _tiles;
        private int _tooSmall;

        /// <summary>
        /// Set by ViewChangedCancel and checked after each item is added, so a running rebuild
        /// stops its current tile, line or POI loop.
        /// </summary>
        private bool _cancel;
        /// <summary>
        /// True when a tile layer sits at a lower index than this layer in the map; it makes
        /// BackColor null and filters areas and land polygons out of the vector drawing.
        /// </summary>
        private bool _isOverlay;
        private bool _overlayRenderAreas;

        /// <summary>
        /// Degrees of latitude and longitude per screen pixel, multiplied by display density; they
        /// are the tolerances passed to Reduce when lines are simplified.
        /// </summary>
        private double _latPerPixel;
        private double _lonPerPixel;
        /// <summary>
        /// Zoom-dependent multiplier for line widths and dash lengths, set in ViewChanged.
        /// </summary>
        private float _sizeFactor;
        private float _displayDensity;

        /// <summary>
        /// Recorded the first time an overlay line's style tags contain "land-polygons"; after
        /// that, lines with this style id are skipped while in overlay mode.
        /// </summary>
        private int _idLandPolygons; // LineStyleIdx of the landcover style

        /// <summary>
        /// Maps in the order they were added; entry 0 alone supplies the background colour, the
        /// selected-item style and the icon check, and Close sets the list to null.
        /// </summary>
        public List<SingleQmv> AllQmvs { get; set; }
       
        /// <summary>
        /// Called with the map name when each map's rebuild starts and with MapStatus when the
        /// whole rebuild ends.
        /// </summary>
        ReportProgressDelegate _reportProgress;

        /// <summary>
        /// Tile images for the current scene, cleared at each rebuild and placed ahead of the
        /// vector primitives by Get.
        /// </summary>
        List<Primitive2D> _rasterTiles;

        /// <summary>
        /// Map count seen by the last ViewChanged; AddQmv and Close reset it to 0, so the next view
        /// change with at least one map counts as a change.
        /// </summary>
        private int _qmvCountPrevious;

        /// <summary>
        /// Background used when the first map's theme defines none.
        /// </summary>
        private int _colWhite = OsmSharp.UI.SimpleColor.FromKnownColor(KnownColor.White).Value;
        private int _colBlack = OsmSharp.UI.SimpleColor.FromKnownColor(KnownColor.Black).Value;

        /// <summary>
        /// Simplified lines keyed by line id and reused across rebuilds; ViewChanged empties it
        /// when the zoom changes, because the simplification depends on pixel size, and at the same
        /// zoom only once it holds more than 50000 lines.
        /// </summary>
        private Dictionary<long, Line> _lineCache = new Dictionary<long, Line>();

        /// <summary>
        /// Key "w " plus the style's tag string, counting how many lines used each style in the
        /// last rebuild; StyleCounts reads it.
        /// </summary>
        private Dictionary<string, int> _currentStyleCounts = new Dictionary<string, int>();

         /// <summary>
         /// Hit and add counts since the line cache was last cleared, shown in MapStatus.
         /// </summary>
         private int _cacheHits;
         private int _cacheAdds;


        /// <summary>
        /// Turns tile bitmaps into platform images for Image2D.
        /// </summary>
        NativeImageCacheBase _nativeImageCache;
        /// <summary>
        /// Tile images keyed by tile id; they are reused across rebuilds until, at the start of a
        /// rebuild, the count exceeds _tileCacheMax, when all are disposed and dropped.
        /// </summary>
        Dictionary<long, Image2D> _tileCache;
        private int _tileCacheMax = 20;

        /// <summary>
        /// Sets up the Web Mercator projection, the scene built on it, the empty map and tile lists
        /// and the image caches; displaydensity later scales the simplification tolerances.
        /// </summary>
        public LayerMultiQmv(ReportProgressDelegate reportProgress, float displaydensity)
        {
            _projection = new WebMercator();

            _displayDensity = displaydensity;

            _reportProgress = reportProgress;
            _scene = new OsmSharp.UI.Renderer.Scene.Scene2D(_projection, 16f);

            AllQmvs = new List<SingleQmv>();
            _rasterTiles = new List<Primitive2D>();

            InitTileCache();

        }

        /// <summary>
        /// Wraps the vector map, its settings and child layer in a new entry, builds a theme from
        /// all of its styles, and then applies the theme named in its settings; resetting
        /// _qmvCountPrevious makes the next ViewChanged rebuild.
        /// </summary>
        public void AddQmv(VectorMap vecmap, Layer child)
        {
            SingleQmv sq = new SingleQmv();
            sq._vecMap = vecmap;
            sq._map = vecmap.Map;
            sq._vmapsettings = vecmap.Map.Vecmapsettings;
            sq._layer = child;

            var styles = vecmap.GetAllStyles();
            sq._renderTheme = new RenderThemeEx(styles);

            AllQmvs.Add(sq);
            _qmvCountPrevious = 0;

            SetRenderThemeByName(sq._vmapsettings.RenderTheme, sq._map.Name);
        }

        /// <summary>
        /// Applies the theme to the first map whose name matches, or to the first map of all when
        /// mapname is null or empty; the break stops after one map. No rebuild is started here, and
        /// the style counts and MaxElementesPerStyle are reset afterwards.
        /// </summary>
        public void SetRenderThemeByName(string renderthemenmame, string mapname)
        {
            foreach (var qmv in AllQmvs)
            {
                if (qmv._map.Name == mapname || string.IsNullOrEmpty(mapname))
                {
                    var newTheme = qmv._vecMap.GetRenderTheme(renderthemenmame, true);
                    qmv._renderTheme.SetRenderTheme(newTheme, null);
                    break;
                }
            }
            _currentStyleCounts = new Dictionary<string, int>();

            MaxElementesPerStyle = 1000;
        }


        /// <summary>
        /// Gathers theme names from every map and removes duplicates.
        /// </summary>
        public List<string> GetAllRenderThemeNamesDistinct()
        {
            var loc = new List<string>();
            foreach (var qmv in AllQmvs)
            {
                loc.AddRange(qmv._vecMap.GetAllRenderThemeNames()); 
            }
            return loc.Distinct().ToList();
        }



        /// <summary>
        /// Clears the scene, disposes every map entry, drops the list and disposes all cached tile
        /// images; AllQmvs is null afterwards.
        /// </summary>
        public override void Close()
        {
            base.Close();
            _scene.Clear();
            foreach (var qmv in AllQmvs)
            { 
                qmv.Dispose();
            }
            AllQmvs = null;
            _qmvCountPrevious = 0;

            ClearTileCache();
        }

        /// <summary>
        /// Returns null in overlay mode so the tile layer below stays visible, and also when no map
        /// is loaded; otherwise it gives the first map's theme colour, or white when that colour is
        /// null.
        /// </summary>
        public override int? BackColor
        {
            get
            {
                if (_isOverlay)
                    return null;
                if (AllQmvs.Count == 0)
                    return null;
                if (AllQmvs[0]._renderTheme.BackColor == null)
                    return _colWhite;
                return AllQmvs[0]._renderTheme.BackColor;
            }
            set
            {
                // Writes only into the first map's theme.
                AllQmvs[0]._renderTheme.BackColor = value;
            }
        }

        /// <summary>
        /// After this, the next ViewChanged sees a zoom change unless the real zoom is 0.
        /// </summary>
        public void NeedRefresh()
        {
            _currentZoom = 0;
        }
        /// <summary>
        /// When true, ViewChanged returns at once and the current scene is left as it is.
        /// </summary>
        public bool DontLoadFromDb { get; set; }

        /// <summary>
        /// When true, Get returns an empty list instead of the scene.
        /// </summary>
        public bool DontRender { get; set; }



        public int MaxElementesPerStyle { get; set; }
        /// <summary>
        /// Cache, timing and counter text built at the end of each RecreateScene.
        /// </summary>
        public string MapStatus { get; private set; }

        /// <summary>
        /// When false, lines and POIs whose style is marked Unknown are not drawn.
        /// </summary>
        public bool RenderUnknown { get; set; }


        /// <summary>
        /// One line per style, "count&lt;TAB&gt;key", with the highest count first; for example,
        /// counts {"w a":3, "w b":7} give "7\tw b" and then "3\tw a".
        /// </summary>
        public string StyleCounts
        {
            get
            {
                var templist = new List<Tuple<int, string>>();
                foreach (var kv in _currentStyleCounts)
                {
                    templist.Add(Tuple.Create<int, string>(kv.Value, kv.Key));
                }

                var list = templist.OrderByDescending(x => x.Item1).ToList();
                string s = "";
                foreach (var tu in list)
                {
                    s += String.Format("{0}\t{1}" + Environment.NewLine, tu.Item1.ToString(), tu.Item2);
                }
                return s;
            }
        }

        /// <summary>
        /// Walks the layers with a lower index than this one, skipping LayerMultiQmvChild layers,
        /// and sets overlay mode at the first LayerTileQmz or LayerTileQweb it finds; it returns
        /// true only when the flag differs from its value before the call.
        /// </summary>
        private bool CheckIfOverlayChanged(OsmSharp.UI.Map.Map map)
        {
            bool isoverlaynow = _isOverlay;
            _isOverlay = false;
            for (int i = 0; i < map.LayerCount; i++)
            {
                var layertype = map[i].GetType();
                if (map[i].Equals(this))
                    break;

                if (layertype == typeof (LayerMultiQmvChild))
                    continue;

                if (layertype == typeof (LayerTileQmz) || layertype == typeof (LayerTileQweb))
                {
                    _isOverlay = true;
                    break;
                }
            }

            return _isOverlay != isoverlaynow;
        }


        /// <summary>
        /// Decides whether the scene must be rebuilt. If so, it refreshes each map's settings,
        /// stores the enlarged box and new zoom, trims the line cache and derives the per-pixel
        /// tolerances and size factor, and then calls RecreateScene.
        /// </summary>
        protected override void ViewChanged(OsmSharp.UI.Map.Map map, float zoomFactor, GeoCoordinate center, OsmSharp.UI.Renderer.View2D view, OsmSharp.UI.Renderer.View2D extraView)
        {
            if (DontLoadFromDb)
                return;

            if (!IsVisible)
                return;

            // The zoom comes from the map's projection, so it matches what the user sees even
            // though scene coordinates use _projection.
            var zoom = (float)map.Projection.ToZoomLevel(zoomFactor);

            var vb = view.OuterBox;
            var newbox = new GeoCoordinateBox(map.Projection.ToGeoCoordinates(vb.Min[0], vb.Min[1]),
                map.Projection.ToGeoCoordinates(vb.Max[0], vb.Max[1]));

            // A pan that stays inside the last 1.2-scaled box at the same zoom needs no rebuild;
            // leaving the box or any zoom change does.
            bool update = _currentBox == null || !_currentBox.Contains(newbox) || zoom != _currentZoom;
            if (_qmvCountPrevious != AllQmvs.Count)
            {
                _qmvCountPrevious = AllQmvs.Count;
                update = true;
            }

            // Each toggle of a map's Hidden flag forces one rebuild, because HiddenPrevious is
            // synced here.
            foreach (var qmv in AllQmvs)
            {
                if (qmv.HiddenPrevious != qmv.Hidden)
                {
                    qmv.HiddenPrevious = qmv.Hidden;
                    update = true;
                }
            }

            // Evaluated even when update is already true, because the call also refreshes
            // _isOverlay before the rebuild uses it.
            if (CheckIfOverlayChanged(map))
                update = true;

            if (!update)
                return;

            foreach (var qmv in AllQmvs)
            {
                qmv._vmapsettings = qmv._map.Vecmapsettings; // always get from main settings, so slider changes get read
            }
            // Every query in RecreateScene uses this enlarged box, so content slightly outside the
            // view is already in the scene when the user pans a little.
            _currentBox = newbox.Scale(1.2);

          
            // On a zoom change the cached lines were simplified for a different pixel size, so all
            // are dropped; at the same zoom they are kept unless more than 50000 are cached.
            if (_currentZoom != zoom)
            {
                ClearLineCache(0);
                _currentZoom = zoom;
            }
            else
                ClearLineCache(50000);

            // Scene-unit size of the view, used to get degrees per pixel over the enlarged box;
            // for example, 0.02 degrees of latitude over h = 1000 gives dh = 0.00002, and with
            // density 2 the tolerance is 0.00004.
            var w = (view.Width) * zoomFactor;
            var h = (view.Height) * zoomFactor;
            var dh = (_currentBox.MaxLat - _currentBox.MinLat) / h;
            var dw = (_currentBox.MaxLon - _currentBox.MinLon) / w;
            _latPerPixel = dh * _displayDensity;
            _lonPerPixel = dw * _displayDensity;

            // Size factor by zoom band: below 7 it is 0.3, from 12 to below 13 it is 0.7, from 15
            // to below 16 it is 1.2, and from 17 up it is 2.1; displayscale is fixed at 1.
            var displayscale = 1;
            _sizeFactor = 1f;
            if (_currentZoom < 7f)
            {
                _sizeFactor = displayscale * 0.3f;
            }
            else if (_currentZoom < 10f)
            {
                _sizeFactor = displayscale * 0.4f;
            }
            else if (_currentZoom < 11f)
            {
                _sizeFactor = displayscale * 0.5f;
            }
            else if (_currentZoom < 12f)
            {
                _sizeFactor = displayscale * 0.6f;
            }
            else if (_currentZoom < 13f)
            {
                _sizeFactor = displayscale * 0.7f;
            }
            else if (_currentZoom < 14f)
            {
                _sizeFactor = displayscale * 0.8f;
            }
            else if (_currentZoom < 15f)
            {
                _sizeFactor = displayscale * 0.9f;
            }
            else if (_currentZoom < 16f)
            {
               _sizeFactor = displayscale * 1.2f;
            }
            else if (_currentZoom < 17f)
            {
                _sizeFactor = displayscale * 1.6f;
            }
            else
            {
                _sizeFactor = displayscale * 2.1f;
            }

           RecreateScene();
        }

        /// <summary>
        /// Clears only when the count is above max, so max 0 empties any non-empty cache; the hit
        /// and add counters restart with it.
        /// </summary>
        private void ClearLineCache(int max)
        {
            if (_lineCache.Count > max)
            {
                _lineCache.Clear();
                _cacheHits = 0;
                _cacheAdds = 0;
            }
        }


        /// <summary>
        /// Creates the platform image cache and the empty tile dictionary; the constructor calls
        /// this once.
        /// </summary>
        void InitTileCache()
        {
            _nativeImageCache = NativeImageCacheFactory.Create();
            _tileCache = new Dictionary<long, Image2D>();
        }

        /// <summary>
        /// Disposes each cached tile image before dropping the entries.
        /// </summary>
        void ClearTileCache()
        {
            foreach (var image in _tileCache.Values)
            {
                image.Dispose();
            }
            _tileCache.Clear();
        }

        /// <summary>
        /// Builds the scene for all visible maps under the scene lock: it resets counters and
        /// cancel, clears the scene and tile list, and then adds tiles, lines and POIs map by map.
        /// The selected line is added last, and the status text is reported.
        /// </summary>
        private void RecreateScene()
        {
            lock (_scene)
            {
                long begin = DateTime.Now.Ticks;

                _l1 = _l2 = _p1 = _p2 = _pois1 = _pois2 = _tiles = 0;
                _tooSmall = 0;

                _currentStyleCounts.Clear();

                _cancel = false;

                _scene.Clear();
                _rasterTiles.Clear();

                // The tile cache is dropped as a whole, not trimmed, once it holds more than
                // _tileCacheMax entries.
                if(_tileCache.Count > _tileCacheMax)
                    ClearTileCache();

                // POI ids already drawn; maps after the first skip a POI whose id an earlier map
                // already added.
                HashSet<long> idpoisdone = new HashSet<long>();
                for (int i = 0; i < AllQmvs.Count; i++)
                {
                    if (AllQmvs[i].Hidden)
                        continue;

                    // Each map applies its own zoom offset; a map whose shifted zoom is outside
                    // its min and max levels adds nothing.
                    var currentZoom = _currentZoom + AllQmvs[i]._vmapsettings.ZoomOffset;

                    if (currentZoom < AllQmvs[i]._map.MinZoomLevel || currentZoom > AllQmvs[i]._map.MaxZoomLevel)
                          continue;


                    _reportProgress(AllQmvs[i]._map.Name, eReportStatus.ProgressBarIndeterminateVisible, 0);

                    if (AllQmvs[i]._vecMap.HasTiles)
                    {
                        var tiles = AllQmvs[i]._vecMap.GetTilesIntersectingArea(_currentBox.MaxLat,
                            _currentBox.MinLat, _currentBox.MaxLon, _currentBox.MinLon, currentZoom);
                        foreach (var t in tiles)
                        {
                            AddToScene(t, AllQmvs[i]);
                            if (_cancel)
                                break;
                        }
                    }

                    // Passes true once the line cache holds more than one line; what
                    // GetLinesInArea does with the flag is up to that method.
                    bool fromCache = _lineCache.Count > 1;
                    var lines = AllQmvs[i]._vecMap.GetLinesInArea(_currentBox.MaxLat, _currentBox.MinLat,_currentBox.MaxLon,
                        _currentBox.MinLon, currentZoom, false, null, fromCache);

                    foreach (var line in lines)
                    {
                        AddToScene(line, AllQmvs[i]);
                        if (_cancel)
                            break;
                    }

                    // A fresh POI filter is installed on the map at every rebuild.
                    var cvpois = new Pois.CurrentlyVisiblePois();
                    AllQmvs[i]._vecMap.CurrentPoiFilter = cvpois;

                    // A value of -1 turns POIs off for this map; otherwise the filter gets the
                    // style ids of the chosen group and a display zoom that uses the POI zoom
                    // offset.
                    if (AllQmvs[i]._vmapsettings.PoiGroupsVisible != -1)
                    {
                        cvpois.StyleIdsFilter = Pois.GetStylePoiFilter((Pois.PoiGroup)AllQmvs[i]._vmapsettings.PoiGroupsVisible, AllQmvs[i]._vecMap);
                        cvpois.DisplayZoom = _currentZoom + AllQmvs[i]._vmapsettings.ZoomOffsetPois;
                        cvpois.QueryZoom = cvpois.DisplayZoom;
                        // From display zoom 12 up, and for any group but 0, POIs are queried at
                        // zoom 18, and Pois.UsePoi then decides which of them are shown.
                        if (cvpois.DisplayZoom >= 12f && AllQmvs[i]._vmapsettings.PoiGroupsVisible != 0)
                        {
                            cvpois.QueryZoom = 18f;
                        }
                        var pois = AllQmvs[i]._vecMap.GetPoisInArea(_currentBox.MaxLat, _currentBox.MinLat,
                            _currentBox.MaxLon, _currentBox.MinLon, cvpois.QueryZoom, null, null);

                        foreach (var poi in pois)
                        {
                            // Counts every POI returned, including duplicates and POIs the filter
                            // later rejects.
                            _pois1++;
                            if (i != 0)
                            {
                                if (idpoisdone.Contains(poi.Id))
                                    continue;
                            }

                            if (Pois.UsePoi(poi, cvpois))
                            {
                                if (AllQmvs.Count > 0)
                                {
                                    idpoisdone.Add(poi.Id);
                                }

                                AddToScene(poi, AllQmvs[i]);
                                if (_cancel)
                                    break;
                            }
                        }
                    }
                }

                // Runs after every map so the highlighted line is added on top of the normal
                // content.
                AddSelected();

                // Elapsed time of the rebuild in milliseconds, from the difference in ticks.
                var msec = new TimeSpan(DateTime.Now.Ticks - begin).TotalMilliseconds;

                MapStatus = string.Format("cache count {0} hits {1}{2} time {3}" + Environment.NewLine +
                                          "lines/points/pois from db  {4}, {5}, {6} " + Environment.NewLine +
                                          "lines/points/pois/tiles rendered {7}, {8}, {9}, {10}, too small {11} ",
                    _cacheAdds, _cacheHits, "", msec.ToString("0 ms"),
                    _l1, _p1, _pois1,
                    _l2, _p2, _pois2, _tiles, _tooSmall);
                _reportProgress(MapStatus, eReportStatus.ProgressBarVisible, 0);


            }
        }


        /// <summary>
        /// Only tiles whose style has tile styles and a "projection" tag of EPSG:3857 are used. For
        /// each tile style in zoom range, the tile's image is built once per tile id and appended
        /// to _rasterTiles, so two matching styles append the same image twice.
        /// </summary>
        void AddToScene(Tile tile, SingleQmv vmap)
        {
            _tiles++;

            var style1 = vmap._renderTheme.GetStyleRender(tile);
            if (!style1.HasTileStyles)
            {
                return;
            }

            if (style1.Tags.GetValue("projection") != "EPSG:3857")
                return;


            var currentZoom = _currentZoom + vmap._vmapsettings.ZoomOffset;

            foreach (var singleStyle in style1.Styles)
            {
                if (!HelperX.IsBetween(currentZoom, singleStyle.MinZoom, singleStyle.MaxZoom))
                    continue;
                if (!singleStyle.IsTile)
                    continue;

                if (!_tileCache.ContainsKey(tile.Id))
                {
                    // If either corner projects to a non-finite value, the whole tile is skipped
                    // and nothing is cached.
                    var topleft = ProjToPixel(tile.Top, tile.Left);
                    if (topleft == null)
                        return;

                    var botright = ProjToPixel(tile.Bottom, tile.Right);
                    if (botright == null)
                        return;

                    // The x values of the two corners give left and right, and the y values give
                    // top and bottom.
                    double left = topleft[0];
                    double right = botright[0];
                    double bottom = botright[1];
                    double top = topleft[1];
                    var nimg = _nativeImageCache.Obtain(tile.Bitmap);

                    var tileimg = new Image2D(left, top, bottom, right, nimg);
                    _tileCache.Add(tile.Id, tileimg);
                }
                _rasterTiles.Add(_tileCache[tile.Id]);
            }
            return;
        }



        /// <summary>
        /// Projects with Web Mercator and returns null when either coordinate is infinite or NaN,
        /// so callers can drop that item instead of adding a bad point.
        /// </summary>
        double[] ProjToPixel(double lat, double lon)
        {
            var pixels = _projection.ToPixel(lat, lon);
            if (double.IsInfinity(pixels[0]) || double.IsInfinity(pixels[1]) || double.IsNaN(pixels[0]) || double.IsNaN(pixels[1]))
                return null;
            return pixels;
        }

        /// <summary>
        /// The POI's point is added before the zoom check of its styles, so a POI with no style in
        /// range still leaves a point without an icon or text. Icons scale by IconFactor, and
        /// labels take their text from key K and scale by FontFactor.
        /// </summary>
        void AddToScene(Poi poi, SingleQmv vmap)
        {
            _pois2++;
            var style2 = vmap._renderTheme.GetStyleRender(poi);
            if (!style2.HasNodeStyles)
            {
                return;
            }
            if (style2.Unknown && !RenderUnknown)
                return;

            var pixels = ProjToPixel(poi.Lat, poi.Lon);
            if (pixels == null)
                return;

            var idx = _scene.AddPoint(pixels[0], pixels[1]);

            // POIs use ZoomOffsetPois, not the ZoomOffset used for lines and tiles.
            var currentZoom = _currentZoom + vmap._vmapsettings.ZoomOffsetPois;

            foreach (var singleStyle in style2.Styles)
            {
                if (!HelperX.IsBetween(currentZoom, singleStyle.MinZoom, singleStyle.MaxZoom))
                    continue;

                var drawOrder = (uint)singleStyle.Draworder;

                if (singleStyle.IsPoi)
                {
                    var imageIdx = _scene.AddImage(singleStyle.Image);
                    _scene.AddIcon(idx, drawOrder, float.MinValue, float.MaxValue,
                        imageIdx,
                        vmap._vmapsettings.IconFactor);
                }
                else if (singleStyle.IsLabel)
                {
                    var txt = QmvHelper.GetLabelK(poi, singleStyle.K);
                    // A label with no text for its key is skipped, while the other styles of the
                    // same POI are still applied.
                    if (String.IsNullOrEmpty(txt))
                        continue;
                    _scene.AddText(idx, drawOrder,
                        float.MinValue, float.MaxValue, singleStyle.Size * vmap._vmapsettings.FontFactor, txt,
                        singleStyle.Color, singleStyle.Color2, singleStyle.Size2,
                        "Arial", singleStyle.Bold, singleStyle.Dy, singleStyle.Image);
                   
                }
            }
        }

        /// <summary>
        /// A line is taken from the cache by id when present; otherwise it is used as given, or
        /// fetched by id when it has no coordinates, then simplified with the per-pixel tolerances
        /// and cached. It is then styled, projected and added to the scene once per style whose
        /// zoom range fits.
        /// </summary>
        void AddToScene(Line line_from_db, SingleQmv vmap)
        {
             var id = line_from_db.Id;
            _l1++;
            Line line;

            // When the id is already cached, the cached line is used and the line_from_db object
            // passed in is ignored.
            if (!_lineCache.ContainsKey(id))
            {
                if(line_from_db.Coords == null)
                    line = vmap._vecMap.GetLineById(id);
                else
                    line = line_from_db;
                if (line == null)
                    return;
                _p1 += line.LatLons.Count;

                int count;
                line.LatLons.Reduce(_latPerPixel, _lonPerPixel, out count);

                _lineCache.Add(id, line);

                _cacheAdds++;
            }
            else
            {
                line = _lineCache[id];
                _cacheHits++;
            }

            int cnt = line.LatLons.Count;
            // After simplification a line with fewer than two points cannot be drawn; it is
            // counted as too small.
            if (cnt < 2)
            {
                _tooSmall++;
                return;
            }
            Style style = vmap._renderTheme.GetStyleRender(line);
            if (!style.HasWayStyles)
            {
               return;
            }

            if (style.Unknown && !RenderUnknown)
                return;


            if (!_currentStyleCounts.ContainsKey("w " + style.Tags.Tags))
                _currentStyleCounts.Add("w " + style.Tags.Tags, 0);
            _currentStyleCounts["w " + style.Tags.Tags]++;


            // Set when any style of this line fills an area; it is passed to filled polygons and
            // makes labels and icons sit at the line's center instead of its middle point.
            bool isarea = false;
            foreach (var singleStyle in style.Styles)
            {
                if (singleStyle.IsFilledArea)
                    isarea = true;
              
            }


            // Only lines that passed every check above count as rendered.
            _p2 += cnt;
            _l2++;

            // Despite their names, these arrays hold the projected x in latitudes and y in
            // longitudes; if any point projects to a non-finite value, the whole line is dropped.
            var latitudes = new double[cnt];
            var longitudes = new double[cnt];

            for (int i = 0; i < cnt; i++)
            {
                var pixels = ProjToPixel(line.LatLons[i].Lat, line.LatLons[i].Lon);
                if (pixels == null)
                    return;

                latitudes[i] = pixels[0];
                longitudes[i] = pixels[1];
            }

            // A null index from AddPointsQvm means nothing is added for this line.
            var idx = _scene.AddPointsQvm(latitudes, longitudes);
            if (idx != null)
            {
                foreach (var singleStyle in style.Styles)
                {        
                    if (!HelperX.IsBetween(_currentZoom + vmap._vmapsettings.ZoomOffset, singleStyle.MinZoom, singleStyle.MaxZoom))
                        continue;

                    // In overlay mode, filled areas are skipped unless the theme allows them,
                    // lines with the recorded land-polygon style id are skipped, and a style
                    // tagged "land-polygons" records its line's style id and is skipped too.
                    if (_isOverlay)
                    {

                        if ((singleStyle.IsFilledArea && !vmap._renderTheme.OverlayRenderAreas) || line.StyleId == _idLandPolygons)
                            continue;
                        if (style.Tags.Contains("land-polygons"))
                        {
                            _idLandPolygons = line.StyleId;
                            continue;
                        }

                    }

                    // The line goes one draw order above its style's order. Its width is Size ×
                    // LineFactor × _sizeFactor + 1; for example, Size 2, LineFactor 1 and zoom
                    // 13.5 (factor 0.8) give 2.6, and the dashes scale by the same factor without
                    // the +1.
                    if (singleStyle.IsLine)
                    {
                        var dasharr = singleStyle.DashesScaled(vmap._vmapsettings.LineFactor * _sizeFactor);
                 
                        _scene.AddStyleLine(idx.Value, (uint)(singleStyle.Draworder+1),
                            float.MinValue, float.MaxValue,
                            singleStyle.Color, singleStyle.Size * vmap._vmapsettings.LineFactor * _sizeFactor + 1.0f,
                            LineJoin.Round, dasharr, singleStyle.Image, line.LatLons.OuterInnerIdx);
                    }
                    else if (singleStyle.IsFilledArea)
                    {
                        _scene.AddStylePolygon(idx.Value, (uint)singleStyle.Draworder, float.MinValue, float.MaxValue,
                            singleStyle.Color.ApplyAlpha2Color(vmap._vmapsettings.AreaTransparency),
                          
                            singleStyle.Size,isarea,
                         
                            singleStyle.Image, line.LatLons.OuterInnerIdx);
                    }
                    else if (singleStyle.IsOutlinedArea)
                    {
                        _scene.AddStylePolygon(idx.Value, (uint)singleStyle.Draworder, float.MinValue, float.MaxValue,
                            singleStyle.Color.ApplyAlpha2Color(vmap._vmapsettings.AreaTransparency),
                          
                            singleStyle.Size, false,
                            singleStyle.Image, line.LatLons.OuterInnerIdx);
                    }
                
                    else if (singleStyle.IsLineText)
                    {
                        var txt = QmvHelper.GetLabelK(line, singleStyle.K);
                        if (!string.IsNullOrEmpty(txt))
                            _scene.AddStyleLineText(idx.Value, (uint)singleStyle.Draworder,
                                float.MinValue, float.MaxValue, singleStyle.Color,
                                singleStyle.Size * vmap._vmapsettings.FontFactor, txt,
                                "Arial", singleStyle.Color2, singleStyle.Size2);
                    }
                    else if (singleStyle.IsLabel)
                    {
                        var txt = QmvHelper.GetLabelK(line, singleStyle.K);
                        uint labelIdx;
                       if (DoDrawLabel(line.LatLons, txt, singleStyle.K, cnt, isarea, out labelIdx))             
                         _scene.AddText(labelIdx, (uint)singleStyle.Draworder,
                             float.MinValue, float.MaxValue, singleStyle.Size * vmap._vmapsettings.FontFactor, txt,
                             singleStyle.Color, singleStyle.Color2, singleStyle.Size2,
                             "Arial", singleStyle.Bold, singleStyle.Dy, singleStyle.Image);
                 
                    }

                    // Checked after the style chain above, so an icon style can add an icon as
                    // well. The non-empty "dummy" text and empty key always pass DoDrawLabel's
                    // label rules for lines with two or more points, so only the anchor position
                    // matters here.
                    uint iconIdx;
                    if (singleStyle.IsPoi && DoDrawLabel(line.LatLons, "dummy", "", cnt, isarea, out iconIdx))
                    {
                        var imageIdx = _scene.AddImage(singleStyle.Image);
                        _scene.AddIcon(iconIdx, (uint)singleStyle.Draworder, float.MinValue, float.MaxValue,
                            imageIdx, vmap._vmapsettings.IconFactor);
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Follows the same cache, style and scene steps as the Line overload, but starts from an
        /// id and always fetches the line by id when it is not cached.
        /// </summary>
        void AddToScene_0(long id, SingleQmv vmap)
        {
            _l1++;
            Line line;

            if (!_lineCache.ContainsKey(id))
            {
                line = vmap._vecMap.GetLineById(id);
                if (line == null)
                    return;
                _p1 += line.LatLons.Count;

                int count;
                line.LatLons.Reduce(_latPerPixel, _lonPerPixel, out count);

                _lineCache.Add(id, line);

                _cacheAdds++;
            }
            else
            {
                line = _lineCache[id];
                _cacheHits++;
            }

            int cnt = line.LatLons.Count;
            if (cnt < 2)
            {
                _tooSmall++;
                return;
            }
            Style style = vmap._renderTheme.GetStyleRender(line);
            if (!style.HasWayStyles)
            {
                return;
            }

            if (style.Unknown && !RenderUnknown)
                return;


            if (!_currentStyleCounts.ContainsKey("w " + style.Tags.Tags))
                _currentStyleCounts.Add("w " + style.Tags.Tags, 0);
            _currentStyleCounts["w " + style.Tags.Tags]++;


            bool isarea = false;
            foreach (var singleStyle in style.Styles)
            {
                if (singleStyle.IsFilledArea)
                    isarea = true;
            }


            _p2 += cnt;
            _l2++;

            var latitudes = new double[cnt];
            var longitudes = new double[cnt];

            for (int i = 0; i < cnt; i++)
            {
                var pixels = ProjToPixel(line.LatLons[i].Lat, line.LatLons[i].Lon);
                if (pixels == null)
                    return;

                latitudes[i] = pixels[0];
                longitudes[i] = pixels[1];
            }

            var idx = _scene.AddPointsQvm(latitudes, longitudes);
            if (idx != null)
            {
                foreach (var singleStyle in style.Styles)
                {
                    if (!HelperX.IsBetween(_currentZoom + vmap._vmapsettings.ZoomOffset, singleStyle.MinZoom, singleStyle.MaxZoom))
                        continue;

                    if (_isOverlay)
                    {

                        if ((singleStyle.IsFilledArea && !vmap._renderTheme.OverlayRenderAreas) || line.StyleId == _idLandPolygons)
                            continue;
                        if (style.Tags.Contains("land-polygons"))
                        {
                            _idLandPolygons = line.StyleId;
                            continue;
                        }

                    }

                    if (singleStyle.IsLine)
                    {
                        var dasharr = singleStyle.DashesScaled(vmap._vmapsettings.LineFactor * _sizeFactor);

                        _scene.AddStyleLine(idx.Value, (uint)(singleStyle.Draworder + 1),
                            float.MinValue, float.MaxValue,
                            singleStyle.Color,
                            singleStyle.Size * vmap._vmapsettings.LineFactor * _sizeFactor + 1.0f,
                            LineJoin.Round, dasharr, singleStyle.Image, line.LatLons.OuterInnerIdx);
                    }
                    else if (singleStyle.IsFilledArea)
                    {
                        _scene.AddStylePolygon(idx.Value, (uint)singleStyle.Draworder, float.MinValue, float.MaxValue,
                            singleStyle.Color.ApplyAlpha2Color(vmap._vmapsettings.AreaTransparency),
                            singleStyle.Size, isarea,
                            singleStyle.Image, line.LatLons.OuterInnerIdx);
                    }
                    else if (singleStyle.IsOutlinedArea)
                    {
                        _scene.AddStylePolygon(idx.Value, (uint)singleStyle.Draworder, float.MinValue, float.MaxValue,
                            singleStyle.Color.ApplyAlpha2Color(vmap._vmapsettings.AreaTransparency),
                            singleStyle.Size, false,
                            singleStyle.Image, line.LatLons.OuterInnerIdx);
                    }
                    else if (singleStyle.IsLineText)
                    {
                        var txt = QmvHelper.GetLabelK(line, singleStyle.K);
                        if (!string.IsNullOrEmpty(txt))
                            _scene.AddStyleLineText(idx.Value, (uint)singleStyle.Draworder,
                                float.MinValue, float.MaxValue, singleStyle.Color,
                                singleStyle.Size * vmap._vmapsettings.FontFactor, txt,
                                "Arial", singleStyle.Color2, singleStyle.Size2);
                    }
                    else if (singleStyle.IsLabel)
                    {
                        var txt = QmvHelper.GetLabelK(line, singleStyle.K);
                        uint labelIdx;
                        if (DoDrawLabel(line.LatLons, txt, singleStyle.K, cnt, isarea, out labelIdx))
                            _scene.AddText(labelIdx, (uint)singleStyle.Draworder,
                                float.MinValue, float.MaxValue, singleStyle.Size * vmap._vmapsettings.FontFactor, txt,
                                singleStyle.Color, singleStyle.Color2, singleStyle.Size2,
                                "Arial", singleStyle.Bold, singleStyle.Dy, singleStyle.Image);
                    }

                    uint iconIdx;
                    if (singleStyle.IsPoi && DoDrawLabel(line.LatLons, "dummy", "", cnt, isarea, out iconIdx))
                    {
                        var imageIdx = _scene.AddImage(singleStyle.Image);
                        _scene.AddIcon(iconIdx, (uint)singleStyle.Draworder, float.MinValue, float.MaxValue,
                            imageIdx, vmap._vmapsettings.IconFactor);
                    }
                }
                return;
            }
        }


        /// <summary>
        /// Returns false for empty text or fewer than two points. For an area, the anchor is the
        /// point list's center and the result is always true. Otherwise the anchor is the middle
        /// point (index 2 of 5), and a key equal to "name" or containing "ref" is drawn only when
        /// the bounding box size divided by the summed degrees per pixel exceeds 90. The anchor
        /// point is added to the scene even when the result is false.
        /// </summary>
        private bool DoDrawLabel(ListLatLon latlons, string label, string k, int count, bool isarea, out uint idx)
        {
            idx = 0;
            if (string.IsNullOrEmpty(label) || count < 2)
            {
                return false;
            }
            if (isarea)
            {
                var center = latlons.Center;
                double[] pixels = ProjToPixel(center.Lat, center.Lon);
                idx = _scene.AddPoint(pixels[0], pixels[1]);
                return true;
            }
            else
            {
                var pixels = ProjToPixel(latlons[count / 2].Lat, latlons[count / 2].Lon);
                idx = _scene.AddPoint(pixels[0], pixels[1]);
                return !k.EqualCaseInvariant("name") && !k.ContainsCaseInvariant("ref") || latlons.Boundingbox.Size / (_latPerPixel + _lonPerPixel) > 90;
            }

        }

        /// <summary>
        /// Spherical Mercator on a square of 32768 units; for example, latitude 0 and longitude 0
        /// give tan 0 + 1/cos 0 = 1, log 1 = 0, so x = y = 16384, the center.
        /// </summary>
        private double[] ToPixel(double lat, double lon)
        {
            var TileSize = 32768.0;
            var latRad = lat * Math.PI / 180;
            double x = (lon + 180) / 360 * TileSize;
            double y = ((1 - Math.Log(Math.Tan(latRad) + 1 / Math.Cos(latRad)) / Math.PI) / 2 * TileSize);
            return new double[] { x, y };
        }




        /// <summary>
        /// Returns the tile images first and then the scene's primitives for the view; a new
        /// combined list is built only when tiles exist.
        /// </summary>
        protected override IEnumerable<Primitive2D> Get(float zoomFactor, View2D view)
        {
            if (DontRender)
            {
                return new List<Primitive2D>();
            }

            lock (_scene)
            {
                var scene = _scene.Get(view, zoomFactor);
                if (_rasterTiles.Count == 0)
                    return scene;

                var combined = new List<Primitive2D>(_rasterTiles);
                combined.AddRange(scene);
                return combined;
            }
        }

        IVectorMapItem _selectedItem;

    


        /// <summary>
        /// The setter first rebuilds with no selection, so any earlier highlight is removed, then
        /// stores the new item and adds it on top, and finally tells listeners the layer changed.
        /// </summary>
        public IVectorMapItem SelectedItem
        {
            get { return _selectedItem; }
            set{
                _selectedItem = null;
                RecreateScene();
                _selectedItem = value;
                AddSelected();
                RaiseLayerChanged();
            }
        }
        public VectorMap SelectedItemVectorMap { get; set; }


        /// <summary>
        /// On a background task, it queries the first map's POIs over the whole world at zoom 32
        /// and counts POIs with no node style and those whose node styles include no icon, grouped
        /// by tag string. It returns a summary line followed by "count&lt;TAB&gt;tags" lines.
        /// </summary>
        public async Task<string> CheckPoiRenderthemeIcons()
        {
            int poicount = 0;
            int nostylecount = 0;
            int noiconcount = 0;
            Dictionary<string, int> styleswithmissingicons = new Dictionary<string, int>();

            await Task.Run(() =>
            {


                var qmv = AllQmvs[0];

                var pois = qmv._vecMap.GetPoisInArea(90, -90, 180, -180, 32, null, null);
                foreach (var poi in pois)
                {
                    poicount++;
                    var style = qmv._renderTheme.GetStyleRender(poi);
                    if (style.HasNodeStyles)
                    {
                        var styleiconpoi = style.Styles.Find(s => s.IsPoi);
                        if (styleiconpoi == null)
                        {
                            string tagsasstring = style.Tags.Tags;
                            if (!styleswithmissingicons.ContainsKey(tagsasstring))
                                styleswithmissingicons.Add(tagsasstring, 1);
                            else
                                styleswithmissingicons[tagsasstring]++;
                            noiconcount++;
                        }
                    }
                    else
                        nostylecount++;
                }
            });
            var all = String.Format("Pois: {0}, nostyle: {1}, noicon {2}", poicount.ToString("#,#"),
                nostylecount.ToString(), noiconcount.ToString("#,#"));


            // The count is right-aligned in six characters, so sorting the whole strings in
            // descending order puts larger counts first, as long as they fit that width.
            var x = styleswithmissingicons.Select(kv => String.Format("{0,6:#,#}", kv.Value) + "\t" + kv.Key).OrderByDescending(s => s);

            var y = string.Join("\n", x);


            return all + "\n" + y;
        }

        /// <summary>
        /// Only a selected Line that is already in the line cache is highlighted. The cached line's
        /// style id is temporarily replaced with a fixed id, the line is added using the first
        /// map's theme, and then the style id read from the selected item is written back.
        /// </summary>
        void AddSelected()
        {
            if (_selectedItem != null)
            {
                var lin = _selectedItem as Line;
                if (lin != null)
                {
                    if (_lineCache.ContainsKey(_selectedItem.Id))
                    {
                        var old = _selectedItem.StyleId;

                        _lineCache[_selectedItem.Id].StyleId = 100002;
                        AddToScene(lin, AllQmvs[0]);
                        _lineCache[_selectedItem.Id].StyleId = old;
                    }
                }
            }
        }
        /// <summary>
        /// Style of the selected item under the first map's theme; null when nothing is selected or
        /// when the lookup throws.
        /// </summary>
        public Style SelectedItemStyle
        {
            get
            {
                if (_selectedItem == null)
                    return null;
                try
                {

                    return AllQmvs[0]._renderTheme.GetStyleRender(_selectedItem);
                }
                catch (Exception)
                {
                }
                return null;

            }
        }
        /// <summary>
        /// The enlarged box of the last rebuild, or null before the first one.
        /// </summary>
        public override GeoCoordinateBox Envelope
        {
            get  
            {
                return _currentBox;
            }
        }

        /// <summary>
        /// Stops the running rebuild's current loop; RecreateScene clears the flag again when it
        /// starts.
        /// </summary>
        protected override void ViewChangedCancel()
        {
            _cancel = true;
        }

    }



}
