/*
 * Keeps a local copy of a bridge group's on, brightness and alert values. The constructor reads
 * them from the group JSON's "action" object. Each setter sends one change through SetGroupAction
 * and keeps it only when that call returns true. SetUpdate merges later bridge JSON into the same
 * fields. Every change that is kept, whether set here or received, raises a GroupUpdateEvent with
 * the new value.
 */
using PeltaZo.IoT.Hue.Events;
using PeltaZo.IoT.Hue.Interfaces;
using PeltaZo.IoT.Hue.lib;
using LitJson;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PeltaZo.IoT.Hue.Devices.Groups {
    public class Room : AGroup {
        /// <summary>
        /// Names must match the bridge's alert strings: values go out through ToString and come
        /// back through Enum.Parse, which is case-sensitive here.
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
        private AlertEffect _alert;
        private bool _state;
        private byte _brightness;
        #endregion

        #region Getter/Setter
        /// <summary>
        /// Sends {"on": value} first; if the call returns false, the cached value and listeners are
        /// left untouched, so the getter shows only confirmed state.
        /// </summary>
        public bool State {
            get => this._state;
            set {
                if (this.SetGroupAction(new Dictionary<string, dynamic>() { { "on", value } })) {
                    this._state = value;
                    this.NotifyClient<GroupUpdateEvent>(value);
                }
            }
        }

        public byte Brightness {
            get => this._brightness;
            set {
                if (this.SetGroupAction(new Dictionary<string, dynamic>() { { "bri", value } })) {
                    this._brightness = value;
                    this.NotifyClient<GroupUpdateEvent>(value);
                }
            }
        }

        /// <summary>
        /// The enum name is sent, not its number, e.g. AlertEffect.select goes out as "select".
        /// </summary>
        public AlertEffect Alert {
            get => this._alert;
            set {
                if (this.SetGroupAction(new Dictionary<string, dynamic>() { { "alert", value.ToString() } })) {
                    this._alert = value;
                    this.NotifyClient<GroupUpdateEvent>(value);
                }
            }
        }
        #endregion

        #region Constructor
        public Room(JsonData json, Tuple<int, Types> id, HttpConnection http, bool polling, ReadOnlyDictionary<int, ALight> lights) : base(json, id, http, polling, lights) {
            this.ComplexInit(json);
        }
        #endregion

        /// <summary>
        /// A key is taken only when it is present with the expected JSON type, so a missing or
        /// mistyped field keeps its default (false, 0, none). bri is read as int and narrowed to
        /// byte, which wraps outside 0–255, e.g. 300 becomes 44. An alert string that is not an
        /// enum name makes Enum.Parse throw.
        /// </summary>
        private void ComplexInit(JsonData json) {
            if (json.ContainsKey("action")) {
                JsonData action = json["action"];
                if (action.ContainsKey("on") && action["on"].IsBoolean) { this._state = (bool)action["on"]; }
                if (action.ContainsKey("bri") && action["bri"].IsInt) { this._brightness = (byte)(int)action["bri"]; }
                if (action.ContainsKey("alert") && action["alert"].IsString) { this._alert = (AlertEffect)Enum.Parse(typeof(AlertEffect), action["alert"].ToString()); }
            }
        }
        public override string ToString() {
            List<string> l = new List<string>();
            foreach (var item in this.Lights) {
                l.Add(item.Key.ToString());
            }
            // Light keys from Lights are joined by commas, e.g. keys 1 and 4 give "[1,4]".
            return "Group " + this.Name + " [" + this.GroupId + "]: (Class-" + this.Class.GetEnumDescription() + ", [" + string.Join(",",l.ToArray()) + "]) On-" + this._state + " Bri-" + this._brightness + " Alert-" + this._alert + " AllOn-" + this.StateAllOn + " AnyOn-" + this.StateAnyOn;
        }

        /// <summary>
        /// Updates read on, bri and alert from the "action" object, as the constructor does.
        /// </summary>
        public override void SetUpdate(JsonData json) {
            // PUSH https://developers.meethue.com/documentation/groups-api#21_get_group_attributes
            base.SetUpdate(json);
            // Base fields are merged first; without an action object nothing more changes. Each
            // field is compared with the cache, and only a real change is stored and raises its
            // own event, so a payload changing both on and bri fires two events.
            if (!json.ContainsKey("action")) { return; }
            json = json["action"];
            if (json.ContainsKey("on") && json["on"].IsBoolean && this._state != (bool)json["on"]) {
                this._state = (bool)json["on"];
                NotifyClient<GroupUpdateEvent>(this._state);
            }
            if (json.ContainsKey("bri") && json["bri"].IsInt && this._brightness != (byte)(int)json["bri"]) {
                this._brightness = (byte)(int)json["bri"];
                NotifyClient<GroupUpdateEvent>(this._brightness);
            }
            if (json.ContainsKey("alert") && json["alert"].IsString && this._alert != (AlertEffect)Enum.Parse(typeof(AlertEffect), json["alert"].ToString())) {
                this._alert = (AlertEffect)Enum.Parse(typeof(AlertEffect), json["alert"].ToString());
                NotifyClient<GroupUpdateEvent>(this._alert);
            }
        }
    }
}
