using LitJson;
using PeltaZo.IoT.Hue.Devices.Configs;
using PeltaZo.IoT.Hue.Devices.Groups;
using PeltaZo.IoT.Hue.Devices.Lights;
using PeltaZo.IoT.Hue.Devices.Scenes;
using PeltaZo.IoT.Hue.Devices.Sensors;
using PeltaZo.IoT.Hue.Interfaces;
using System;
using System.Linq;
using Xunit;

namespace PeltaZo.IoT.Hue.Tests {
    /// <summary>
    /// One test for each job of the library, run as a caller runs it.
    /// </summary>
    public class JobTests {
        private const string SceneId = "4e1c6b20e-on-0";

        [Fact]
        public void LoadsTheBridge() {
            using var bridge = new TestBridge();
            var hue = bridge.Hue;
            // The test expects only lights 1 and 2, both Dimmablelight, and a single group, a Room
            // holding both.
            Assert.Equal(new[] { 1, 2 }, hue.Lights.Keys.OrderBy(id => id));
            Assert.All(hue.Lights.Values, light => Assert.IsType<Dimmablelight>(light));
            Room room = Assert.IsType<Room>(Assert.Single(hue.Groups.Values));
            Assert.Equal(new[] { 1, 2 }, room.Lights.Keys.OrderBy(id => id));
            Assert.Equal(AGroup.Classes.Livingroom, room.Class);
            Scene scene = Assert.IsType<Scene>(hue.Scenes[SceneId]);
            Assert.Equal(2, scene.Lights.Count);
            // This brightness comes from the scene's own reply, fetched with scenes/<id> during
            // loading.
            Assert.Equal(60, scene.LightStates[2].Brightness);
            Assert.IsType<Daylight>(Assert.Single(hue.Sensors.Values));
            Assert.Equal("noupdates", hue.Config.SwUpdate2.State);
            Assert.True(hue.Config.Portalstate.Signedon);
            Assert.Equal("PeltaZo example", hue.Config.Whitelist["example-user-key"].Name);
            // These strings pin the ToString formats. The config's time is taken from the object,
            // so the assertion does not depend on its value.
            Assert.Equal("Light Hall [1]: On-False Bri-200 Alert-none Reachable-True", hue.Lights[1].ToString());
            Assert.StartsWith("Group Living room [1]: (Class-Living room, [1,2]) On-True Bri-120", room.ToString());
            Assert.StartsWith("Scene Evening [" + SceneId + "]: ([1,2])", scene.ToString());
            Assert.Equal("Config: Stand-in bridge Ip-127.0.0.1 DHCP-True Time-" + hue.Config.Localtime + " User-1", hue.Config.ToString());
            // A sensor never updated reports its time as "none"; a reply may hold no whitelist.
            JsonData never = bridge.Http.GetJson("sensors/1");
            // The reply is changed locally to "none", which must give DateTime.MinValue instead of
            // throwing.
            never["state"]["lastupdated"] = "none";
            Assert.Equal(DateTime.MinValue, ASensor.CreateInstanceConcrete(never, new Tuple<int>(1), bridge.Http, false).Lastupdated);
            // A reply without a whitelist leaves the user list empty, so ToString ends in "
            // User-".
            Assert.EndsWith(" User-", new Config(JsonMapper.ToObject("{\"name\": \"Bare\"}"), bridge.Http, false).ToString());
        }

        [Fact]
        public void SwitchesALight() {
            using var bridge = new TestBridge();
            var light = (Dimmablelight)bridge.Hue.Lights[1];
            var events = TestBridge.Record(light);
            light.State = true;
            light.Brightness = 50;
            light.Alert = Dimmablelight.AlertEffect.select;
            JsonData state = bridge.Http.GetJson("lights/1")["state"];
            Assert.Equal((true, 50, "select"), ((bool)state["on"], (int)state["bri"], state["alert"].ToString()));
            Assert.Equal((true, 50, Dimmablelight.AlertEffect.select), (light.State, light.Brightness, light.Alert));
            // One event per setter, in call order, each holding the new value. Brightness reports
            // a byte, so the value arrives as (byte)50.
            Assert.Equal(new object[] { true, (byte)50, Dimmablelight.AlertEffect.select }, events.Select(e => e.Event.Value));
        }

        [Fact]
        public void SwitchesARoom() {
            using var bridge = new TestBridge();
            var room = (Room)bridge.Hue.Groups[1];
            var events = TestBridge.Record(room);
            room.State = false;
            room.Brightness = 10;
            room.Alert = Room.AlertEffect.lselect;
            JsonData action = bridge.Http.GetJson("groups/1")["action"];
            // A room writes its values to the group's action node, which is where they are read
            // back.
            Assert.Equal((false, 10, "lselect"), ((bool)action["on"], (int)action["bri"], action["alert"].ToString()));
            Assert.Equal((false, 10, Room.AlertEffect.lselect), (room.State, room.Brightness, room.Alert));
            Assert.Equal(3, events.Count);
        }

