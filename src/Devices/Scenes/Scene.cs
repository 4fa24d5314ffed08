/*
 * Represents one bridge scene: its name and metadata, the lights it covers and a LightState per
 * light. The constructor hands the base a (scene id, 0) pair and the shared light table.
 * ComplexInit then links light numbers from the reply to entries of that table and builds
 * LightState children, whose Update events are handled by NotifyClientChildren. Name is the only
 * property written to the bridge, through SetSceneAttribute. SetUpdate refreshes the rest from
 * later replies, raising a SceneUpdateEvent per changed field and passing lightstates down to
 * existing children.
 */
using PeltaZo.IoT.Hue.Events;
using PeltaZo.IoT.Hue.Interfaces;
using PeltaZo.IoT.Hue.lib;
using LitJson;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PeltaZo.IoT.Hue.Devices.Scenes
{
    internal class Scene : AScene
    {
        private string _name;
        /// <summary>
        /// Setting it writes to the bridge first, and the local value changes and a notification
        /// goes out only when that write reports success; a failed write leaves the old name in
        /// place.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                if (SetSceneAttribute(new Dictionary<string, object>() { { "name", value } }))
                {
                    _name = value;
                    NotifyClient<SceneUpdateEvent>(value);
                }
            }
        }

        public string Owner { get; private set; }

        public bool Recycle { get; private set; }

        public bool Locked { get; private set; }

        public string Picture { get; private set; }

        public DateTime Lastupdated { get; private set; }

        public int Version { get; private set; }

        /// <summary>
        /// Holds entries taken from the lights table given to the constructor, keyed by light
        /// number. It is null when the reply had no lights array.
        /// </summary>
        public ReadOnlyDictionary<int, ALight> Lights { get; private set; }

        /// <summary>
        /// Keyed by light number. It stays null when the reply had no lightstates object, and
        /// SetUpdate never creates it.
        /// </summary>
        public ReadOnlyDictionary<int, LightState> LightStates { get; private set; }



        /// <summary>
        /// SceneId, which ComplexInit passes to each LightState, comes from the base, whose
        /// constructor runs before this body.
        /// </summary>
        public Scene(JsonData json, Tuple<string> id, HttpConnection http, bool polling, ReadOnlyDictionary<int, ALight> lights) : base(json, new Tuple<string, int>(id.Item1, 0), http, polling, lights)
        {
            ComplexInit(json, lights);
        }

        private void ComplexInit(JsonData json, ReadOnlyDictionary<int, ALight> lights)
        {
            if (json.ContainsKey("name") && json["name"].IsString)
            {
                _name = json["name"].ToString();
            }

            if (json.ContainsKey("owner") && json["owner"].IsString)
            {
                Owner = json["owner"].ToString();
            }

            if (json.ContainsKey("recycle") && json["recycle"].IsBoolean)
            {
                Recycle = (bool)json["recycle"];
            }

            if (json.ContainsKey("locked") && json["locked"].IsBoolean)
            {
                Locked = (bool)json["locked"];
            }

            if (json.ContainsKey("picture") && json["picture"].IsString)
            {
                Picture = json["picture"].ToString();
            }

            if (json.ContainsKey("lastupdated") && json["lastupdated"].IsString)
            {
                Lastupdated = DateTime.Parse(json["lastupdated"].ToString());
            }

            if (json.ContainsKey("version") && json["version"].IsInt)
            {
                Version = (int)json["version"];
            }

            // Each array item is turned to text and parsed. An item that isn't a number, or has no
            // entry in the shared table, is dropped. For ["1","7"] with only light 1 known, Lights
            // holds just 1. A repeated number makes entries.Add throw ArgumentException.
            if (json.ContainsKey("lights") && json["lights"].IsArray)
            {
                Dictionary<int, ALight> entries = new Dictionary<int, ALight>();
                foreach (JsonData j in json["lights"])
                {
                    if (int.TryParse(j.ToString(), out int id) && lights.ContainsKey(id))
                    {
                        entries.Add(id, lights[id]);
                    }
                }

                Lights = new ReadOnlyDictionary<int, ALight>(entries);
            }

            // Keys go through int.Parse, so a key that isn't a number throws FormatException. Each
            // LightState receives (SceneId, light number) as its id, together with the full light
            // table.
            if (json.ContainsKey("lightstates") && json["lightstates"].IsObject)
            {
                Dictionary<int, LightState> entries = new Dictionary<int, LightState>();
                foreach (string key in json["lightstates"].Keys)
                {
                    LightState light = new LightState(json["lightstates"][key], new Tuple<string, int>(SceneId, int.Parse(key)), http,
                        Polling, lights);
                    light.Update += NotifyClientChildren;
                    entries.Add(int.Parse(key), light);
                }

                LightStates = new ReadOnlyDictionary<int, LightState>(entries);
            }
        }

        public override string ToString()
        {
            List<string> l = new List<string>();
            foreach (KeyValuePair<int, ALight> kvp in Lights)
            {
                l.Add(kvp.Key.ToString());
            }

            List<string> s = new List<string>();
            foreach (KeyValuePair<int, LightState> state in LightStates ?? ReadOnlyDictionary<int, LightState>.Empty)
            {
                s.Add(state.Value.ToString());
            }

            // This depends on Lights having been filled by the constructor; without LightStates the
            // list of states is empty.
            return "Scene " + Name + " [" + SceneId + "]: ([" + string.Join(",", l.ToArray()) + "]) Light-States [" + string.Join(",", s.ToArray()) + "]";
        }

        /// <summary>
        /// Only the scalar fields and existing LightStates are refreshed. The lights array of a
        /// later reply is not read, so Lights keeps the set built at construction.
        /// </summary>
        public override void SetUpdate(JsonData json)
        {
            if (json.ContainsKey("name") && json["name"].IsString)
            {
                if (Name != json["name"].ToString())
                {
                    _name = json["name"].ToString();
                    NotifyClient<SceneUpdateEvent>(Name);
                }
            }

            if (json.ContainsKey("owner") && json["owner"].IsString)
            {
                if (Owner != json["owner"].ToString())
                {
                    Owner = json["owner"].ToString();
                    NotifyClient<SceneUpdateEvent>(Owner);
                }
            }

            if (json.ContainsKey("recycle") && json["recycle"].IsBoolean)
            {
                if (Recycle != (bool)json["recycle"])
                {
                    Recycle = (bool)json["recycle"];
                    NotifyClient<SceneUpdateEvent>(Recycle);
                }
            }

            if (json.ContainsKey("locked") && json["locked"].IsBoolean)
            {
                if (Locked != (bool)json["locked"])
                {
                    Locked = (bool)json["locked"];
                    NotifyClient<SceneUpdateEvent>(Locked);
                }
            }

            if (json.ContainsKey("picture") && json["picture"].IsString)
            {
                if (Picture != json["picture"].ToString())
                {
                    Picture = json["picture"].ToString();
                    NotifyClient<SceneUpdateEvent>(Picture);
                }
            }

            if (json.ContainsKey("lastupdated") && json["lastupdated"].IsString)
            {
                // The text is compared after the same DateTime.Parse as in ComplexInit, so an
                // unchanged string raises nothing.
                if (Lastupdated != DateTime.Parse(json["lastupdated"].ToString()))
                {
                    Lastupdated = DateTime.Parse(json["lastupdated"].ToString());
                    NotifyClient<SceneUpdateEvent>(Lastupdated);
                }
            }

            if (json.ContainsKey("version") && json["version"].IsInt)
            {
                if (Version != (int)json["version"])
                {
                    Version = (int)json["version"];
                    NotifyClient<SceneUpdateEvent>(Version);
                }
            }

            //lightstates
            if (json.ContainsKey("lightstates") && json["lightstates"].IsObject)
            {
                foreach (string key in json["lightstates"].Keys)
                {
                    // A light number not already in LightStates is skipped, so a light added to
                    // the scene later gets no LightState here. As in ComplexInit, int.Parse throws
                    // for a key that isn't a number.
                    if (LightStates != null && LightStates.ContainsKey(int.Parse(key)))
                    {
                        LightStates[int.Parse(key)].SetUpdate(json["lightstates"][key]);
                    }
                }
            }
        }
    }
}
