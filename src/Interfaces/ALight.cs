/*
 * Holds what every light shares, its id, type and name, and builds the concrete light for a bridge
 * reply. CreateInstanceConcrete turns the reply's type into an enum name and creates the
 * Devices.Lights class of that name by reflection. Subclasses write through
 * SetLightStateAttribute.
 */
using PeltaZo.IoT.Hue.Events;
using PeltaZo.IoT.Hue.lib;
using System;
using System.Collections.Generic;

using LitJson;

namespace PeltaZo.IoT.Hue.Interfaces {
    /// <summary>
    /// Base for lights; only types listed in Types are built, and types in TypesIgnore are skipped
    /// without an error.
    /// </summary>
    public abstract class ALight : AConnector {
        public enum Types {
            Dimmablelight
        }

        public enum TypesIgnore {
            Extendedcolorlight, Colortemperaturelight, Colorlight
        }

        public int LightId { get; }
        public Types Lightclass { get; }
        public string Name { get; private set; }

        protected ALight(JsonData json, Tuple<int, Types> id, HttpConnection http, bool polling) : base(http, polling) {
            this.LightId = id.Item1;
            this.Lightclass = id.Item2;
            if (json.ContainsKey("name")) { this.Name = json["name"].ToString(); }
        }

        public static ALight CreateInstanceConcrete(JsonData json, Tuple<int> id, HttpConnection http, bool polling) {
            // For example, "Color temperature light" becomes "Colortemperaturelight", which is
            // skipped without a message. A missing type gives "" and is reported.
            string lightclass = json.ContainsKey("type") ? json["type"].ToString().ToEnumString() : "";
            if (Enum.IsDefined(typeof(Types), lightclass)) {
                Type type = Type.GetType("PeltaZo.IoT.Hue.Devices.Lights." + lightclass, true);
                // The concrete class needs a public constructor taking the reply, the id and type
                // pair, the connection and the polling flag.
                return (ALight)Activator.CreateInstance(type, json, new Tuple<int, Types>(id.Item1, Enum.Parse<Types>(lightclass)), http, polling);
            }
            if (!Enum.IsDefined(typeof(TypesIgnore), lightclass)) {
                Helper.WriteError("Lightclass " + lightclass + " not exist.");
            }
            return null;
        }

        /// <summary>
        /// Sends the values to lights/&lt;id&gt;/state.
        /// </summary>
        protected bool SetLightStateAttribute(Dictionary<string, dynamic> dictionary) {
            return this.PutDictionary("lights/" + this.LightId + "/state", dictionary);
        }

        /// <summary>
        /// Only the name is compared here; a different string is stored and raises one
        /// LightUpdateEvent with the new name.
        /// </summary>
        public override void SetUpdate(JsonData json) {
            if (json.ContainsKey("name") && json["name"].IsString && this.Name != json["name"].ToString()) {
                this.Name = json["name"].ToString();
                NotifyClient<LightUpdateEvent>(this.Name);
            }
        }
    }
}
