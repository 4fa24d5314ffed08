using PeltaZo.IoT.Hue;
using PeltaZo.IoT.Hue.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace HueExample {
    /// <summary>
    /// Arguments: the bridge's address and a user key. Prints every object, then each change until
    /// Enter is pressed.
    /// </summary>
    public static class Program {
        public static void Main(string[] args) {
            using (HueController hue = new HueController(args[0], args[1])) {
                List<AConnector> devices = hue.Lights.Values.Cast<AConnector>().Concat(hue.Groups.Values).Concat(hue.Scenes.Values)
                    .Concat(hue.Sensors.Values).Append(hue.Config).ToList();
                foreach (AConnector item in devices.Append(hue.Config.SwUpdate2).Append(hue.Config.Portalstate).Concat(hue.Config.Whitelist?.Values ?? Enumerable.Empty<AConnector>())) {
                    Console.WriteLine(item);
                }
                foreach (ASensor sensor in hue.Sensors.Values) {
                    Console.WriteLine(sensor.MqttTopic() + " " + sensor.ToJson());
                }
                // The config's parts and the scenes' light states pass their events on through them.
                foreach (AConnector item in devices) {
                    item.Update += (sender, e) => Console.WriteLine("Update from " + sender + ": " + e.Value);
                }
                Console.WriteLine("Following changes; Enter ends.");
                Console.ReadLine();
            }
        }
    }
}
