// Stand-in for the game's server (not available here): command-line entry point. It runs until
// it is killed; the players it keeps live in memory only, or also in the file of --players FILE.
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
            var players = Array.IndexOf(args, "--players");

            new Server(null, players >= 0 && players + 1 < args.Length ? args[players + 1] : null).Start(port);
            Console.WriteLine("GameServer listening on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
