// Stand-in for the device host: command-line entry. Loads the app assembly (first argument),
// starts its launcher and reads one command a line from stdin.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: AndroidHost APP.dll   (commands on stdin, one a line)");
                return 2;
            }
            var path = Path.GetFullPath(args[0]);
            var dir = Path.GetDirectoryName(path);
            AssemblyLoadContext.Default.Resolving += (ctx, name) =>
            {
                var candidate = Path.Combine(dir, name.Name + ".dll");
                return File.Exists(candidate) ? ctx.LoadFromAssemblyPath(candidate) : null;
            };
            // Native libraries the app's packages bring (e.g. SQLite) lie under runtimes/RID/native.
            AssemblyLoadContext.Default.ResolvingUnmanagedDll += (asm, name) =>
            {
                var candidate = Path.Combine(dir, "runtimes", System.Runtime.InteropServices.RuntimeInformation.RuntimeIdentifier, "native", "lib" + name + ".so");
                return File.Exists(candidate) ? System.Runtime.InteropServices.NativeLibrary.Load(candidate) : IntPtr.Zero;
            };
            var app = AssemblyLoadContext.Default.LoadFromAssemblyPath(path);
            var stdout = Console.Out;
            var host = new Host(stdout);
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Android.StandIn.Device.ReportError((Exception)e.ExceptionObject);
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (s, e) => { Android.StandIn.Device.ReportError(e.Exception); e.SetObserved(); };
            host.Start(app);
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (line.Trim() == "quit" || line.Trim() == "exit") break;
                host.Run(line);
            }
            return 0;
        }
    }
}
