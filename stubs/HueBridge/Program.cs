// Starts the stand-in for the Hue bridge's REST API: arguments [port (8080)] [state file (bridge.json beside it)].
using System;
using System.IO;
using System.Threading;

namespace HueBridge {
    public static class Program {
        public static void Main(string[] args) {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string stateFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "bridge.json");
            using (new BridgeServer(port, stateFile)) {
                ManualResetEventSlim stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                Console.WriteLine("Stand-in bridge on http://127.0.0.1:" + port + "/api/<key>/, Ctrl+C stops it.");
                stop.Wait();
            }
        }
    }
}
