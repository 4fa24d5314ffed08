/*
 * Builds an object model of one bridge from its REST replies and keeps it current from a
 * background thread. The constructor fetches the resources in a fixed order. Lights come first,
 * because groups and scenes resolve their member ids against them. Every built object is recorded
 * with its own address in a shared list. The poller thread starts only once that list is complete.
 * Each cycle it walks the list and hands each fresh reply to the object's SetUpdate, until Dispose
 * stops it.
 */
using PeltaZo.IoT.Hue.Devices.Configs;
using PeltaZo.IoT.Hue.Devices.Scenes;
using PeltaZo.IoT.Hue.Interfaces;
using PeltaZo.IoT.Hue.lib;
using LitJson;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace PeltaZo.IoT.Hue {
    /// <summary>
    /// Loads the bridge's lights, groups, scenes, sensors and config, and about once a second reads
    /// again every object whose Polling or PollOnce flag is set.
    /// </summary>
    public class HueController : IDisposable {
        private readonly HttpConnection http;
        /// <summary>
        /// Address and object pairs that Poll walks. The list is filled only in the constructor,
        /// before the poller starts, so the thread never sees it change.
        /// </summary>
        private readonly List<Tuple<string, AConnector>> resources = new List<Tuple<string, AConnector>>();
        private readonly ManualResetEventSlim stop = new ManualResetEventSlim();
        private readonly Thread poller;

        public ReadOnlyDictionary<int, ALight> Lights { get; }
        public ReadOnlyDictionary<int, AGroup> Groups { get; }
        public ReadOnlyDictionary<string, AScene> Scenes { get; }
        public ReadOnlyDictionary<int, ASensor> Sensors { get; }
        public Config Config { get; }

        public HueController(string server, string key, bool polling = true) {
            this.http = new HttpConnection(server, key);
            this.Lights = this.Load<ALight>("lights", (json, id) => AConnector.CreateInstance(typeof(ALight), json, id, this.http, polling));
            this.Groups = this.Load<AGroup>("groups", (json, id) => AConnector.CreateInstance(typeof(AGroup), json, id, this.http, polling, this.Lights));
            Dictionary<string, AScene> scenes = new Dictionary<string, AScene>();
            // Only the reply for one scene holds its "lightstates".
            foreach (string id in this.http.GetJson("scenes").Keys) {
                // Each scene costs one extra GET, so n scenes take n + 1 requests at start-up.
                scenes.Add(id, new Scene(this.http.GetJson("scenes/" + id), new Tuple<string>(id), this.http, polling, this.Lights));
                this.resources.Add(Tuple.Create("scenes/" + id, (AConnector)scenes[id]));
            }
            this.Scenes = new ReadOnlyDictionary<string, AScene>(scenes);
            this.Sensors = this.Load<ASensor>("sensors", (json, id) => AConnector.CreateInstance(typeof(ASensor), json, id, this.http, polling));
            this.Config = new Config(this.http.GetJson("config"), this.http, polling);
            this.resources.Add(Tuple.Create("config", (AConnector)this.Config));
            // The thread starts whatever the polling argument is. That argument only sets each
            // object's Polling flag, so PollOnce still works with polling off. As a background
            // thread it does not keep the process alive.
            this.poller = new Thread(this.Poll) { IsBackground = true };
            this.poller.Start();
        }

        /// <summary>
        /// Builds one object for each id of the resource, and polls it at its own address; ignored and
        /// unknown types are left out.
        /// </summary>
        private ReadOnlyDictionary<int, T> Load<T>(string address, Func<JsonData, Tuple<int>, object> create) where T : AConnector {
            Dictionary<int, T> entries = new Dictionary<int, T>();
            JsonData json = this.http.GetJson(address);
            foreach (string key in json.Keys) {
                // A key that is not a whole number makes int.Parse throw, which aborts the
                // controller's construction.
                int id = int.Parse(key);
                // A null result, or an object of another type, leaves the id out of the
                // dictionary, and it is never polled. For example, if create gives null for id 3,
                // then out of ids 1 and 3 only 1 is kept.
                if (create(json[key], new Tuple<int>(id)) is T item) {
                    entries.Add(id, item);
                    this.resources.Add(Tuple.Create(address + "/" + key, (AConnector)item));
                }
            }
            return new ReadOnlyDictionary<int, T>(entries);
        }

        private void Poll() {
            // Wait returns true once Dispose sets the event, which ends the loop; otherwise it
            // times out after 1000 ms. So the first read comes one second after start, and change
            // events are raised on this thread, not the caller's.
            while (!this.stop.Wait(1000)) {
                foreach (var resource in this.resources) {
                    AConnector item = resource.Item2;
                    if (!item.Polling && !item.PollOnce) { continue; }
                    try {
                        item.SetUpdate(this.http.GetJson(resource.Item1));
                        // Cleared only after a successful read, so a PollOnce read that fails is
                        // tried again on the next cycle.
                        item.PollOnce = false;
                    } catch (Exception e) {
                        // A failing resource is reported and skipped, so one bad reply stops
                        // neither the other objects nor the thread.
                        Helper.WriteError("Polling " + resource.Item1 + " failed: " + e.Message);
                    }
                }
            }
        }

        public void Dispose() {
            // Join waits for the current pass to end, so no SetUpdate runs after Dispose returns.
            this.stop.Set();
            this.poller.Join();
        }
    }
}
