// Starts the stand-ins for the outside services on 127.0.0.1: mono Stubs.exe [PORT] (default 8085).
using System;
using System.Threading;

namespace Stubs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            StubServer server = new StubServer(port);
            server.Start();
            Console.WriteLine("Stand-ins listening on http://127.0.0.1:" + port + "/ (whatsapp, expressgst, gsp, icici)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
