/*
 * Models the daylight sensor: the config values on, configured, sunriseoffset and sunsetoffset,
 * plus the daylight flag from state. ASensor.CreateInstanceConcrete builds it by reflection,
 * finding the class by the name Daylight and calling the constructor with exactly these four
 * parameter types. The setters for on and the offsets write to the sensor's config path and cache
 * the value, raising a SensorUpdateEvent, only when the bridge answers with success. SetUpdate
 * merges later JSON field by field.
 */
using PeltaZo.IoT.Hue.Events;
using PeltaZo.IoT.Hue.Interfaces;
using PeltaZo.IoT.Hue.lib;
using LitJson;
using System;
using System.Collections.Generic;

namespace PeltaZo.IoT.Hue.Devices.Sensors {
    /// <summary>
    /// With no access modifier, the class is internal to its assembly; outside code reaches it
    /// through ASensor.
    /// </summary>
    class Daylight : ASensor {
        private bool _on;
        public bool On {
            get => this._on;
            set {
                // PutDictionary turns {"on": value} into a PUT to sensors/{id}/config. It returns
                // true only if the reply is an array whose first item has a success key.
                if (this.SetSensorConfig(new Dictionary<string, dynamic>() { { "on", value } })) {
                    this._on = value;
                    this.NotifyClient<SensorUpdateEvent>(value);
                }
            }
        }

        /// <summary>
        /// Configured and IsDaylight are only read from bridge JSON and never sent.
        /// </summary>
        public bool Configured { get; private set; }
        private int _sunriseoffset;
        /// <summary>
        /// No range is checked here, so the bridge decides whether a value is accepted; a refusal
        /// keeps the old value.
        /// </summary>
        public int Sunriseoffset {
            get => this._sunriseoffset;
            set {
                if (this.SetSensorConfig(new Dictionary<string, dynamic>() { { "sunriseoffset", value } })) {
                    this._sunriseoffset = value;
                    this.NotifyClient<SensorUpdateEvent>(value);
                }
            }
        }
        private int _sunsetoffset;
        public int Sunsetoffset {
            get => this._sunsetoffset;
            set {
                if (this.SetSensorConfig(new Dictionary<string, dynamic>() { { "sunsetoffset", value } })) {
                    this._sunsetoffset = value;
                    this.NotifyClient<SensorUpdateEvent>(value);
                }
            }
        }
        public bool IsDaylight { get; private set; }

        public Daylight(JsonData json, Tuple<int, Types> id, HttpConnection http, bool polling) : base(json, id, http, polling) {
            this.ComplexInit(json);
        }

        /// <summary>
        /// Runs after ASensor's own init, which has already read name and lastupdated. Config and
        /// state are separate JSON objects, and each key is taken only when present with the
        /// expected type.
        /// </summary>
        private void ComplexInit(JsonData json) {
            if (json.ContainsKey("config")) {
                JsonData config = json["config"];
                if (config.ContainsKey("on") && config["on"].IsBoolean) { this._on = (bool)config["on"]; }
                if (config.ContainsKey("configured") && config["configured"].IsBoolean) { this.Configured = (bool)config["configured"]; }
                if (config.ContainsKey("sunriseoffset") && config["sunriseoffset"].IsInt) { this._sunriseoffset = (int)config["sunriseoffset"]; }
                if (config.ContainsKey("sunsetoffset") && config["sunsetoffset"].IsInt) { this._sunsetoffset = (int)config["sunsetoffset"]; }
            }
            if (json.ContainsKey("state")) {
                JsonData state = json["state"];
                if (state.ContainsKey("daylight") && state["daylight"].IsBoolean) { this.IsDaylight = (bool)state["daylight"]; }
            }
        }

        public override string ToString() {
            return "Daylight " + this.Name + " [" + this.SensorId + "]: IsDaylight-" + this.IsDaylight + " On-" + this._on + " Configured-" + this.Configured + " Sunriseoffset-" + this._sunriseoffset + " Sunsetoffset-" + this._sunsetoffset;
        }

        /// <summary>
        /// The base merge runs first, so name and lastupdated events come before these. Each
        /// differing field is then stored and announced on its own, e.g. a payload changing only
        /// daylight raises one event carrying that boolean.
        /// </summary>
        public override void SetUpdate(JsonData json) {
            base.SetUpdate(json);
            if (json.ContainsKey("config") && json["config"].ContainsKey("on") && json["config"]["on"].IsBoolean && this._on != (bool)json["config"]["on"]) {
                this._on = (bool)json["config"]["on"];
                this.NotifyClient<SensorUpdateEvent>(this._on);
            }
            if (json.ContainsKey("config") && json["config"].ContainsKey("configured") && json["config"]["configured"].IsBoolean && this.Configured != (bool)json["config"]["configured"]) {
                this.Configured = (bool)json["config"]["configured"];
                this.NotifyClient<SensorUpdateEvent>(this.Configured);
            }
            if (json.ContainsKey("config") && json["config"].ContainsKey("sunriseoffset") && json["config"]["sunriseoffset"].IsInt && this._sunriseoffset != (int)json["config"]["sunriseoffset"]) {
                this._sunriseoffset = (int)json["config"]["sunriseoffset"];
                this.NotifyClient<SensorUpdateEvent>(this._sunriseoffset);
            }
            if (json.ContainsKey("config") && json["config"].ContainsKey("sunsetoffset") && json["config"]["sunsetoffset"].IsInt && this._sunsetoffset != (int)json["config"]["sunsetoffset"]) {
                this._sunsetoffset = (int)json["config"]["sunsetoffset"];
                this.NotifyClient<SensorUpdateEvent>(this._sunsetoffset);
            }
            if (json.ContainsKey("state") && json["state"].ContainsKey("daylight") && json["state"]["daylight"].IsBoolean && this.IsDaylight != (bool)json["state"]["daylight"]) {
                this.IsDaylight = (bool)json["state"]["daylight"];
                this.NotifyClient<SensorUpdateEvent>(this.IsDaylight);
            }
        }
    }
}
