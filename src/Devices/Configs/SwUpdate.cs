/*
 * Holds the software-update status from the "swupdate2" object of a bridge configuration. It
 * flattens the nested "bridge" and "autoinstall" objects into single properties such as
 * Bridgestate and Autoinstallon. Config builds it at construction and forwards later swupdate2
 * data to SetUpdate, which compares each value with the stored one and raises a ConfigUpdateEvent
 * per change. Timestamps are converted to local time on both paths so that the comparisons line
 * up. All properties are read-only from outside, and nothing here writes to the bridge.
 */
using PeltaZo.IoT.Hue.Events;
using PeltaZo.IoT.Hue.Interfaces;
using PeltaZo.IoT.Hue.lib;
using LitJson;
using System;

namespace PeltaZo.IoT.Hue.Devices.Configs
{
    public class SwUpdate : AConfig
    {
        public bool Checkforupdate
        {
            get; private set;
        }

        public DateTime Lastchange
        {
            get; private set;
        }

        public string Bridgestate
        {
            get; private set;
        }

        public DateTime Bridgelastinstall
        {
            get; private set;
        }

        public string State
        {
            get; private set;
        }

        public string Autoinstallupdatetime
        {
            get; private set;
        }

        public bool Autoinstallon
        {
            get; private set;
        }

        public SwUpdate(JsonData json, HttpConnection http, bool polling) : base(json, http, polling)
        {
            ComplexInit(json);
        }

        /// <summary>
        /// Nested values are read only when their parent is a JSON object and the child has the
        /// expected type; otherwise the property keeps its default.
        /// </summary>
        private void ComplexInit(JsonData json)
        {
            //Build SwUpdate2
            if (json.ContainsKey("checkforupdate") && json["checkforupdate"].IsBoolean)
            {
                Checkforupdate = (bool)json["checkforupdate"];
            }

            if (json.ContainsKey("lastchange") && json["lastchange"].IsString)
            {
                // A string without an offset parses with Kind Unspecified, which ToLocalTime
                // treats as UTC and shifts by the machine's offset. At UTC+2 the stored hour is
                // two later than the text.
                Lastchange = DateTime.Parse(json["lastchange"].ToString()).ToLocalTime();
            }

            if (json.ContainsKey("bridge") && json["bridge"].IsObject)
            {
                if (json["bridge"].ContainsKey("state") && json["bridge"]["state"].IsString)
                {
                    Bridgestate = json["bridge"]["state"].ToString();
                }

                if (json["bridge"].ContainsKey("lastinstall") && json["bridge"]["lastinstall"].IsString)
                {
                    Bridgelastinstall = DateTime.Parse(json["bridge"]["lastinstall"].ToString()).ToLocalTime();
                }
            }

            if (json.ContainsKey("state") && json["state"].IsString)
            {
                State = json["state"].ToString();
            }

            if (json.ContainsKey("autoinstall") && json["autoinstall"].IsObject)
            {
                if (json["autoinstall"].ContainsKey("updatetime") && json["autoinstall"]["updatetime"].IsString)
                {
                    Autoinstallupdatetime = json["autoinstall"]["updatetime"].ToString();
                }

                if (json["autoinstall"].ContainsKey("on") && json["autoinstall"]["on"].IsBoolean)
                {
                    Autoinstallon = (bool)json["autoinstall"]["on"];
                }
            }
        }

        public override string ToString()
        {
            return string.Concat("Updates: Check-", Checkforupdate.ToString(), " LatestCheck-", Lastchange, " Updates-", Bridgestate, " Installed-", Bridgelastinstall, " State-", State, " AutoTime-", Autoinstallupdatetime, " AutoOn-", Autoinstallon.ToString());
        }

        /// <summary>
        /// Each of the seven values is checked on its own, so one reply can raise up to seven
        /// ConfigUpdateEvents, each carrying the new value.
        /// </summary>
        public override void SetUpdate(JsonData json)
        {
            if (json.ContainsKey("checkforupdate") && json["checkforupdate"].IsBoolean)
            {
                if (Checkforupdate != (bool)json["checkforupdate"])
                {
                    Checkforupdate = (bool)json["checkforupdate"];
                    NotifyClient<ConfigUpdateEvent>(Checkforupdate);
                }
            }

            if (json.ContainsKey("lastchange") && json["lastchange"].IsString)
            {
                // ToLocalTime is applied as in ComplexInit before comparing, so an unchanged
                // string gives equal ticks and raises nothing. Comparing the raw parse with the
                // stored local value would differ by the offset.
                if (Lastchange != DateTime.Parse(json["lastchange"].ToString()).ToLocalTime())
                {
                    Lastchange = DateTime.Parse(json["lastchange"].ToString()).ToLocalTime();
                    NotifyClient<ConfigUpdateEvent>(Lastchange);
                }
            }

            // bridge.state and bridge.lastinstall are tested and notified separately, so a change
            // in one raises no event for the other.
            if (json.ContainsKey("bridge") && json["bridge"].ContainsKey("state") && json["bridge"]["state"].IsString)
            {
                if (Bridgestate != json["bridge"]["state"].ToString())
                {
                    Bridgestate = json["bridge"]["state"].ToString();
                    NotifyClient<ConfigUpdateEvent>(Bridgestate);
                }
            }

            if (json.ContainsKey("bridge") && json["bridge"].ContainsKey("lastinstall") && json["bridge"]["lastinstall"].IsString)
            {
                if (Bridgelastinstall != DateTime.Parse(json["bridge"]["lastinstall"].ToString()).ToLocalTime())
                {
                    Bridgelastinstall = DateTime.Parse(json["bridge"]["lastinstall"].ToString()).ToLocalTime();
                    NotifyClient<ConfigUpdateEvent>(Bridgelastinstall);
                }
            }

            if (json.ContainsKey("state") && json["state"].IsString)
            {
                if (State != json["state"].ToString())
                {
                    State = json["state"].ToString();
                    NotifyClient<ConfigUpdateEvent>(State);
                }
            }

            // Autoinstallupdatetime is kept as the raw string with no time parsing, so any
            // differing text counts as a new value.
            if ((json.ContainsKey("autoinstall") && json["autoinstall"].ContainsKey("updatetime") && json["autoinstall"]["updatetime"].IsString))
            {
                if (Autoinstallupdatetime != json["autoinstall"]["updatetime"].ToString())
                {
                    Autoinstallupdatetime = json["autoinstall"]["updatetime"].ToString();
                    NotifyClient<ConfigUpdateEvent>(Autoinstallupdatetime);
                }
            }

            if (json.ContainsKey("autoinstall") && json["autoinstall"].ContainsKey("on") && json["autoinstall"]["on"].IsBoolean)
            {
                if (Autoinstallon != (bool)json["autoinstall"]["on"])
                {
                    Autoinstallon = (bool)json["autoinstall"]["on"];
                    NotifyClient<ConfigUpdateEvent>(Autoinstallon);
                }
            }
        }
    }
}
