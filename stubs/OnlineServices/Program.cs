// Stand-in for the online services: runs the server alone, printing its proxy address.
using System;
using System.Threading;

namespace OnlineServices
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new Server(args.Length > 0 ? int.Parse(args[0]) : 8765);
            server.Start();
            Console.WriteLine("proxy " + server.ProxyUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
