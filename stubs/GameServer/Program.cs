// Plain stand-in for the game's server: the console entry point. Options: --port N (default 3214),
// --version N (the server version it answers, default 1). Stops on Ctrl-C or SIGTERM.
using System.Runtime.InteropServices;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 3214, version = 1;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[++i]);
                else if (args[i] == "--version")
                    version = int.Parse(args[++i]);
            }

            var server = new Server(port, version);
            server.Start();

            var stop = new ManualResetEventSlim();
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); }))
            {
                stop.Wait();
            }
            server.Stop();
        }
    }
}
