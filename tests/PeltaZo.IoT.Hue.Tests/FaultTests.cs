using LitJson;
using PeltaZo.IoT.Hue.Devices.Configs;
using PeltaZo.IoT.Hue.Devices.Groups;
using PeltaZo.IoT.Hue.Devices.Lights;
using PeltaZo.IoT.Hue.Devices.Scenes;
using PeltaZo.IoT.Hue.Interfaces;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PeltaZo.IoT.Hue.Tests {
    /// <summary>
    /// The rules the jobs rest on: refused writes, skipped types and which updates raise events.
    /// </summary>
    public class FaultTests {
        [Fact]
        public void RefusedWritesKeepTheOldValueAndRaiseNoEvent() {
            using var bridge = new TestBridge();
            var config = bridge.Hue.Config;
            // A light whose resource is not on the bridge: the PUT answers an error.
            var gone = (Dimmablelight)ALight.CreateInstanceConcrete(bridge.Http.GetJson("lights/1"), new Tuple<int>(9), bridge.Http, false);
            var events = TestBridge.Record(config, gone);
            config.Zigbeechannel = 12;
            gone.State = true;
            Assert.Equal((15, 15), (config.Zigbeechannel, (int)bridge.Http.GetJson("config")["zigbeechannel"]));
            Assert.False(gone.State);
            Assert.Empty(events);
        }

        [Fact]
        public void IgnoredTypesAreSkippedSilentlyAndUnknownOnesReported() {
            TextWriter standardError = Console.Error;
            StringWriter error = new StringWriter();
            Console.SetError(error);
            try {
                using var bridge = new TestBridge();
            } finally {
                Console.SetError(standardError);
            }
            // The test expects exactly one line: ignored types in the state file print nothing,
            // and only the unknown sensor type is reported.
            Assert.Equal("Sensorclass Zllrelativerotary not exist." + Environment.NewLine, error.ToString());
        }

        [Fact]
        public void OnlyChangedValuesRaiseEventsAndChildrenPassThemOn() {
            using var bridge = new TestBridge();
            var hue = bridge.Hue;
            AConnector[] all = hue.Lights.Values.Cast<AConnector>().Concat(hue.Groups.Values).Concat(hue.Scenes.Values)
                .Concat(hue.Sensors.Values).Append(hue.Config).ToArray();
            var events = TestBridge.Record(all);
            // Setting PollOnce makes the poller read each object once. Since the bridge has not
            // changed, no value differs and no event may be raised.
            foreach (AConnector item in all) {
                item.PollOnce = true;
            }
            TestBridge.WaitFor(() => all.All(item => !item.PollOnce));
            Assert.All(all, item => Assert.False(item.PollOnce));
            Assert.Empty(events);

            var scene = (Scene)hue.Scenes["4e1c6b20e-on-0"];
            hue.Config.SetUpdate(JsonMapper.ToObject("{\"whitelist\": {\"example-user-key\": {\"name\": \"renamed\"}}}"));
            scene.SetUpdate(JsonMapper.ToObject("{\"lightstates\": {\"2\": {\"bri\": 5}}}"));
            // Both events come from children, a whitelist entry and a light state. They reach the
            // recorders on the config and the scene with the child as sender.
            Assert.Equal(new object[] { hue.Config.Whitelist["example-user-key"], scene.LightStates[2] }, events.Select(e => e.Sender));

            // Objects built without a whitelist, light states or a readable time take later updates.
            var bare = new Config(JsonMapper.ToObject("{}"), bridge.Http, false);
            var bareScene = new Scene(JsonMapper.ToObject("{\"lights\": [\"1\"]}"), new Tuple<string>("bare"), bridge.Http, false, hue.Lights);
            events = TestBridge.Record(bare, bareScene, hue.Sensors[1]);
            // Only the name may raise an event: the bare config has no whitelist entry to rename,
            // the bare scene has no light state for light 1, and the sensor reports no change for
            // a time of "none".
            bare.SetUpdate(JsonMapper.ToObject("{\"whitelist\": {\"example-user-key\": {\"name\": \"renamed\"}}, \"name\": \"Bare\"}"));
            bareScene.SetUpdate(JsonMapper.ToObject("{\"lightstates\": {\"1\": {\"bri\": 5}}}"));
            hue.Sensors[1].SetUpdate(JsonMapper.ToObject("{\"state\": {\"lastupdated\": \"none\"}}"));
            Assert.Equal("Scene  [bare]: ([1]) Light-States []", bareScene.ToString());
            Assert.Equal(new object[] { "Bare" }, events.Select(e => e.Event.Value));
        }

        [Fact]
        public void ARoomPolledAfterItsActionChangedShowsTheNewState() {
            using var bridge = new TestBridge();
            var room = (Room)bridge.Hue.Groups[1];
            var events = TestBridge.Record(room);
            // Written straight through the connection, so the room learns of the change only when
            // PollOnce makes the poller read it.
            bridge.Http.PutJson("groups/1/action", "{\"on\": false}");
            room.PollOnce = true;
            TestBridge.WaitFor(() => !room.PollOnce);
            Assert.False(room.State);
            Assert.Equal(false, Assert.Single(events).Event.Value);
        }
    }
}
