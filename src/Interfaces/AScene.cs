/*
 * Scenes and their light states share this base, which stores both halves of the id and builds the
 * bridge paths their writes are PUT to.
 */
using PeltaZo.IoT.Hue.lib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using LitJson;

namespace PeltaZo.IoT.Hue.Interfaces {
    /// <summary>
    /// Base for scenes and their light states; the id pairs the scene id with a light number.
    /// </summary>
    public abstract class AScene : AConnector {
        public string SceneId { get; }
        public int LightStateId { get; }

        /// <summary>
        /// Only the id tuple is kept here; json and lights go unread.
        /// </summary>
        protected AScene(JsonData json, Tuple<string, int> id, HttpConnection http, bool polling, ReadOnlyDictionary<int, ALight> lights) : base(http, polling) {
            this.SceneId = id.Item1;
            this.LightStateId = id.Item2;
        }

        /// <summary>
        /// Scene-wide values use only SceneId.
        /// </summary>
        protected bool SetSceneAttribute(Dictionary<string, object> dictionary) {
            return this.PutDictionary("scenes/" + this.SceneId, dictionary);
        }

        protected bool SetLightSceneAttribute(Dictionary<string, dynamic> dictionary) {
            // For scene "ab" with LightStateId 3 this PUTs to scenes/ab/lightstates/3.
            return this.PutDictionary("scenes/" + this.SceneId + "/lightstates/" + this.LightStateId, dictionary);
        }
    }
}
