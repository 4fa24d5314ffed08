/*
 * Base for bridge sensors: it keeps the id, the sensor class, the name and the last-updated time,
 * and turns sensor JSON into concrete subclasses. CreateInstanceConcrete maps the JSON type to a
 * Types value and builds the class of that name in the Devices.Sensors namespace by reflection.
 * Types listed in TypesIgnore yield null without a message, and unknown ones log an error. The
 * name is written to sensors/{id} and config values to sensors/{id}/config, while MqttTopic and
 * ToJson serve the IMqtt interface.
 */
using PeltaZo.IoT.Hue.Events;
using PeltaZo.IoT.Hue.lib;
using System;
using System.Collections.Generic;

using LitJson;
using System.Reflection;

namespace PeltaZo.IoT.Hue.Interfaces {
    public abstract class ASensor : AConnector, IMqtt {
        /// <summary>
        /// Each name must equal a class name in PeltaZo.IoT.Hue.Devices.Sensors, because it is used
        /// to build the type name.
        /// </summary>
        public enum Types {
            Daylight
        }

        /// <summary>
        /// Recognised types with no class here; they are skipped without an error.
        /// </summary>
        public enum TypesIgnore {
            Zgpswitch, Zllswitch, Zllpresence, Zlltemperature, Clipswitch, Clipopenclose, Clippresence,
            Cliptemperature, Cliphumidity, Cliplightlevel, Zlllightlevel, Clipgenericflag, Clipgenericstatus
        }

        public int SensorId { get; }
        public Types Sensorclass { get; }
        public DateTime Lastupdated { get; protected set; }

        private string _name;
        public string Name {
            get {
                return _name;
            }
            // The field is set before the request and kept whatever the bridge answers, since
            // SetSensorAttribute returns nothing; no event is raised here.
            set {
                _name = value;
                this.SetSensorAttribute(new Dictionary<string, dynamic>() { { "name", value } });
            }
        }

        /// <summary>
        /// Runs before the subclass constructor, so name and lastupdated are already set when the
        /// subclass's own init runs.
        /// </summary>
        protected ASensor(JsonData json, Tuple<int, Types> id, HttpConnection http, bool polling) : base(http, polling) {
            this.SensorId = id.Item1;
            this.Sensorclass = id.Item2;

            ComplexInit(json);
        }

        private void ComplexInit(JsonData json) {
            if (json.ContainsKey("name")) { this._name = json["name"].ToString(); }
            if (json.ContainsKey("state")) {
                JsonData state = json["state"];
                // A lastupdated string that DateTime.TryParse rejects leaves the default DateTime.
                if (state.ContainsKey("lastupdated") && state["lastupdated"].IsString && DateTime.TryParse(state["lastupdated"].ToString(), out DateTime lastupdated)) { this.Lastupdated = lastupdated; }
            }
        }

        /// <summary>
        /// There are three outcomes. A type in Types builds that subclass with the id paired with
        /// the parsed enum value. A type in TypesIgnore returns null quietly. Anything else,
        /// including a missing type that leaves the string empty, logs an error and returns null.
        /// </summary>
        public static ASensor CreateInstanceConcrete(JsonData json, Tuple<int> id, HttpConnection http, bool polling) {
            string sensorclass = "";
            if (json.ContainsKey("type")) {
                sensorclass = json["type"].ToString().ToEnumString();
            }
            if (sensorclass != "" && !Enum.IsDefined(typeof(TypesIgnore), sensorclass) && Enum.IsDefined(typeof(Types), sensorclass)) {
                return GetInstanceConcrete("PeltaZo.IoT.Hue.Devices.Sensors." + sensorclass, json, new Tuple<int, Types>(id.Item1, (Types)Enum.Parse(typeof(Types), sensorclass)), http, polling);
            }
            else if (!Enum.IsDefined(typeof(TypesIgnore), sensorclass) && !Enum.IsDefined(typeof(Types), sensorclass)) {
                Helper.WriteError("Sensorclass " + sensorclass + " not exist.");
            }
            return null;
        }

        private static ASensor GetInstanceConcrete(string name, JsonData json, Tuple<int, Types> id, HttpConnection http, bool polling) {
            Type type = null;
            try {
                // Passing true makes a failed lookup throw TypeLoadException, which is reported
                // and turned into null.
                type = Type.GetType(name, true);
            } catch (TypeLoadException) {
                Helper.WriteError("Konnte Type " + name + " nicht laden!");
                return null;
            }
            // Needs a constructor with exactly these four parameter types, as Daylight declares.
            return (ASensor)type.GetConstructor(new[] { typeof(JsonData), typeof(Tuple<int, Types>), typeof(HttpConnection), typeof(bool) }).Invoke(new object[] { json, id, http, polling });
        }

        protected void SetSensorAttribute(Dictionary<string, dynamic> dictionary) {
            this.PutDictionary("sensors/" + this.SensorId, dictionary);
        }

        protected bool SetSensorConfig(Dictionary<string, dynamic> dictionary) {
            // E.g. SensorId 7 gives the path sensors/7/config; the bool is PutDictionary's success
            // check.
            return this.PutDictionary("sensors/" + this.SensorId + "/config", dictionary);
        }

        public override void SetUpdate(JsonData json) {
            // The incoming name is compared with the cached one; only a different name is stored
            // and announced.
            if (json.ContainsKey("name") && json["name"].IsString && this.Name != json["name"].ToString()) {
                this._name = json["name"].ToString();
                NotifyClient<SensorUpdateEvent>(this.Name);
            }
            // A time that is no date, such as "none" for a sensor never updated, is skipped.
            if (json.ContainsKey("state") && json["state"].ContainsKey("lastupdated") && json["state"]["lastupdated"].IsString && DateTime.TryParse(json["state"]["lastupdated"].ToString(), out DateTime lastupdated) && this.Lastupdated != lastupdated) {
                this.Lastupdated = lastupdated;
                NotifyClient<SensorUpdateEvent>(this.Lastupdated);
            }

        }

        /// <summary>
        /// E.g. SensorId 7 gives the topic sensor/7.
        /// </summary>
        public string MqttTopic() {
            return "sensor/" + this.SensorId;
        }

        public string ToJson() {
            // Serialises the reflected property dictionary from ToDictionary, so nested objects
            // and enum descriptions appear as built there.
            return JsonMapper.ToJson(this.ToDictionary());
        }
    }
}
