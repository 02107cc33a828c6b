/*
 * Turns a track's points into an x/y series for a profile diagram. The x axis can be the point
 * index, the cumulative distance in metres or the seconds since the first point; the y axis can be
 * the altitude or the speed. CreateCurve fills the series, the value ranges, the y origin, the
 * number format and the axis titles, and it reruns whenever a mode or YStart0 is set. Diagram
 * passes in its part rectangles, and the internal methods scale series points, axis ticks and a
 * picked x position into those sizes.
 */
using LanraVia.Db;
using LanraVia.Geo;
using LanraVia.Localization;
using System;
using System.Collections.Generic;

namespace LanraVia.Xy
{
public class Curve
    {
    TrackEx _trackEx;
    
    /// <summary>
    /// Row 0 holds x and row 1 holds y, with one column per point in segment order across all
    /// segments.
    /// </summary>
    double[,] _graphPoints;
    string _formatY;

    XAxisMode _modeX;
    public XAxisMode ModeX { set { _modeX = value; CreateCurve(); } }

    YAxisMode _modeY;
    public YAxisMode ModeY { set { _modeY = value; CreateCurve(); } }

    /// <summary>
    /// Time of the first point; in Time mode FormatX adds the x seconds to it to get a clock value.
    /// </summary>
    DateTime _t0;
    /// <summary>
    /// The y value drawn at the bottom of the graph: 0 when YStart0 is set, otherwise the smallest
    /// y.
    /// </summary>
    double _y0;
    double _minX, _minY, _maxX, _maxY;

    bool _yStarts0;
    public bool YStart0 { get { return _yStarts0; } set { _yStarts0 = value; CreateCurve(); } }

    string _labelX;
    string _labelY;

    /// <summary>
    /// Converts a UI x into a curve x, finds the first point whose x is greater than it, and
    /// interpolates linearly between that point and the one before. The same fraction g is applied
    /// to the track points at those column indices to get a coordinate. For example, width 400 and
    /// an x range of 2000 give scaleX 0.2, so uix 100 becomes X 500; between x 400 and 600, g is
    /// 0.5. When no point lies beyond X, Ok stays false.
    /// </summary>
    internal CurvePointInfo GetCurvePointInfo(double uix, DiagramPart graph)
        {
        CurvePointInfo cpi = new CurvePointInfo();
        double scaleY = graph.Height / (_maxY - _minY);
        double scaleX = graph.Width / (_maxX - _minX);
        cpi.X = uix / scaleX;
        cpi.UiX = uix;
        int nPoints = _graphPoints.GetLength(1);
        for (int p = 1; p < nPoints; p++)
            {
            if (_graphPoints[0,p] > cpi.X)
                {
                double g = (cpi.X - _graphPoints[0,p - 1]) / (_graphPoints[0,p] - _graphPoints[0,p - 1]);
                cpi.Y = _graphPoints[1,p - 1] + (_graphPoints[1,p] - _graphPoints[1,p - 1]) * g;
                cpi.UiY = (cpi.Y - _y0) * scaleY;
                IMarkPoint pi = _trackEx.Track.GetPoint(p - 1);
                IMarkPoint pj = _trackEx.Track.GetPoint(p);
                double lat = pi.Lat + (pj.Lat - pi.Lat) * g;
                double lon = pi.Lon + (pj.Lon - pi.Lon) * g;
                double alt = pi.Alt + (pj.Alt - pi.Alt) * g;
                cpi.Coordinate = new Coordinate(lat, lon, alt);
                cpi.LabelX = FormatX(cpi.X);
                cpi.LabelY = FormatY(cpi.Y);
                cpi.Ok = true;
                break;
                }
            }
        return cpi;
        }

    /// <summary>
    /// Scales every point into graph units: x times scaleX, and y measured from _y0 times scaleY.
    /// For example, with height 210 and a y range of 100 to 310, scaleY is 1, so y 200 maps to 100.
    /// </summary>
    internal double[,] GetCurvePoints(DiagramPart graph)
        {
        double scaleX = graph.Width / (_maxX - _minX);
        double scaleY = graph.Height / (_maxY - _minY);
        int nPoints = _graphPoints.GetLength(1);
        double[,] points = new double[2,nPoints];
        for (int p = 0; p < nPoints; p++)
            {
            points[0,p] = _graphPoints[0,p] * scaleX;
            points[1,p] = (_graphPoints[1,p] - _y0) * scaleY;
            }
        return points;
        }

    /// <summary>
    /// The first label is the axis title with UIPos 0. Tick labels follow every 100 UI units up to
    /// the width, e.g. width 350 gives ticks at 0, 100, 200 and 300.
    /// </summary>
    internal List<AxisLabel> GetLabelsX(DiagramPart xaxis)
        {
        var labels = new List<AxisLabel>();
        labels.Add(new AxisLabel { Label = _labelX });
        double scaleX = xaxis.Width / (_maxX - _minX);
        for (double x = 0; x <= xaxis.Width; x += 100)
            {
            double valueX = x / scaleX;
            labels.Add(new AxisLabel { UIPos = x, Label = FormatX(valueX) });
            }
        return labels;
        }

