using PeltaZo.IoT.Hue.lib;
using System;
using System.Collections.Generic;
using System.Linq;

using LitJson;

namespace PeltaZo.IoT.Hue.Interfaces {
    /// <summary>
    /// Base for the bridge's config and its parts; writable values are PUT to "config".
    /// </summary>
    public abstract class AConfig : AConnector {
        protected AConfig(JsonData json, HttpConnection http, bool polling) : base(http, polling) {
        }

        /// <summary>
        /// True when the bridge reports success. A DateTime is written in the bridge's form
        /// yyyy-MM-ddTHH:mm:ss.
        /// </summary>
        protected bool SetConfig(Dictionary<string, object> dictionary) {
            return this.PutDictionary("config", dictionary.ToDictionary(item => item.Key, item => item.Value is DateTime time ? time.ToString("yyyy-MM-ddTHH:mm:ss") : item.Value));
        }
    }
}
