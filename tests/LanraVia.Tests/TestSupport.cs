using System;
using System.Globalization;
using System.IO;
using LanraVia.Db;
using LanraVia.Db.SQLiteBase;
using Xunit;

// Units, Coordinatesystems and the DataModel lock are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanraVia.Tests
{
    /// <summary>A database file in a fresh temp folder, opened as the app opens one.</summary>
    public sealed class TempDb : IDisposable
    {
        public string Folder { get; }
        public string File { get; }
        public ViewModel Vm { get; private set; }

        public TempDb(EnumsConsts.eDatatypes tables = EnumsConsts.eDatatypes.All)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Folder = Path.Combine(Path.GetTempPath(), "lanravia-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            File = Path.Combine(Folder, "test.db3");
            Vm = Open(tables);
        }

        public ViewModel Open(EnumsConsts.eDatatypes tables)
        {
            return new ViewModel(new LanraVia.Db.SQLite.Connection(File), Folder, "test", tables);
        }

        public void Dispose()
        {
            Vm.Close();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    /// <summary>The online services stand-in as this process's network, once.</summary>
    public static class Network
    {
        static OnlineServices.Server _server;

        public static void Use()
        {
            if (_server != null || Environment.GetEnvironmentVariable("http_proxy") != null)
                return;
            _server = new OnlineServices.Server();
            _server.Start();
            _server.UseAsProxyForThisProcess(Path.Combine(Path.GetTempPath(), "lanravia-online-ca-" + Environment.ProcessId + ".pem"));
        }
    }
}