    /// <summary>
    /// Same layout as the x labels, but the tick values are offset by _y0 so they show real y
    /// values.
    /// </summary>
    internal List<AxisLabel> GetLabelsY(DiagramPart yaxis)
        {
        var labels = new List<AxisLabel>();
        labels.Add(new AxisLabel { Label = _labelY });
        double scaleY = yaxis.Height / (_maxY - _minY);
        for (double y = 0; y <= yaxis.Height; y += 100)
            {
            double valueY = y / scaleY;
            labels.Add(new AxisLabel { UIPos = y, Label = FormatY(valueY + _y0) });
            }
        return labels;
        }

    /// <summary>
    /// A null track returns before anything is set, so the fields stay at their defaults and
    /// CreateCurve never runs.
    /// </summary>
    public Curve(TrackEx trackex, XAxisMode modex, YAxisMode modey, bool ystars0)
        {
        if (trackex == null) return;
        _trackEx = trackex;
        _modeX = modex;
        _modeY = modey;
        _yStarts0 = ystars0;
        CreateCurve();
        }

    /// <summary>
    /// One pass over all points records x, y and the ranges; the fixes for empty ranges, the y
    /// origin and the format follow the pass, so they see the final ranges.
    /// </summary>
    private void CreateCurve()
        {
        Segments segments = _trackEx.Track;
        double sx = 0;
        double sy = 0;
        double px = 0;
        _t0 = new DateTime();
        _minX = Double.MaxValue;
        _minY = Double.MaxValue;
        _maxX = Double.MinValue;
        _maxY = Double.MinValue;
        // The array is sized from the track statistic, which must match the number of points
        // iterated or pidx runs past the end.
        int nPoints = segments.Statistic.PointsCount;
        _graphPoints = new double[2,nPoints];
        int pidx = 0;
        IMarkPoint prev = null;
        foreach (Segment s in segments)
            {
            foreach (IMarkPoint p in s)
                {
                switch (_modeX)
                    {
                    case XAxisMode.Point:

                        sx = pidx;
                        break;
                        
                    case XAxisMode.Distance:

                        // prev carries across segments, so the distance also adds the step from
                        // the end of one segment to the start of the next.
                        if (pidx == 0) px = 0;
                        else px += Calculations.CalcDistanceMeter(prev.Coordinate, p.Coordinate);
                        sx = px;
                        break;
                        
                    case XAxisMode.Time:

                        if (pidx == 0) _t0 = p.Datetime;
                        sx = (p.Datetime - _t0).TotalSeconds;
                        break;
                    }
                switch (_modeY)
                    {
                    case YAxisMode.Altitude:

                        sy = p.Alt;
                        break;
                        
                    case YAxisMode.Speed:

                        sy = p.Speed;
                        break;
                    }
                if (sx > _maxX) _maxX = sx;
                if (sx < _minX) _minX = sx;
                if (sy > _maxY) _maxY = sy;
                if (sy < _minY) _minY = sy;
                _graphPoints[0,pidx] = sx;
                _graphPoints[1,pidx] = sy;
                pidx++;
                prev = p;
                }
            }
        double gapx = _maxX - _minX;
        // A zero-width x range would make scaleX infinite; for a single point at x 0, the range
        // becomes 0 to 5.
        if(gapx==0)
            {
            _maxX=5;
            gapx = _maxX - _minX;
            }
        if (_yStarts0)
            {
            _minY = 0;
            _y0 = 0;
            }
        else
            {
            _y0 = _minY;
            }
        // A flat y range is widened to plus or minus 1. Otherwise 5% headroom is added on top,
        // e.g. a range of 100 to 300 becomes 100 to 310.
        if (_maxY == _minY)
            {
            _minY--;
            _maxY++;
            }
        else
            {
            _maxY += (_maxY - _minY) * 0.05;
            }
        double gapy = _maxY - _minY;
        // Narrower y ranges get more decimals, e.g. a range of 4.5 formats as "0.00" and a range
        // of 250 as "0".
        if (gapy < 10) _formatY = "0.00";
        else if (gapy < 100) _formatY = "0.0";
        else _formatY = "0";
        switch (_modeX)
            {
            case XAxisMode.Point:
                _labelX = "Point";
                break;
            case XAxisMode.Distance:
                _labelX = AppResources.NaviDistance + " km";
                break;
            case XAxisMode.Time:
                _labelX = AppResources.ParameterTime;
                break;
            }
        switch (_modeY)
            {
            case YAxisMode.Altitude:
                _labelY = AppResources.ParameterAlt + "\nMeter";
                break;
            case YAxisMode.Speed:
                _labelY = AppResources.ParameterSpeed + "\nKm/h";
                break;
            }
        }
    
    /// <summary>
    /// Distance text comes from Units.ToStringDist, and Time mode shows the clock time rather than
    /// the elapsed seconds.
    /// </summary>
    private string FormatX(double value)
        {
        switch (_modeX)
            {
            case XAxisMode.Point:
                {
                    return value.ToString("0");
                }
            case XAxisMode.Distance:
                {
                    return Units.ToStringDist(value);
                }
            case XAxisMode.Time:
                {
                    return (_t0 + TimeSpan.FromSeconds(value)).ToString();
                }
            default:
                return "";
            }
        }
    private string FormatY(double value)
        {
        switch (_modeY)
            {
            case YAxisMode.Altitude:
                {
                    return value.ToString(_formatY);
                }
            case YAxisMode.Speed:
                {
                    return value.ToString(_formatY);
                }
            default:
                return "";
            }
        }
    }
}
