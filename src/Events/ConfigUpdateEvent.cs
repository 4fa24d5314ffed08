using System;

namespace PeltaZo.IoT.Hue.Events {
    /// <summary>
    /// Change of a value of a config.
    /// </summary>
    public class ConfigUpdateEvent : AllUpdateEvent {
        public ConfigUpdateEvent(object value, DateTime time, object parent) : base(value, time, parent) {
        }
    }
}
