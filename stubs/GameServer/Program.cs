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
            string Option(string name)
            {
                var at = Array.IndexOf(args, name);
                return at >= 0 && at + 1 < args.Length ? args[at + 1] : null;
            }
            var port = int.Parse(Option("--port") ?? "5080");

            new Server(null, Option("--players")).Start(port);
            Console.WriteLine("GameServer listening on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
