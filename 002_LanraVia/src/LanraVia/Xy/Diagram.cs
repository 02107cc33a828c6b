/*
 * Splits a diagram area into a y-axis strip, a graph area and an x-axis strip, and forwards each
 * Curve query with the matching part.
 */
using LanraVia.Geo;
using System.Collections.Generic;

namespace LanraVia.Xy
{
public class Diagram
    {
    private DiagramPart _xaxis;
    private DiagramPart _yaxis;
    private DiagramPart _graph;

    /// <summary>
    /// The y-axis strip sits at the left with the graph's height, the graph sits to its right, and
    /// the x-axis strip lies directly below the graph with the same width.
    /// </summary>
    public Diagram(double width_yaxis, double width_graph, double height_graph, double height_xaxis)
        {
        _yaxis = new DiagramPart(0, 0, width_yaxis, height_graph);
        _graph = new DiagramPart(width_yaxis, 0, width_graph, height_graph);
        _xaxis = new DiagramPart(width_yaxis, height_graph, width_graph, height_xaxis);
        }
    public double[,] GetCurvePoints(Curve curve)
        {
        return curve.GetCurvePoints(_graph);
        }
    public List<AxisLabel> GetLabelsX(Curve curve)
        {
        return curve.GetLabelsX(_xaxis);
        }
    public List<AxisLabel> GetLabelsY(Curve curve)
        {
        return curve.GetLabelsY(_yaxis);
        }
    /// <summary>
    /// Only the x position is used; uiy is passed in but ignored.
    /// </summary>
    public CurvePointInfo GetCurvePointInfo(Curve curve, double uix, double uiy)
        {
        return curve.GetCurvePointInfo(uix, _graph);
        }
    }

public class AxisLabel
    {
    public double UIPos { get; internal set; }
    public string Label { get; internal set; }
    }

class DiagramPart
    {
    public double Left { get; private set; }
    public double Top { get; private set; }
    public double Width { get; private set; }
    public double Height { get; private set; }

    public DiagramPart(double left, double top, double width, double height)
        {
        Left = left;
        Top = top;
        Width = width;
        Height = height;
        }
    }
}
