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
            Started = Host.Start(typeof(LanmeTra.MainPage).Assembly);
        }

        public string Run(params string[] commands)
        {
            string output = "";
            foreach (string command in commands)
                output += Host.Run(command);
            return output;
        }

        public void Dispose()
        {
            Host.Stop();
        }
    }
}
