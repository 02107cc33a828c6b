/*
 * Curve plot axis choices: point, distance or time against altitude or speed.
 */
using LanraVia.Geo;

namespace LanraVia.Xy {
    public enum XAxisMode {
        Point,
        Distance,
        Time
    }

    public enum YAxisMode {
        Altitude,
        Speed
    }
}
