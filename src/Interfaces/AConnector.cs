/*
 * Base for every bridge-backed object. It holds the HTTP connection, the polling flags and the
 * time of the last change, and owns the Update event through which all changes reach clients.
 * Subclasses report changes with NotifyClient, which stamps LastUpdate and wraps the value in an
 * event type the caller picks, and they write to the bridge with PutDictionary. Static
 * CreateInstance calls a type's static CreateInstanceConcrete by reflection. ToDictionary turns
 * any subclass's public properties into a nested dictionary for serialisation.
 */
using PeltaZo.IoT.Hue.Events;
using PeltaZo.IoT.Hue.lib;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace PeltaZo.IoT.Hue.Interfaces {
    public abstract class AConnector {
        /// <summary>
        /// Set at construction and each time NotifyClient runs; the private setter keeps everything
        /// else from changing it.
        /// </summary>
        public virtual DateTime LastUpdate { get; private set; }

        /// <summary>
        /// Polling and PollOnce are plain flags with no logic here; the constructor sets only
        /// Polling.
        /// </summary>
        private bool _polling = false;
        public bool Polling {
            get { return _polling; }
            set {
                _polling = value;
            }
        }

        private bool _pollOnce = false;
        public bool PollOnce {
            get { return _pollOnce; }
            set {
                _pollOnce = value;
            }
        }

        protected HttpConnection http;
        public abstract override string ToString();
        public abstract void SetUpdate(JsonData json);

        /// <summary>
        /// Called on every change from hue bridge.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Event of values</param>
        public delegate void UpdatedValue(object sender, AllUpdateEvent e);
        /// <summary>
        /// Called on every change from hue bridge.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Event of values</param>
        public event UpdatedValue Update;

        /// <summary>
        /// Creates THINGS by type.
        /// </summary>
        /// <param name="type">Name of type</param>
        /// <param name="json">PUSH command</param>
        /// <param name="http">Instance of HttpConnection for calls</param>
        internal static object CreateInstance(Type type, JsonData json, Tuple<int> id, HttpConnection http, bool polling, ReadOnlyDictionary<int, ALight> lights) {
            // The target type must declare a public static CreateInstanceConcrete whose parameters
            // match these five types exactly, or GetMethod finds nothing.
            var method = type.GetMethod("CreateInstanceConcrete", new[] { typeof(JsonData), typeof(Tuple<int>), typeof(HttpConnection), typeof(bool), typeof(ReadOnlyDictionary<int, ALight>) });
            // call static method
            return method.Invoke(null, new object[] { json, id, http, polling, lights });
        }

        internal static object CreateInstance(Type type, JsonData json, Tuple<int> id, HttpConnection http, bool polling) {
            // Four-parameter form, matched for example by ASensor.CreateInstanceConcrete. The
            // result is whatever that method returns, which may be null.
            var method = type.GetMethod("CreateInstanceConcrete", new[] { typeof(JsonData), typeof(Tuple<int>), typeof(HttpConnection), typeof(bool) });
            // call static method
            return method.Invoke(null, new object[] { json, id, http, polling });
        }

        public AConnector(HttpConnection http, bool polling) {
            this.http = http;
            this.Polling = polling;

            LastUpdate = DateTime.Now;
        }

        protected bool PutDictionary(string address, Dictionary<string, object> value) {
            var result = http.PutJson(address, JsonMapper.ToJson(value));
            // Success means the reply is a JSON array whose first element has a success key; any
            // other array content returns false.
            return result.IsArray && result[0].ContainsKey("success");
        }

        /// <summary>
        /// Public properties are read by reflection. Null values are left out, and values exposing
        /// ToDictionary nest their own dictionary. Dictionaries keep only entries whose values
        /// expose ToDictionary, enums become their description, and everything else is stored as
        /// is.
        /// </summary>
        public virtual Dictionary<string, object> ToDictionary() {
            var dict = new Dictionary<string, object>();
            foreach (var prop in this.GetType().GetProperties()) {
                if (prop.CanRead && prop.GetValue(this) != null) {
                    if (prop.GetValue(this).GetType().GetMethod("ToDictionary") != null) {
                        dict.Add(prop.Name, prop.GetValue(this).GetType().GetMethod("ToDictionary").Invoke(prop.GetValue(this), null));
                    } else if (prop.GetValue(this).GetType().HasInterface("IDictionary")) {
                        var tmp = new Dictionary<string, object>();
                        foreach (DictionaryEntry item in (IDictionary)prop.GetValue(this)) {
                            if (item.Value.GetType().GetMethod("ToDictionary") != null) {
                                tmp.Add(item.Key.ToString(), item.Value.GetType().GetMethod("ToDictionary").Invoke(item.Value, null));
                            }

                        }
                        dict.Add(prop.Name, tmp);
                    } else if (prop.GetValue(this).GetType().BaseType == typeof(Enum)) {
                        dict.Add(prop.Name, ((Enum)prop.GetValue(this)).GetEnumDescription());
                    } else {
                        dict.Add(prop.Name, prop.GetValue(this));
                    }
                }
            }
            return dict;
        }

        protected void NotifyClient<T>(object value) {
            LastUpdate = DateTime.Now;
            // T must derive from AllUpdateEvent and have a constructor taking value, time and
            // sender in that order. LastUpdate is set first so the event carries the same time;
            // with no subscribers nothing is raised.
            this.Update?.Invoke(this, (AllUpdateEvent)Activator.CreateInstance(typeof(T), new object[] { value, LastUpdate, this }));
        }
        /// <summary>
        /// Re-raises a child's event with the child still as sender, so subscribers here can see
        /// where a change came from.
        /// </summary>
        protected void NotifyClientChildren(object sender, AllUpdateEvent e) {
            this.Update?.Invoke(sender, e);
        }
    }
}
