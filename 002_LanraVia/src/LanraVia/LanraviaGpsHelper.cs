using System.Threading;

namespace LanraVia
{
    namespace Helper
    {
        /// <summary>
        /// Same shape as System.Threading.TimerCallback but a different type, so the two do not
        /// convert into each other.
        /// </summary>
        public delegate void TimerCallback(object state);
    }

    namespace Gps
    {
        // In Portable Devices Shared funktioniert nur ein Interface, Abstrakte Klassen nicht!
        public interface IGpsListener
        {
            bool GpsActive { get; set; }
            Geo.CurrentLocation MyLocation { get; set; }
            string SatStatus { get; set; }
        }
    }
}
