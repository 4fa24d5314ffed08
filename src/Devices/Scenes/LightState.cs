/*
 * Holds one light's on and brightness inside a scene, read from a flat JSON object rather than a
 * nested state block. Setters push a change with SetLightSceneAttribute and keep it, raising a
 * SceneUpdateEvent, only when that call returns true. SetUpdate merges later JSON by comparing
 * each value with the cache.
 */
using PeltaZo.IoT.Hue.Events;
using PeltaZo.IoT.Hue.Interfaces;
using PeltaZo.IoT.Hue.lib;
using LitJson;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PeltaZo.IoT.Hue.Devices.Scenes {
    public class LightState : AScene {
        #region Privates
        private bool _state;
        private byte _brightness;
        #endregion

        #region Getter/Setter
        public bool State {
            get => this._state;
            set {
                // If SetLightSceneAttribute returns false, the cached value stays and no event is
                // raised.
                if (this.SetLightSceneAttribute(new Dictionary<string, dynamic>() { { "on", value } })) {
                    this._state = value;
                    this.NotifyClient<SceneUpdateEvent>(value);
                }
            }
        }

        public byte Brightness {
            get => this._brightness;
            set {
                if (this.SetLightSceneAttribute(new Dictionary<string, dynamic>() { { "bri", value } })) {
                    this._brightness = value;
                    this.NotifyClient<SceneUpdateEvent>(value);
                }
            }
        }
        #endregion
        #region Constructor
        public LightState(JsonData json, Tuple<string, int> id, HttpConnection http, bool polling, ReadOnlyDictionary<int, ALight> lights) : base(json, id, http, polling, lights) {
            this.ComplexInit(json);
        }
        #endregion
        /// <summary>
        /// Keys are read at the top level of json. A missing key or one with another type leaves
        /// false or 0, and bri wraps outside 0–255 when narrowed to byte.
        /// </summary>
        private void ComplexInit(JsonData json) {
            if (json.ContainsKey("on") && json["on"].IsBoolean) { this._state = (bool)json["on"]; }
            if (json.ContainsKey("bri") && json["bri"].IsInt) { this._brightness = (byte)(int)json["bri"]; }
        }

        public override string ToString() {
            return "Scene LightState " + this.SceneId + " [" + this.LightStateId + "]: On-" + this._state + " Bri-" + this._brightness;
        }

        /// <summary>
        /// Unlike the other SetUpdate overrides here, base.SetUpdate is not called, so only on and
        /// bri are merged; an equal value raises no event.
        /// </summary>
        public override void SetUpdate(JsonData json) {
            if (json.ContainsKey("on") && json["on"].IsBoolean && this._state != (bool)json["on"]) {
                this._state = (bool)json["on"];
                NotifyClient<SceneUpdateEvent>(this._state);
            }
            if (json.ContainsKey("bri") && json["bri"].IsInt && this._brightness != (byte)(int)json["bri"]) {
                this._brightness = (byte)(int)json["bri"];
                NotifyClient<SceneUpdateEvent>(this._brightness);
            }
        }
    }
}
