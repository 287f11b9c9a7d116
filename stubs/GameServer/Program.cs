// Stand-in for the game's server (not available here): command-line entry point. It runs until
// it is killed; the players it keeps live in memory only.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = 5080;
            var at = Array.IndexOf(args, "--port");
            if (at >= 0 && at + 1 < args.Length) port = int.Parse(args[at + 1]);

            new Server().Start(port);
            Console.WriteLine("GameServer listening on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
