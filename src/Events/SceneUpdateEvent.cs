using System;

namespace PeltaZo.IoT.Hue.Events {
    /// <summary>
    /// Change of a value of a scene.
    /// </summary>
    public class SceneUpdateEvent : AllUpdateEvent {
        public SceneUpdateEvent(object value, DateTime time, object parent) : base(value, time, parent) {
        }
    }
}
