using System;

namespace PeltaZo.IoT.Hue.Events {
    /// <summary>
    /// Change of a value of a light.
    /// </summary>
    public class LightUpdateEvent : AllUpdateEvent {
        public LightUpdateEvent(object value, DateTime time, object parent) : base(value, time, parent) {
        }
    }
}
