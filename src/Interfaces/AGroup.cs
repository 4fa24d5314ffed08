/*
 * Holds what every group shares and builds the concrete group for a bridge reply.
 * CreateInstanceConcrete turns the reply's type into an enum name and creates the class of that
 * name by reflection. The constructor reads the name, room class and on-state, and links member
 * ids to the light objects the controller has already loaded. SetUpdate compares later replies
 * with these values and raises one GroupUpdateEvent per change. SetGroupAction writes to the
 * group's action resource.
 */
using PeltaZo.IoT.Hue.Events;
using PeltaZo.IoT.Hue.lib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using LitJson;

namespace PeltaZo.IoT.Hue.Interfaces {
    /// <summary>
    /// Base for groups; only types listed in Types are built, and types in TypesIgnore are skipped
    /// without an error.
    /// </summary>
    public abstract class AGroup : AConnector {
        public enum Types {
            Room
        }

        public enum TypesIgnore {
            Lightgroup, Luminaire, Lightsource, Entertainment, Zone
        }

        /// <summary>
        /// Room classes, by the bridge's names in their descriptions.
        /// </summary>
        public enum Classes {
            [Description("Living room")] Livingroom, [Description("Kitchen")] Kitchen, [Description("Dining")] Dining,
            [Description("Bedroom")] Bedroom, [Description("Kids bedroom")] Kidsbedroom, [Description("Bathroom")] Bathroom,
            [Description("Nursery")] Nursery, [Description("Recreation")] Recreation, [Description("Office")] Office,
            [Description("Gym")] Gym, [Description("Hallway")] Hallway, [Description("Toilet")] Toilet,
            [Description("Front door")] Frontdoor, [Description("Garage")] Garage, [Description("Terrace")] Terrace,
            [Description("Garden")] Garden, [Description("Driveway")] Driveway, [Description("Carport")] Carport,
            [Description("Other")] Other
        }

        public int GroupId { get; }
        public Types Groupclass { get; }
        public string Name { get; private set; }
        /// <summary>
        /// Stays Other when the reply has no class, or one that matches no description.
        /// </summary>
        public Classes Class { get; } = Classes.Other;
        public bool StateAllOn { get; private set; }
        public bool StateAnyOn { get; private set; }
        public ReadOnlyDictionary<int, ALight> Lights { get; }

        protected AGroup(JsonData json, Tuple<int, Types> id, HttpConnection http, bool polling, ReadOnlyDictionary<int, ALight> lights) : base(http, polling) {
            this.GroupId = id.Item1;
            this.Groupclass = id.Item2;
            if (json.ContainsKey("name")) { this.Name = json["name"].ToString(); }
            if (json.ContainsKey("class")) {
                // Compares the reply's class with each description; for example, "Kids bedroom"
                // selects Kidsbedroom. The string comparison is exact and case-sensitive.
                foreach (Classes item in Enum.GetValues<Classes>()) {
                    if (item.GetEnumDescription() == json["class"].ToString()) { this.Class = item; }
                }
            }
            if (json.ContainsKey("state")) {
                JsonData state = json["state"];
                if (state.ContainsKey("all_on") && state["all_on"].IsBoolean) { this.StateAllOn = (bool)state["all_on"]; }
                if (state.ContainsKey("any_on") && state["any_on"].IsBoolean) { this.StateAnyOn = (bool)state["any_on"]; }
            }
            // Only ids that name a known light are kept.
            Dictionary<int, ALight> entries = new Dictionary<int, ALight>();
            // Member ids arrive as strings such as "1". An id that does not parse, or that names a
            // light not loaded (such as one of an ignored type), is dropped. A repeated id would
            // make Add throw.
            if (json.ContainsKey("lights") && json["lights"].IsArray) {
                foreach (JsonData j in json["lights"]) {
                    if (int.TryParse(j.ToString(), out int light) && lights.ContainsKey(light)) { entries.Add(light, lights[light]); }
                }
            }
            this.Lights = new ReadOnlyDictionary<int, ALight>(entries);
        }

        public static AGroup CreateInstanceConcrete(JsonData json, Tuple<int> id, HttpConnection http, bool polling, ReadOnlyDictionary<int, ALight> lights) {
            // A missing type gives "", which matches neither enum and is reported. "LightGroup"
            // becomes "Lightgroup" and is skipped without a message.
            string groupclass = json.ContainsKey("type") ? json["type"].ToString().ToEnumString() : "";
            if (Enum.IsDefined(typeof(Types), groupclass)) {
                // The concrete class must sit in the Devices.Groups namespace under the enum's
                // exact name. Passing true makes a missing class throw rather than give null.
                Type type = Type.GetType("PeltaZo.IoT.Hue.Devices.Groups." + groupclass, true);
                // Activator needs a public constructor of the concrete class that takes these five
                // arguments in this order.
                return (AGroup)Activator.CreateInstance(type, json, new Tuple<int, Types>(id.Item1, Enum.Parse<Types>(groupclass)), http, polling, lights);
            }
            if (!Enum.IsDefined(typeof(TypesIgnore), groupclass)) {
                Helper.WriteError("Groupclass " + groupclass + " not exist.");
            }
            return null;
        }

        /// <summary>
        /// Sends the values to groups/&lt;id&gt;/action. StateAllOn and StateAnyOn have private
        /// setters, so they change only through a later SetUpdate.
        /// </summary>
        protected bool SetGroupAction(Dictionary<string, dynamic> dictionary) {
            return this.PutDictionary("groups/" + this.GroupId + "/action", dictionary);
        }

        /// <summary>
        /// Compares only name, all_on and any_on. Each value that differs is stored and raises its
        /// own event carrying just the new value, in that order. Equal or wrongly typed values
        /// raise nothing, and membership in Lights is never refreshed.
        /// </summary>
        public override void SetUpdate(JsonData json) {
            if (json.ContainsKey("name") && json["name"].IsString && this.Name != json["name"].ToString()) {
                this.Name = json["name"].ToString();
                NotifyClient<GroupUpdateEvent>(this.Name);
            }
            if (json.ContainsKey("state") && json["state"].ContainsKey("all_on") && json["state"]["all_on"].IsBoolean && this.StateAllOn != (bool)json["state"]["all_on"]) {
                this.StateAllOn = (bool)json["state"]["all_on"];
                NotifyClient<GroupUpdateEvent>(this.StateAllOn);
            }
            if (json.ContainsKey("state") && json["state"].ContainsKey("any_on") && json["state"]["any_on"].IsBoolean && this.StateAnyOn != (bool)json["state"]["any_on"]) {
                this.StateAnyOn = (bool)json["state"]["any_on"];
                NotifyClient<GroupUpdateEvent>(this.StateAnyOn);
            }
        }
    }
}
