using System;

namespace PeltaZo.IoT.Hue.Events {
    /// <summary>
    /// Change of a value of a sensor.
    /// </summary>
    public class SensorUpdateEvent : AllUpdateEvent {
        public SensorUpdateEvent(object value, DateTime time, object parent) : base(value, time, parent) {
        }
    }
}
