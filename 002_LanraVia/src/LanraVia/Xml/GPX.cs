/*
 * Converts between the app's marks (waypoints, routes and tracks) and GPX documents through the
 * OsmSharp GPX classes. Export builds a GPX 1.1 gpxType from a list of marks and saves it to a
 * stream; it fetches route points and track segments through the view model it is given. The
 * stream and string constructors parse a document and hand it to a reader chosen by the document's
 * GPX version. That reader fills Marks with wrapped marks and stores any exception message in
 * Error instead of throwing. The readers pass the viewmodel field into the route and track
 * wrappers, and only Export assigns that field.
 */
using OsmSharp.IO.Xml.Gpx;
using OsmSharp.IO.Xml.Gpx.v1_0;
using OsmSharp.IO.Xml.Gpx.v1_1;
using OsmSharp.IO.Xml.Sources;
using LanraVia.Db;
using LanraVia.Geo;
using System;
using System.IO;
using System.Collections.Generic;

namespace LanraVia.Xml
    {
    public class Gpx
        {
        /// <summary>
        /// Number of marks written by the last Export; it is reset at the start of each call and
        /// stays 0 when the stream is null or the save is not reached.
        /// </summary>
        private int count = 0;
        /// <summary>
        /// Set at the start of Export's try block and used by ToGpx(Route) and ToGpx(Track) to look
        /// up the points that belong to a mark.
        /// </summary>
        private ViewModel viewmodel;

        /// <summary>
        /// Used for exporting: Marks and Error stay null on an instance built this way.
        /// </summary>
        public Gpx()
            {
            }

        /// <summary>
        /// Writes the marks, disposes the stream, reports the count through the callback and
        /// returns it. With a null stream nothing is written, and 0 is reported and returned. An
        /// exception is rethrown before the dispose and the callback, so on failure neither
        /// happens.
        /// </summary>
        public int Export(Stream resultstream, List<IMark> marks, ViewModel _viewmodel, Action<int> reportcount)
            {
            count = 0;
            if (resultstream != null)
                {
                try
                    {
                    viewmodel = _viewmodel;
                    gpxType gpx = new gpxType
                        {
                        creator = "DrasaZa Mobile, www.mobile-nav.example",
                        };

                    List<wptType> gpxwps = new List<wptType>();
                    List<trkType> gpxtrks = new List<trkType>();
                    List<rteType> gpxrtes = new List<rteType>();
                    // Dispatch compares the exact runtime type with ==, so subclasses of Waypoint,
                    // Route or Track match none of the branches. Marks of any other type are
                    // skipped and are not counted.
                    foreach (var mx in marks)
                        {
                        Type tp = mx.GetType();
                        if (tp == typeof(Waypoint))
                            {
                            gpxwps.Add(ToGpx((Waypoint)mx));
                            }
                        if (tp == typeof(Route))
                            {
                            gpxrtes.Add(ToGpx((Route)mx));
                            }
                        if (tp == typeof(Track))
                            {
                            gpxtrks.Add(ToGpx((Track)mx));
                            }

                        }
                    // Each array property is only set when at least one mark of that kind exists,
                    // otherwise it is left as constructed.
                    if (gpxwps.Count > 0)
                        {
                        gpx.wpt = gpxwps.ToArray();
                        }
                    if (gpxtrks.Count > 0)
                        {
                        gpx.trk = gpxtrks.ToArray();
                        }
                    if (gpxrtes.Count > 0)
                        {
                        gpx.rte = gpxrtes.ToArray();
                        }

                    // The extra braces only form a block; the source and document are closed
                    // explicitly below rather than by a using statement.
                    XmlStreamSource source = new XmlStreamSource(resultstream);
                        {
                        if (source != null)
                            {
                            GpxDocument doc = new GpxDocument(source);
                            if (doc != null)
                                {
                                doc.Gpx = gpx;
                                doc.Save();
                                doc.Close();
                                // The count is set only after Save and Close have returned, e.g. 2
                                // waypoints, 1 track and 0 routes give 3.
                                count = gpxwps.Count + gpxtrks.Count + gpxrtes.Count;
                                }
                            source.Close();
                            }
                        }
                    }
                catch (Exception e)
                    {
                    throw e;
                    }
                // Reached only when no exception was thrown, so the caller's stream is disposed on
                // the success path.
                resultstream.Dispose();
                }
            // The callback gets the same value that is returned, including 0 for a null stream.
            if (reportcount != null)
                {
                reportcount.Invoke(count);
                }
            return count;
            }

        /// <summary>
        /// Route points come from the view model in the order it yields them, and each becomes an
        /// rtept through ToGpx(RouteWaypoint).
        /// </summary>
        private rteType ToGpx(Route rt)
            {
            rteType rte = new rteType
                {
                name = rt.Name,
                cmt = rt.Info,
                };
            IEnumerable<RouteWaypoint> routewps = viewmodel.GetRouteWaypoints(rt);
            List<wptType> gpxrteps = new List<wptType>();
            foreach (var rp in routewps)
                {
                gpxrteps.Add(ToGpx(rp));
                }
            rte.rtept = gpxrteps.ToArray();
            return rte;
            }

        /// <summary>
        /// GetSegments is called with true, and each returned segment becomes one trkseg with its
        /// points in order. Every point is cast to Trackpoint, so any other point type throws
        /// InvalidCastException, which Export rethrows.
        /// </summary>
        private trkType ToGpx(Track tr)
            {
            trkType trk = new trkType
                {
                name = tr.Name,
                cmt = tr.Info,
                };
            Segments trksgms = viewmodel.GetSegments(tr, true);
            trk.trkseg = new trksegType[trksgms.Count];
            for (int s = 0; s < trksgms.Count; s++)
                {
                Segment sg = trksgms[s];
                trk.trkseg[s] = new trksegType();
                trk.trkseg[s].trkpt = new wptType[sg.Count];
                for (int p = 0; p < sg.Count; p++)
                    {
                    trk.trkseg[s].trkpt[p] = ToGpx((Trackpoint)sg[p]);
                    }
                }
            return trk;
            }

        /// <summary>
        /// Altitude 0 counts as "no elevation" and is not written. A timestamp with a year of 2000
        /// or earlier counts as "no time", e.g. a default DateTime (year 1) leaves time out. Track
        /// points carry no name.
        /// </summary>
        private wptType ToGpx(Trackpoint trp)
            {
            wptType gpx = new wptType
                {
                cmt = trp.Info,
                lat = (decimal)trp.Lat,
                lon = (decimal)trp.Lon,
                };
            gpx.eleSpecified = trp.Alt != 0;
            if (gpx.eleSpecified)
                {
                gpx.ele = (decimal)trp.Alt;
                }
            gpx.timeSpecified = trp.Datetime.Year > 2000;
            if (gpx.timeSpecified)
                {
                gpx.time = trp.Datetime;
                }
            return gpx;
            }

        /// <summary>
        /// Same elevation and time rules as ToGpx(Trackpoint), plus the waypoint name.
        /// </summary>
        private wptType ToGpx(Waypoint wp)
            {
            wptType gpx = new wptType
                {
                name = wp.Name,
                cmt = wp.Info,
                lat = (decimal)wp.Lat,
                lon = (decimal)wp.Lon,
                };
            gpx.eleSpecified = wp.Alt != 0;
            if (gpx.eleSpecified)
                {
                gpx.ele = (decimal)wp.Alt;
                }
            gpx.timeSpecified = wp.Datetime.Year > 2000;
            if (gpx.timeSpecified)
                {
                gpx.time = wp.Datetime;
                }
            return gpx;
            }

        /// <summary>
        /// Same elevation and time rules as ToGpx(Trackpoint), plus the point name.
        /// </summary>
        private wptType ToGpx(RouteWaypoint wp)
            {
            wptType gpx = new wptType
                {
                name = wp.Name,
                cmt = wp.Info,
                lat = (decimal)wp.Lat,
                lon = (decimal)wp.Lon,
                };
            gpx.eleSpecified = wp.Alt != 0;
            if (gpx.eleSpecified)
                {
                gpx.ele = (decimal)wp.Alt;
                }
            gpx.timeSpecified = wp.Datetime.Year > 2000;
            if (gpx.timeSpecified)
                {
                gpx.time = wp.Datetime;
                }
            return gpx;
            }

        /// <summary>
        /// Message from the last caught read exception; it stays null when reading succeeded or
        /// never ran.
        /// </summary>
        private string _error;
        private List<IMarkEx> _marks;

        /// <summary>
        /// Null when no document was parsed (null stream, null or empty string, or an exception
        /// before the list was created). Otherwise it holds the imported marks, possibly as a
        /// partial list.
        /// </summary>
        public List<IMarkEx> Marks { get { return _marks; } }
        public string Error { get { return _error; } }

        /// <summary>
        /// Reads the GPX from the stream and then disposes it. ReadGpx catches its own exceptions,
        /// so the stream is disposed even after a failed read.
        /// </summary>
        public Gpx(Stream filestream)
            {
            if (filestream != null)
                {
                XmlStreamSource source = new XmlStreamSource(filestream);
                ReadGpx(source);
                filestream.Dispose();
                }
            }

        /// <summary>
        /// Reads GPX text held in memory; a null or empty string leaves Marks and Error null.
        /// </summary>
        public Gpx(string gpx_string)
            {
            if (!String.IsNullOrEmpty(gpx_string))
                {
                XmlStringSource source = new XmlStringSource(gpx_string);
                ReadGpx(source);
                }
            }

        /// <summary>
        /// Opens the document and dispatches on its version to ReadGpxv1_0 or ReadGpxv1_1. Any
        /// other version leaves Marks as an empty list. On an exception the message goes to Error,
        /// and the document and source are not closed.
        /// </summary>
        private void ReadGpx(OsmSharp.IO.Xml.IXmlSource source)
            {
            try
                {
                if (source != null)
                    {
                    GpxDocument doc = new GpxDocument(source);
                    if (doc != null)
                        {
                        // The list is created before dispatch, so a parsed document with no
                        // content still yields an empty list rather than null.
                        _marks = new List<IMarkEx>();
                        object gpx = doc.Gpx;
                        switch (doc.Version)
                            {
                            case GpxVersion.Gpxv1_0:
                                this.ReadGpxv1_0(gpx as OsmSharp.IO.Xml.Gpx.v1_0.gpx);
                                break;
                            case GpxVersion.Gpxv1_1:
                                this.ReadGpxv1_1(gpx as gpxType);
                                break;
                            }
                        doc.Close();
                        }
                    source.Close();
                    }
                }
            catch (Exception e)
                {
                _error = HelperX.ExeptionMessage(e);
                }
            }

        /// <summary>
        /// Appends waypoints, then routes, then tracks to _marks. Text fields are joined into Info
        /// with newlines in a fixed order, skipping nulls: cmt, desc, src, sym, type, urlname, url.
        /// For example, cmt "A" and desc "B" give "A\nB". An exception stops the import but keeps
        /// the marks already added and records the message.
        /// </summary>
        private void ReadGpxv1_0(gpx gpx)
            {
            try
                {
                if (gpx.wpt != null)
                    {
                    foreach (var wp in gpx.wpt)
                        {
                        Waypoint _wp = new Waypoint
                            {
                            Lat = (double)wp.lat,
                            Lon = (double)wp.lon,
                            Info = ""
                            };
                        if (wp.eleSpecified) _wp.Alt = (double)wp.ele;
                        if (wp.timeSpecified) _wp.Datetime = wp.time;
                        if (wp.name != null) _wp.Name = wp.name;
                        if (wp.cmt != null) _wp.Info += (_wp.Info == "" ? "" : "\n") + wp.cmt;
                        if (wp.desc != null) _wp.Info += (_wp.Info == "" ? "" : "\n") + wp.desc;
                        if (wp.src != null) _wp.Info += (_wp.Info == "" ? "" : "\n") + wp.src;
                        if (wp.sym != null) _wp.Info += (_wp.Info == "" ? "" : "\n") + wp.sym;
                        if (wp.type != null) _wp.Info += (_wp.Info == "" ? "" : "\n") + wp.type;
                        if (wp.urlname != null) _wp.Info += (_wp.Info == "" ? "" : "\n") + wp.urlname;
                        if (wp.url != null) _wp.Info += (_wp.Info == "" ? "" : "\n") + wp.url;
                        _marks.Add(new WaypointEx(_wp));
                        }
                    }
                if (gpx.rte != null)
                    {
                    foreach (var rte in gpx.rte)
                        {
                        // Imported routes are always flagged NaviOffroad.
                        Route _rt = new Route
                            {
                            Info = "",
                            Flags = (int)EnumsConsts.eFlags.NaviOffroad,
                            };
                        // The wrapper is created before the points are added, so each AddRouteWp
                        // call goes through it.
                        RouteEx _rtx = new RouteEx(_rt, viewmodel);
                        if (rte.name != null) _rt.Name = rte.name;
                        if (rte.cmt != null) _rt.Info += (_rt.Info == "" ? "" : "\n") + rte.cmt;
                        if (rte.desc != null) _rt.Info += (_rt.Info == "" ? "" : "\n") + rte.desc;
                        if (rte.src != null) _rt.Info += (_rt.Info == "" ? "" : "\n") + rte.src;
                        if (rte.number != null) _rt.Info += (_rt.Info == "" ? "" : "\n") + rte.number;
                        if (rte.urlname != null) _rt.Info += (_rt.Info == "" ? "" : "\n") + rte.urlname;
                        if (rte.url != null) _rt.Info += (_rt.Info == "" ? "" : "\n") + rte.url;
                        foreach (var rtt in rte.rtept)
                            {
                            RouteWaypoint _rp = new RouteWaypoint
                                {
                                Lat = (double)rtt.lat,
                                Lon = (double)rtt.lon,
                                };
                            if (rtt.timeSpecified) _rp.Datetime = rtt.time;
                            if (rtt.eleSpecified) _rp.Alt = (double)rtt.ele;
                            if (rtt.cmt != null) _rp.Info += (_rp.Info == "" ? "" : "\n") + rtt.cmt;
                            if (rtt.desc != null) _rp.Info += (_rp.Info == "" ? "" : "\n") + rtt.desc;
                            if (rtt.name != null) _rp.Name = rtt.name;
                            if (rtt.src != null) _rp.Info += (_rp.Info == "" ? "" : "\n") + rtt.src;
                            if (rtt.sym != null) _rp.Info += (_rp.Info == "" ? "" : "\n") + rtt.sym;
                            if (rtt.type != null) _rp.Info += (_rp.Info == "" ? "" : "\n") + rtt.type;
                            if (rtt.urlname != null) _rp.Info += (_rp.Info == "" ? "" : "\n") + rtt.urlname;
                            if (rtt.url != null) _rp.Info += (_rp.Info == "" ? "" : "\n") + rtt.url;
                            _rtx.AddRouteWp(_rp);
                            }
                        _marks.Add(_rtx);
                        }
                    }
                if (gpx.trk != null)
                    {
                    foreach (var trk in gpx.trk)
                        {
                        Track _tr = new Track
                            {
                            Info = "",
                            };
                        TrackEx _trx = new TrackEx(_tr, viewmodel);
                        if (trk.name != null) _tr.Name = trk.name;
                        if (trk.cmt != null) _tr.Info += (_tr.Info == "" ? "" : "\n") + trk.cmt;
                        if (trk.desc != null) _tr.Info += (_tr.Info == "" ? "" : "\n") + trk.desc;
                        if (trk.src != null) _tr.Info += (_tr.Info == "" ? "" : "\n") + trk.src;
                        if (trk.number != null) _tr.Info += (_tr.Info == "" ? "" : "\n") + trk.number;
                        if (trk.urlname != null) _tr.Info += (_tr.Info == "" ? "" : "\n") + trk.urlname;
                        if (trk.url != null) _tr.Info += (_tr.Info == "" ? "" : "\n") + trk.url;
                        // Here each entry of trk.trkseg is read directly as a point with lat, lon,
                        // ele and time. All of them go into one track without segment starts, and
                        // Fp is not set.
                        foreach (var trkpt in trk.trkseg)
                            {
                            Trackpoint _trp = new Trackpoint
                                {
                                Info = "",
                                Lat = (double)trkpt.lat,
                                Lon = (double)trkpt.lon,
                                };
                            if (trkpt.eleSpecified) _trp.Alt = (double)trkpt.ele;
                            if (trkpt.timeSpecified) _trp.Datetime = trkpt.time;
                            _trx.Track.AddPoint(_trp);
                            }
                        _marks.Add(_trx);
                        }
                    }
                }
            catch (Exception eee)
                {
                _error = HelperX.ExeptionMessage(eee);
                }
            }

        /// <summary>
        /// Same structure as ReadGpxv1_0 for GPX 1.1, but it reads no urlname or url fields. Track
        /// points come from real segments, and the start of each segment is marked.
        /// </summary>
        private void ReadGpxv1_1(gpxType gpx)
            {
            try
                {
                if (gpx.wpt != null)
                    {
                    foreach (var wp in gpx.wpt)
                        {
                        Waypoint _wp = new Waypoint
                            {
                            Lat = (double)wp.lat,
                            Lon = (double)wp.lon,
                            Info = ""
                            };
                        if (wp.timeSpecified) _wp.Datetime = wp.time;
                        if (wp.eleSpecified) _wp.Alt = (double)wp.ele;
                        if (wp.cmt != null) _wp.Info += (_wp.Info == "" ? "" : "\n") + wp.cmt;
                        if (wp.desc != null) _wp.Info += (_wp.Info == "" ? "" : "\n") + wp.desc;
                        if (wp.name != null) _wp.Name = wp.name;
                        if (wp.src != null) _wp.Info += (_wp.Info == "" ? "" : "\n") + wp.src;
                        if (wp.sym != null) _wp.Info += (_wp.Info == "" ? "" : "\n") + wp.sym;
                        if (wp.type != null) _wp.Info += (_wp.Info == "" ? "" : "\n") + wp.type;
                        _marks.Add(new WaypointEx(_wp));
                        }
                    }
                if (gpx.rte != null)
                    {
                    foreach (var rte in gpx.rte)
                        {
                        Route _rt = new Route
                            {
                            Info = "",
                            Flags = (int)EnumsConsts.eFlags.NaviOffroad,
                            };
                        RouteEx _rtx = new RouteEx(_rt, viewmodel);
                        if (rte.name != null) _rt.Name = rte.name;
                        if (rte.cmt != null) _rt.Info += (_rt.Info == "" ? "" : "\n") + rte.cmt;
                        if (rte.desc != null) _rt.Info += (_rt.Info == "" ? "" : "\n") + rte.desc;
                        if (rte.src != null) _rt.Info += (_rt.Info == "" ? "" : "\n") + rte.src;
                        if (rte.number != null) _rt.Info += (_rt.Info == "" ? "" : "\n") + rte.number;
                        foreach (var rtt in rte.rtept)
                            {
                            RouteWaypoint _rp = new RouteWaypoint
                                {
                                Lat = (double)rtt.lat,
                                Lon = (double)rtt.lon,
                                };
                            if (rtt.timeSpecified) _rp.Datetime = rtt.time;
                            if (rtt.eleSpecified) _rp.Alt = (double)rtt.ele;
                            if (rtt.cmt != null) _rp.Info += (_rp.Info == "" ? "" : "\n") + rtt.cmt;
                            if (rtt.desc != null) _rp.Info += (_rp.Info == "" ? "" : "\n") + rtt.desc;
                            if (rtt.name != null) _rp.Name = rtt.name;
                            if (rtt.src != null) _rp.Info += (_rp.Info == "" ? "" : "\n") + rtt.src;
                            if (rtt.sym != null) _rp.Info += (_rp.Info == "" ? "" : "\n") + rtt.sym;
                            if (rtt.type != null) _rp.Info += (_rp.Info == "" ? "" : "\n") + rtt.type;
                            _rtx.AddRouteWp(_rp);
                            }
                        _marks.Add(_rtx);
                        }
                    }
                if (gpx.trk != null)
                    {
                    foreach (var trk in gpx.trk)
                        {
                        Track _tr = new Track
                            {
                            Info = "",
                            };
                        TrackEx _trx = new TrackEx(_tr, viewmodel);
                        if (trk.name != null) _tr.Name = trk.name;
                        if (trk.cmt != null) _tr.Info += (_tr.Info == "" ? "" : "\n") + trk.cmt;
                        if (trk.desc != null) _tr.Info += (_tr.Info == "" ? "" : "\n") + trk.desc;
                        if (trk.src != null) _tr.Info += (_tr.Info == "" ? "" : "\n") + trk.src;
                        if (trk.number != null) _tr.Info += (_tr.Info == "" ? "" : "\n") + trk.number;
                        // Missing segment or point arrays are treated as empty, so a track without
                        // segments is still added with no points.
                        foreach (var trkseg in trk.trkseg ?? new trksegType[0])
                            {
                            // Fp is true only for the first point of each segment, e.g. two
                            // segments of 3 points each set Fp on the 1st and 4th points added.
                            bool firstpoint = true;
                            foreach (var trkpt in trkseg.trkpt ?? new wptType[0])
                                {
                                Trackpoint _trp = new Trackpoint
                                    {
                                    Info = "",
                                    Lat = (double)trkpt.lat,
                                    Lon = (double)trkpt.lon,
                                    Fp = firstpoint,
                                    };
                                if (trkpt.eleSpecified) _trp.Alt = (double)trkpt.ele;
                                if (trkpt.timeSpecified) _trp.Datetime = trkpt.time;
                                firstpoint = false;
                                _trx.Track.AddPoint(_trp);
                                }
                            }
                        _marks.Add(_trx);
                        }
                    }
                }
            catch (Exception eee)
                {
                _error = HelperX.ExeptionMessage(eee);
                }
            }
        }
    }
