// Stand-in for OsmSharp 4 OsmSharp.Logging (Log, TraceListener).
using System.Collections.Generic;

namespace OsmSharp.Logging
{
    /// <summary>Receives the lines written through Log.</summary>
    public abstract class TraceListener
    {
        public abstract void Write(string message);

        public abstract void WriteLine(string message);
    }

    /// <summary>Passes trace events to the registered listeners while enabled.</summary>
    public static class Log
    {
        private static readonly List<TraceListener> _listeners = new List<TraceListener>();
        private static bool _enabled = true;

        public static void Enable()
        {
            _enabled = true;
        }

        public static void Disable()
        {
            _enabled = false;
        }

        public static void RegisterListener(TraceListener listener)
        {
            lock (_listeners) _listeners.Add(listener);
        }
    }
}
