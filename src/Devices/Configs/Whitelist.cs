/*
 * Keeps one user entry read from bridge JSON: its id, name, creation time and last-use time. The
 * constructor hands the JSON to the base class, then ComplexInit fills the fields from whichever
 * keys are present. SetUpdate later re-reads the same keys and calls NotifyClient with a
 * ConfigUpdateEvent for each value that differs. Keys that are missing or not strings leave the
 * current value untouched.
 */
using LitJson;
using System;
using PeltaZo.IoT.Hue.Interfaces;
using PeltaZo.IoT.Hue.lib;
using PeltaZo.IoT.Hue.Events;

namespace PeltaZo.IoT.Hue.Devices.Configs
{
    public class Whitelist : AConfig
    {
        public DateTime Lastusedate { get; private set; }
        public DateTime Createdate { get; private set; }
        public string Name { get; private set; }
        public string UserId { get; }

        /// <summary>
        /// UserId comes from the tuple's only item and is set before ComplexInit, and no member
        /// here changes it afterwards.
        /// </summary>
        public Whitelist(JsonData json, Tuple<string> id, HttpConnection http, Boolean polling) : base(json, http, polling)
        {
            UserId = id.Item1;
            ComplexInit(json);
        }
        private void ComplexInit(JsonData json)
        {
            // Without these keys the dates stay at DateTime.MinValue and Name stays null.
            if (json.ContainsKey("last use date") && json["last use date"].IsString)
            {
                Lastusedate = DateTime.Parse(json["last use date"].ToString()).ToLocalTime();
            }
            if (json.ContainsKey("create date") && json["create date"].IsString)
            {
                Createdate = DateTime.Parse(json["create date"].ToString()).ToLocalTime();
            }
            if (json.ContainsKey("name") && json["name"].IsString)
            {
                Name = json["name"].ToString();
            }
        }
        public override string ToString()
        {
            return "User [" + UserId + "]: " + Name + " (Create-" + Createdate + " LastOn-" + Lastusedate + ")";
        }
        public override void SetUpdate(JsonData json)
        {
            if (json.ContainsKey("last use date") && json["last use date"].IsString)
            {
                // The incoming text gets the same local-time conversion as in ComplexInit, so an
                // unchanged timestamp raises no event.
                if (Lastusedate != DateTime.Parse(json["last use date"].ToString()).ToLocalTime())
                {
                    Lastusedate = DateTime.Parse(json["last use date"].ToString()).ToLocalTime();
                    NotifyClient<ConfigUpdateEvent>(Lastusedate);
                }
            }
            if (json.ContainsKey("create date") && json["create date"].IsString) 
            {
                if (Createdate != DateTime.Parse(json["create date"].ToString()).ToLocalTime())
                {
                    Createdate = DateTime.Parse(json["create date"].ToString()).ToLocalTime();
                    NotifyClient<ConfigUpdateEvent>(Createdate);
                }
            }
            if (json.ContainsKey("name") && json["name"].IsString)
            {
                // Each changed field sends its own event, so one update can notify up to three
                // times.
                if (Name != json["name"].ToString())
                {
                    Name = json["name"].ToString();
                    NotifyClient<ConfigUpdateEvent>(Name);
                }
            }

        }
    }
}
