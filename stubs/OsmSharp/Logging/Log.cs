// Stand-in for OsmSharp 4 OsmSharp.Logging (Log, TraceListener, TraceEventType).
using System.Collections.Generic;

namespace OsmSharp.Logging
{
    public enum TraceEventType
    {
        Critical,
        Error,
        Warning,
        Information,
        Verbose,
    }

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

        public static void TraceEvent(string name, TraceEventType type, string message, params object[] args)
        {
            if (!_enabled) return;
            string line = string.Format("{0} {1}: {2}", type, name, args == null || args.Length == 0 ? message : string.Format(message, args));
            lock (_listeners)
                foreach (var l in _listeners) l.WriteLine(line);
        }
    }
}
