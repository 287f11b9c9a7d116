// Stand-in for the game's server (not available here): command-line entry point.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 5080;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    if (!int.TryParse(args[i + 1], out port) || port < 1 || port > 65535)
                    {
                        Console.Error.WriteLine("Invalid port: " + args[i + 1]);
                        Environment.Exit(2);
                    }
                    i++;
                }
            }

            var server = new Server();
            var done = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                done.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                server.Stop();
                done.Set();
            };

            // Without this, SIGTERM ends the process at once, skipping the clean stop below.
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
            {
                context.Cancel = true;
                done.Set();
            }))
            {
                server.Start(port);
                Console.WriteLine("GameServer listening on http://127.0.0.1:" + port + "/");
                done.WaitOne();
            }
            server.Stop();
            Console.WriteLine("GameServer stopped");
        }
    }
}
