using HueBridge;
using PeltaZo.IoT.Hue;
using PeltaZo.IoT.Hue.Events;
using PeltaZo.IoT.Hue.Interfaces;
using PeltaZo.IoT.Hue.lib;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// Tests capture the process-wide standard error, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeltaZo.IoT.Hue.Tests {
    /// <summary>
    /// A stand-in bridge of its own on a free port, with a HueController against it and a
    /// connection to read the bridge's state back.
    /// </summary>
    sealed class TestBridge : IDisposable {
        private readonly BridgeServer server;
        public HueController Hue { get; }
        public HttpConnection Http { get; }

        public TestBridge(bool polling = false) {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            this.server = new BridgeServer(port, Path.Combine(AppContext.BaseDirectory, "bridge.json"));
            this.Http = new HttpConnection("127.0.0.1:" + port, "testkey");
            this.Hue = new HueController("127.0.0.1:" + port, "testkey", polling);
        }

        /// <summary>
        /// Every Update event of the objects, with its sender.
        /// </summary>
        public static ConcurrentQueue<(object Sender, AllUpdateEvent Event)> Record(params AConnector[] items) {
            var events = new ConcurrentQueue<(object, AllUpdateEvent)>();
            foreach (AConnector item in items) {
                item.Update += (sender, e) => events.Enqueue((sender, e));
            }
            return events;
        }

        public static void WaitFor(Func<bool> condition) {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(10)) {
                Thread.Sleep(50);
            }
        }

        public void Dispose() {
            this.Hue.Dispose();
            this.server.Dispose();
        }
    }
}