        [Fact]
        public void EditsAScene() {
            using var bridge = new TestBridge();
            var scene = (Scene)bridge.Hue.Scenes[SceneId];
            var events = TestBridge.Record(scene);
            scene.Name = "Night";
            scene.LightStates[1].State = false;
            scene.LightStates[1].Brightness = 5;
            JsonData json = bridge.Http.GetJson("scenes/" + SceneId);
            Assert.Equal("Night", json["name"].ToString());
            Assert.Equal((false, 5), ((bool)json["lightstates"]["1"]["on"], (int)json["lightstates"]["1"]["bri"]));
            Assert.Equal(("Night", false, 5), (scene.Name, scene.LightStates[1].State, scene.LightStates[1].Brightness));
            // The name change is raised by the scene itself and the two light state changes by
            // LightStates[1]. All three reach the recorder on the scene.
            Assert.Equal(new object[] { scene, scene.LightStates[1], scene.LightStates[1] }, events.Select(e => e.Sender));
        }

        [Fact]
        public void SetsUpTheDaylightSensor() {
            using var bridge = new TestBridge();
            var sensor = (Daylight)bridge.Hue.Sensors[1];
            sensor.Name = "Sun";
            sensor.On = false;
            sensor.Sunriseoffset = 10;
            // Offsets may be negative; -20 is sent and read back unchanged.
            sensor.Sunsetoffset = -20;
            JsonData json = bridge.Http.GetJson("sensors/1");
            Assert.Equal("Sun", json["name"].ToString());
            Assert.Equal((false, 10, -20), ((bool)json["config"]["on"], (int)json["config"]["sunriseoffset"], (int)json["config"]["sunsetoffset"]));
            Assert.Equal(("Sun", false, 10, -20), (sensor.Name, sensor.On, sensor.Sunriseoffset, sensor.Sunsetoffset));
        }

        [Fact]
        public void ConfiguresTheBridge() {
            using var bridge = new TestBridge();
            var config = bridge.Hue.Config;
            var events = TestBridge.Record(config);
            config.Name = "Attic";
            config.Linkbutton = true;
            config.Ipaddress = "127.0.0.2";
            config.Netmask = "255.255.0.0";
            config.Gateway = "127.0.0.3";
            config.Dhcp = false;
            // Sent to the bridge as "2026-03-04T05:06:07", the text the assertion below reads back
            // from key UTC.
            config.Utc = new DateTime(2026, 3, 4, 5, 6, 7);
            config.Timezone = "UTC";
            config.Zigbeechannel = 20;
            JsonData json = bridge.Http.GetJson("config");
            Assert.Equal("Attic|True|127.0.0.2|255.255.0.0|127.0.0.3|False|2026-03-04T05:06:07|UTC|20",
                string.Join("|", new[] { "name", "linkbutton", "ipaddress", "netmask", "gateway", "dhcp", "UTC", "timezone", "zigbeechannel" }.Select(key => json[key].ToString())));
            Assert.Equal((new DateTime(2026, 3, 4, 5, 6, 7), (byte)20, "Attic"), (config.Utc, config.Zigbeechannel, config.Name));
            // Nine setters, nine events: each write here changes a value and raises exactly one
            // event.
            Assert.Equal(9, events.Count);
        }

        [Fact]
        public void FollowsChanges() {
            // With polling on, the poller reads every object each second, so a change made
            // straight on the bridge shows up without PollOnce.
            using var bridge = new TestBridge(polling: true);
            var light = (Dimmablelight)bridge.Hue.Lights[1];
            var events = TestBridge.Record(light);
            bridge.Http.PutJson("lights/1/state", "{\"on\": true}");
            TestBridge.WaitFor(() => !events.IsEmpty);
            Assert.True(light.State);
            var e = Assert.Single(events);
            // Sender and Parent are both the light itself, because the change is in the light's
            // own state.
            Assert.Equal((light, true, light), (e.Sender, e.Event.Value, e.Event.Parent));
        }

        [Fact]
        public void PublishesASensorOverMqtt() {
            using var bridge = new TestBridge();
            var sensor = bridge.Hue.Sensors[1];
            JsonData json = JsonMapper.ToObject(sensor.ToJson());
            // The topic is "sensor/" followed by the sensor id. The JSON holds the sensor's values
            // under keys named like its properties.
            Assert.Equal("sensor/1", sensor.MqttTopic());
            Assert.Equal(("Daylight", "Daylight", 30, true), (json["Name"].ToString(), json["Sensorclass"].ToString(), (int)json["Sunriseoffset"], (bool)json["IsDaylight"]));
        }
    }
}
