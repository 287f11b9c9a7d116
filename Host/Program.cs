using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Starts the game: loads scene 0 and runs frames until the game quits or the input ends,
    /// reading one command a line (see Session) from a terminal or a file.
    /// Options: --data DIR (saved data and device id), --server URL (the game server's address),
    /// --market CafeBazaar|Myket (PurchaseManager's store).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var data = "save";
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data": data = args[i + 1]; break;
                    case "--server": Scenes.ServerUrl = args[i + 1]; break;
                    case "--market": Scenes.Market = Enum.Parse<PurchaseManager.PurchaseMarket>(args[i + 1]); break;
                    default:
                        Console.Error.WriteLine($"unknown option {args[i]}");
                        return 2;
                }
            }

            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            var session = new Session(data);
            session.Start();
            IEnumerator<bool> command = null;
            while (!session.Ended)
            {
                if (command == null && lines.TryTake(out var next)) command = session.Steps(next).GetEnumerator();
                while (command != null && !Advance(command))
                {
                    command = lines.TryTake(out next) ? session.Steps(next).GetEnumerator() : null;
                }
                if (command == null && lines.IsCompleted) Application.Quit();
                session.Frame();
            }
            // Requests sent on quit get a moment to reach the server.
            Thread.Sleep(1000);
            return 0;
        }

        /// <summary>A command that fails says so and the game goes on.</summary>
        private static bool Advance(IEnumerator<bool> command)
        {
            try
            {
                return command.MoveNext();
            }
            catch (Exception e)
            {
                Console.WriteLine("command failed: " + e.Message);
                return false;
            }
        }
    }
}
