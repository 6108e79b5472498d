// Starts the stand-in auth web service and device proxy: dotnet run --project stubs/AuthServer [PORT]
using System;
using System.IO;
using System.Threading;

namespace Stubs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 3580;
            AuthServer server = new AuthServer(port, Path.Combine(AppContext.BaseDirectory, "authdb.xml"));
            server.Start();
            Console.WriteLine("Stand-in auth server listening on http://localhost:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
