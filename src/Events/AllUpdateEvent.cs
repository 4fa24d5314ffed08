using System;

namespace PeltaZo.IoT.Hue.Events {
    /// <summary>
    /// Carries one changed value, the time of the change and the object it belongs to.
    /// </summary>
    public class AllUpdateEvent : EventArgs {
        public object Value { get; }
        public DateTime Time { get; }
        public object Parent { get; }

        public AllUpdateEvent(object value, DateTime time, object parent) {
            this.Value = value;
            this.Time = time;
            this.Parent = parent;
        }
    }
}
