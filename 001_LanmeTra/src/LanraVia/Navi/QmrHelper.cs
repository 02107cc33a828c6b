/*
 * Chooses a navigation engine for a routing file from the file's first byte. An empty path falls
 * back to the current local routing file, and a missing file gives NaviNone. Header 1 selects
 * NaviOsmSharp, 2 to 6 select NaviItinero, and any other value, including an unreadable file,
 * gives NaviNone. Each new engine replaces and disposes the previously created one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Animation;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using JalsalixXF.Navi;

namespace LanraVia.Navi
{
    public static class QmrHelper
    {
        /// <summary>
        /// Holds the engine from the last successful call, so it can be disposed when the next one
        /// is created.
        /// </summary>
        static INavi _prevNavi = null;
        public static INavi CreateQmrNavi(string qmrfile, Db.Route route = null, List<Db.RouteWaypoint> rwps = null)
        {
            if (string.IsNullOrEmpty(qmrfile)) qmrfile = RoutingFiles.CurrentRoutingFileLocal;
            if (string.IsNullOrEmpty(qmrfile)) return new NaviNone();
            if (!System.IO.File.Exists(qmrfile)) return new NaviNone();

            int typeFileHeader = 0;
            try
            {
                using (FileStream stream = new FileStream(qmrfile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // An empty file returns -1 here, and a read failure leaves 0; neither is a
                    // known header, so both give NaviNone below.
                    typeFileHeader = stream.ReadByte();
                }
            }
            catch (Exception ex)
            { }

            INavi newNaviEngine;
            // The preloaded-route constructors are used only when both route and rwps are
            // supplied.
            if (typeFileHeader == 1)
            {
                if (route != null && rwps != null)
                    newNaviEngine = new NaviOsmSharp(qmrfile, route, rwps);
                else
                    newNaviEngine = new NaviOsmSharp(qmrfile);
            }
            else if (typeFileHeader > 0 && typeFileHeader <= 6)           // intierro 1..6; was 4 before ms1
            {
                if (route != null && rwps != null)
                    newNaviEngine = new NaviItinero(qmrfile, route, rwps);
                else
                    newNaviEngine = new NaviItinero(qmrfile);
            }
            else
            {
                newNaviEngine = new NaviNone();
            }
            // The previous engine is disposed even when the new one is NaviNone. Early returns for
            // a missing file leave the previous engine untouched.
            _prevNavi?.Dispose();
            _prevNavi = newNaviEngine;
            return newNaviEngine;
        }
    }
}
