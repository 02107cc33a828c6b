using System;
using System.IO;
using Xunit;

// The device and the app's state are static: one program runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanmeTra.Tests
{
    /// <summary>The program started through the host on a fresh device folder.</summary>
    public sealed class Device : IDisposable
    {
        public AndroidHost.Host Host { get; } = new AndroidHost.Host();
        public string Folder { get; }
        public string Started { get; }

        public Device()
        {
            Folder = Path.Combine(Path.GetTempPath(), "lanmetra-device-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("LANMETRA_DEVICE", Folder);
            // The tracklog keeps its last logged position in a static; a new process starts without one.
            typeof(LanraVia.Geo.Calculations).GetField("lastpos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            // The pages' remembered tabs are statics too.
            foreach (Type page in typeof(LanmeTra.MainPage).Assembly.GetTypes())
                page.GetField("lasttab", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)?.SetValue(null, 0);
            Started = Host.Start(typeof(LanmeTra.MainPage).Assembly);
        }

        public string Run(params string[] commands)
        {
            string output = "";
            foreach (string command in commands)
                output += Host.Run(command);
            return output;
        }

        /// <summary>The screen once it shows the text (background work), after the commands.</summary>
        public string Until(string text, params string[] first)
        {
            string screen = Run(first) + Run("screen");
            for (int i = 0; i < 100 && !screen.Contains(text); i++)
                screen = Run("wait 100", "screen");
            Assert.Contains(text, screen);
            return screen;
        }

        public void Dispose()
        {
            Host.Stop();
        }
    }
}
