/*
 * Represents a dimmable light with cached on, brightness, alert and reachable values taken from
 * the light JSON's "state" object. Each setter pushes one attribute through SetLightStateAttribute
 * and updates the cache, raising a LightUpdateEvent, only when that call returns true. SetUpdate
 * runs the base merge, then compares each state field with the cache and stores and announces only
 * those that differ. Reachable has no public setter, so it changes only from bridge JSON.
 */
using PeltaZo.IoT.Hue.Events;
using PeltaZo.IoT.Hue.Interfaces;
using PeltaZo.IoT.Hue.lib;
using LitJson;
using System;
using System.Collections.Generic;

namespace PeltaZo.IoT.Hue.Devices.Lights {
    public class Dimmablelight : ALight {
        /// <summary>
        /// Effect
        /// </summary>
        public enum AlertEffect {
            /// <summary>
            /// none
            /// </summary>
            none = 0,
            /// <summary>
            /// select
            /// </summary>
            select = 1,
            /// <summary>
            /// loop select
            /// </summary>
            lselect = 2
        }

        #region Privates
        private bool _state;
        private byte _brightness;
        private AlertEffect _alert;
        #endregion

        #region Getter/Setter
        /// <summary>
        /// On failure the field and listeners are left untouched, so the cache mirrors only state
        /// the bridge accepted.
        /// </summary>
        public bool State {
            get => this._state;
            set {
                if (this.SetLightStateAttribute(new Dictionary<string, dynamic>() { { "on", value } })) {
                    this._state = value;
                    this.NotifyClient<LightUpdateEvent>(value);
                }
            }
        }

        public byte Brightness {
            get => this._brightness;
            set {
                if (this.SetLightStateAttribute(new Dictionary<string, dynamic>() { { "bri", value } })) {
                    this._brightness = value;
                    this.NotifyClient<LightUpdateEvent>(value);
                }
            }
        }

        /// <summary>
        /// Sent as the enum name, e.g. lselect as "lselect", the same form ComplexInit parses back.
        /// </summary>
        public AlertEffect Alert {
            get => this._alert;
            set {
                if (this.SetLightStateAttribute(new Dictionary<string, dynamic>() { { "alert", value.ToString() } })) {
                    this._alert = value;
                    this.NotifyClient<LightUpdateEvent>(value);
                }
            }
        }

        public bool Reachable { get; private set; }
        #endregion
        #region Constructor
        public Dimmablelight(JsonData json, Tuple<int, Types> id, HttpConnection http, bool polling) : base(json, id, http, polling) {
            this.ComplexInit(json);
        }

        #endregion
        /// <summary>
        /// Defaults stay when state is absent or a key has the wrong JSON type. The int-to-byte
        /// cast keeps 0–255 and wraps beyond that, e.g. 256 becomes 0. Alert strings must be exact
        /// enum names, or Enum.Parse throws.
        /// </summary>
        private void ComplexInit(JsonData json) {
            if (json.ContainsKey("state")) {
                JsonData state = json["state"];
                if (state.ContainsKey("on") && state["on"].IsBoolean) { this._state = (bool)state["on"]; }
                if (state.ContainsKey("bri") && state["bri"].IsInt) { this._brightness = (byte)(int)state["bri"]; }
                if (state.ContainsKey("alert") && state["alert"].IsString) { this._alert = (AlertEffect)Enum.Parse(typeof(AlertEffect), state["alert"].ToString()); }
                if (state.ContainsKey("reachable") && state["reachable"].IsBoolean) { this.Reachable = (bool)state["reachable"]; }
            }
        }

        public override string ToString() {
            return "Light " + this.Name + " [" + this.LightId + "]: On-" + this._state + " Bri-" + this._brightness + " Alert-" + this._alert + " Reachable-" + this.Reachable;
        }

        /// <summary>
        /// Each of the four checks repeats the state lookup and stands alone, so a payload with
        /// only reachable still updates that one field. One event is raised per changed field, each
        /// carrying only that value.
        /// </summary>
        public override void SetUpdate(JsonData json) {
            // PUSH https://developers.meethue.com/documentation/lights-api#16_state_of_light
            base.SetUpdate(json);
            if (json.ContainsKey("state") && json["state"].ContainsKey("on") && json["state"]["on"].IsBoolean && this._state != (bool)json["state"]["on"]) {
                this._state = (bool)json["state"]["on"];
                NotifyClient<LightUpdateEvent>(this._state);
            }
            if (json.ContainsKey("state") && json["state"].ContainsKey("bri") && json["state"]["bri"].IsInt && this._brightness != (byte)(int)json["state"]["bri"]) {
                this._brightness = (byte)(int)json["state"]["bri"];
                NotifyClient<LightUpdateEvent>(this._brightness);
            }
            if (json.ContainsKey("state") && json["state"].ContainsKey("alert") && json["state"]["alert"].IsString && this._alert != (AlertEffect)Enum.Parse(typeof(AlertEffect), json["state"]["alert"].ToString())) {
                this._alert = (AlertEffect)Enum.Parse(typeof(AlertEffect), json["state"]["alert"].ToString());
                NotifyClient<LightUpdateEvent>(this._alert);
            }
            // Reachable can change only here, since only the bridge reports it.
            if (json.ContainsKey("state") && json["state"].ContainsKey("reachable") && json["state"]["reachable"].IsBoolean && this.Reachable != (bool)json["state"]["reachable"]) {
                this.Reachable = (bool)json["state"]["reachable"];
                NotifyClient<LightUpdateEvent>(this.Reachable);
            }
        }
    }
}
