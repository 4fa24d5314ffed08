using System;

namespace PeltaZo.IoT.Hue.Events {
    /// <summary>
    /// Change of a value of a group.
    /// </summary>
    public class GroupUpdateEvent : AllUpdateEvent {
        public GroupUpdateEvent(object value, DateTime time, object parent) : base(value, time, parent) {
        }
    }
}
