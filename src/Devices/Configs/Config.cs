/*
 * Holds a bridge's configuration as read from one JSON reply and keeps it current. The constructor
 * passes the reply to the base, then ComplexInit copies each recognised key into a field. It also
 * builds SwUpdate, Portalstate and one Whitelist per whitelist key as child objects, whose Update
 * events are handled by NotifyClientChildren. Writable properties send a one-key dictionary
 * through SetConfig and change the local copy only when that call returns true. Later replies go
 * to SetUpdate, which overwrites and notifies per field only on a difference and hands nested
 * objects to the children made at construction.
 */
using PeltaZo.IoT.Hue.Events;
using PeltaZo.IoT.Hue.Interfaces;
using PeltaZo.IoT.Hue.lib;
using LitJson;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PeltaZo.IoT.Hue.Devices.Configs
{
    /// <summary>
    /// Properties with public setters go through the bridge. The read-only ones, such as
    /// Apiversion, Mac and Bridgeid, change only through ComplexInit or SetUpdate.
    /// </summary>
    public class Config : AConfig
    {
        /// <summary>
        /// ComplexInit and SetUpdate write this backing field directly rather than through the
        /// setter, so values that came from the bridge never reach SetConfig and are not written
        /// back.
        /// </summary>
        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                // SetConfig gets a one-entry dictionary keyed by the bridge's field name. Only a
                // true result stores the value and raises ConfigUpdateEvent, so after a failed
                // write the getter keeps returning the old name.
                if (SetConfig(new Dictionary<string, object>() { { "name", value } }))
                {
                    _name = value;
                    NotifyClient<ConfigUpdateEvent>(value);
                }
            }
        }

        private bool _linkbutton;
        public bool Linkbutton
        {
            get
            {
                return _linkbutton;
            }

            set
            {
                if (SetConfig(new Dictionary<string, object>() { { "linkbutton", value } }))
                {
                    _linkbutton = value;
                    NotifyClient<ConfigUpdateEvent>(value);
                }
            }
        }

        private string _ipaddress;
        public string Ipaddress
        {
            get
            {
                return _ipaddress;
            }

            set
            {
                // Each network field (ipaddress, netmask, gateway, dhcp) is written on its own.
                // Changing several makes one SetConfig call each, and if a later one fails, the
                // earlier ones stay applied locally.
                if (SetConfig(new Dictionary<string, object>() { { "ipaddress", value } }))
                {
                    _ipaddress = value;
                    NotifyClient<ConfigUpdateEvent>(value);
                }
            }
        }

        private string _netmask;
        public string Netmask
        {
            get
            {
                return _netmask;
            }

            set
            {
                if (SetConfig(new Dictionary<string, object>() { { "netmask", value } }))
                {
                    _netmask = value;
                    NotifyClient<ConfigUpdateEvent>(value);
                }
            }
        }

        private string _gateway;
        public string Gateway
        {
            get
            {
                return _gateway;
            }

            set
            {
                if (SetConfig(new Dictionary<string, object>() { { "gateway", value } }))
                {
                    _gateway = value;
                    NotifyClient<ConfigUpdateEvent>(value);
                }
            }
        }

        private bool _dhcp;
        public bool Dhcp
        {
            get
            {
                return _dhcp;
            }

            set
            {
                if (SetConfig(new Dictionary<string, object>() { { "dhcp", value } }))
                {
                    _dhcp = value;
                    NotifyClient<ConfigUpdateEvent>(value);
                }
            }
        }

        private DateTime _utc;
        public DateTime Utc
        {
            get
            {
                return _utc;
            }

            set
            {
                // The key here is upper-case "UTC", unlike the lower-case keys of the other
                // fields, and it matches the key ComplexInit and SetUpdate read. The DateTime is
                // handed to SetConfig as is, and its formatting is left to that call.
                if (SetConfig(new Dictionary<string, object>() { { "UTC", value } }))
                {
                    _utc = value;
                    NotifyClient<ConfigUpdateEvent>(value);
                }
            }
        }

        private string _timezone;
        public string Timezone
        {
            get
            {
                return _timezone;
            }

            set
            {
                if (SetConfig(new Dictionary<string, object>() { { "timezone", value } }))
                {
                    _timezone = value;
                    NotifyClient<ConfigUpdateEvent>(value);
                }
            }
        }

        /// <summary>
        /// These properties have private setters, so their values come only from bridge replies and
        /// nothing in this class sends them to the bridge.
        /// </summary>
        public string Apiversion { get; private set; }

        public string Swversion { get; private set; }

        public string Mac { get; private set; }

        private byte _zigbeechannel;
        public byte Zigbeechannel
        {
            get
            {
                return _zigbeechannel;
            }

            set
            {
                if (SetConfig(new Dictionary<string, object>() { { "zigbeechannel", value } }))
                {
                    _zigbeechannel = value;
                    NotifyClient<ConfigUpdateEvent>(value);
                }
            }
        }

        public bool Portalservices { get; private set; }

        public DateTime Localtime { get; private set; }

        public string Modelid { get; private set; }

        public string Bridgeid { get; private set; }

        public string Replacesbridgeid { get; private set; }

        public bool Factorynew { get; private set; }

        public string Datastoreversion { get; private set; }

        public string Starterkitid { get; private set; }

        /// <summary>
        /// Built only by ComplexInit from a "swupdate2" object, so it is null when the first reply
        /// had none.
        /// </summary>
        public SwUpdate SwUpdate2 { get; private set; }

        /// <summary>
        /// Like SwUpdate2, it is made only at construction, so a null here stays null.
        /// </summary>
        public Portalstate Portalstate { get; private set; }

        /// <summary>
        /// This stays null when the reply has no "whitelist" object. ToString then shows no user
        /// count, and SetUpdate refreshes no entry.
        /// </summary>
        public ReadOnlyDictionary<string, Whitelist> Whitelist { get; private set; }

        /// <summary>
        /// ComplexInit runs after the base constructor has received the same json, http and polling
        /// values, and it builds child objects with the base's http and Polling.
        /// </summary>
        public Config(JsonData json, HttpConnection http, bool polling) : base(json, http, polling)
        {
            ComplexInit(json);
        }

        /// <summary>
        /// Each key is read only when it is present and has the expected JSON type. A missing or
        /// mistyped key leaves the field at its default (null, false, DateTime.MinValue or 0)
        /// instead of throwing.
        /// </summary>
        private void ComplexInit(JsonData json)
        {
            if (json.ContainsKey("name") && json["name"].IsString)
            {
                _name = json["name"].ToString();
            }

            if (json.ContainsKey("apiversion") && json["apiversion"].IsString)
            {
                Apiversion = json["apiversion"].ToString();
            }

            if (json.ContainsKey("swversion") && json["swversion"].IsString)
            {
                Swversion = json["swversion"].ToString();
            }

            if (json.ContainsKey("linkbutton") && json["linkbutton"].IsBoolean)
            {
                _linkbutton = (bool)json["linkbutton"];
            }

            if (json.ContainsKey("ipaddress") && json["ipaddress"].IsString)
            {
                _ipaddress = json["ipaddress"].ToString();
            }

            if (json.ContainsKey("mac") && json["mac"].IsString)
            {
                Mac = json["mac"].ToString();
            }

            if (json.ContainsKey("netmask") && json["netmask"].IsString)
            {
                _netmask = json["netmask"].ToString();
            }

            if (json.ContainsKey("gateway") && json["gateway"].IsString)
            {
                _gateway = json["gateway"].ToString();
            }

            if (json.ContainsKey("dhcp") && json["dhcp"].IsBoolean)
            {
                _dhcp = (bool)json["dhcp"];
            }

            if (json.ContainsKey("portalservices") && json["portalservices"].IsBoolean)
            {
                Portalservices = (bool)json["portalservices"];
            }

            // DateTime.Parse reads the text with the current culture, and text it can't read
            // throws FormatException and ends construction. No ToLocalTime conversion is applied
            // here, so the value keeps whatever Kind Parse gives it.
            if (json.ContainsKey("UTC") && json["UTC"].IsString)
            {
                _utc = DateTime.Parse(json["UTC"].ToString());
            }

            if (json.ContainsKey("localtime") && json["localtime"].IsString)
            {
                Localtime = DateTime.Parse(json["localtime"].ToString());
            }

            if (json.ContainsKey("timezone") && json["timezone"].IsString)
            {
                _timezone = json["timezone"].ToString();
            }

            // IsInt checks for a JSON integer, and the int is then narrowed to byte. In an
            // unchecked context a value above 255 keeps only its low 8 bits, so 300 becomes 44.
            if (json.ContainsKey("zigbeechannel") && json["zigbeechannel"].IsInt)
            {
                _zigbeechannel = (byte)((int)json["zigbeechannel"]);
            }

            if (json.ContainsKey("modelid") && json["modelid"].IsString)
            {
                Modelid = json["modelid"].ToString();
            }

            if (json.ContainsKey("bridgeid") && json["bridgeid"].IsString)
            {
                Bridgeid = json["bridgeid"].ToString();
            }

            // The extra null test covers the case where the indexer yields null for this key. Such
            // a value is skipped instead of reaching .IsString on a null reference, which would
            // throw.
            if (json.ContainsKey("replacesbridgeid") && json["replacesbridgeid"] != null && json["replacesbridgeid"].IsString)
            {
                Replacesbridgeid = json["replacesbridgeid"].ToString();
            }

            if (json.ContainsKey("factorynew") && json["factorynew"].IsBoolean)
            {
                Factorynew = (bool)json["factorynew"];
            }

            if (json.ContainsKey("datastoreversion") && json["datastoreversion"].IsString)
            {
                Datastoreversion = json["datastoreversion"].ToString();
            }

            if (json.ContainsKey("starterkitid") && json["starterkitid"].IsString)
            {
                Starterkitid = json["starterkitid"].ToString();
            }

            if (json.ContainsKey("swupdate2") && json["swupdate2"].IsObject)
            {
                // The child gets the base's http and Polling, and its Update event is handled by
                // NotifyClientChildren, the same wiring used for Portalstate and each Whitelist
                // entry below.
                SwUpdate2 = new SwUpdate(json["swupdate2"], http, Polling);
                SwUpdate2.Update += NotifyClientChildren;
            }

            if (json.ContainsKey("whitelist") && json["whitelist"].IsObject)
            {
                CreateWhitelist(json["whitelist"]);
            }

            if (json.ContainsKey("portalstate") && json["portalstate"].IsObject)
            {
                Portalstate = new Portalstate(json["portalstate"], http, Polling);
                Portalstate.Update += NotifyClientChildren;
            }
        }

        /// <summary>
        /// Builds one Whitelist per key of the object, passing the key wrapped in a one-item tuple
        /// as its identifier. The local dictionary is wrapped read-only and no other reference to
        /// it is kept, so the set of users can't change after this call.
        /// </summary>
        private void CreateWhitelist(JsonData json)
        {
            Dictionary<string, Whitelist> entries = new Dictionary<string, Whitelist>();
            foreach (string key in json.Keys)
            {
                Whitelist wl = new Whitelist(json[key], new Tuple<string>(key), http,
                    Polling);
                wl.Update += NotifyClientChildren;
                entries.Add(key, wl);
            }

            Whitelist = new ReadOnlyDictionary<string, Whitelist>(entries);
        }

        public override string ToString()
        {
            // The user count is left empty when the reply had no whitelist object.
            return string.Concat("Config: ", Name, " Ip-", Ipaddress, " DHCP-", Dhcp.ToString(), " Time-", Localtime, " User-", Whitelist?.Count);
        }

        /// <summary>
        /// Compares each recognised key with the stored value. Only on a difference does it write
        /// the backing field or private setter directly and raise one ConfigUpdateEvent carrying
        /// the new value, so a reply repeating current values raises nothing. Keys absent from the
        /// reply keep their old values, so a partial reply changes only what it names.
        /// </summary>
        public override void SetUpdate(JsonData json)
        {
            if (json.ContainsKey("name") && json["name"].IsString)
            {
                if (Name != json["name"].ToString())
                {
                    _name = json["name"].ToString();
                    NotifyClient<ConfigUpdateEvent>(Name);
                }
            }

            if (json.ContainsKey("apiversion") && json["apiversion"].IsString)
            {
                if (Apiversion != json["apiversion"].ToString())
                {
                    Apiversion = json["apiversion"].ToString();
                    NotifyClient<ConfigUpdateEvent>(Apiversion);
                }
            }

            if (json.ContainsKey("swversion") && json["swversion"].IsString)
            {
                if (Swversion != json["swversion"].ToString())
                {
                    Swversion = json["swversion"].ToString();
                    NotifyClient<ConfigUpdateEvent>(Swversion);
                }
            }

            if (json.ContainsKey("linkbutton") && json["linkbutton"].IsBoolean)
            {
                if (Linkbutton != (bool)json["linkbutton"])
                {
                    _linkbutton = (bool)json["linkbutton"];
                    NotifyClient<ConfigUpdateEvent>(Linkbutton);
                }
            }

            if (json.ContainsKey("ipaddress") && json["ipaddress"].IsString)
            {
                if (Ipaddress != json["ipaddress"].ToString())
                {
                    _ipaddress = json["ipaddress"].ToString();
                    NotifyClient<ConfigUpdateEvent>(Ipaddress);
                }
            }

            if (json.ContainsKey("mac") && json["mac"].IsString)
            {
                if (Mac != json["mac"].ToString())
                {
                    Mac = json["mac"].ToString();
                    NotifyClient<ConfigUpdateEvent>(Mac);
                }
            }

            if (json.ContainsKey("netmask") && json["netmask"].IsString)
            {
                if (Netmask != json["netmask"].ToString())
                {
                    _netmask = json["netmask"].ToString();
                    NotifyClient<ConfigUpdateEvent>(Netmask);
                }
            }

            if (json.ContainsKey("gateway") && json["gateway"].IsString)
            {
                if (Gateway != json["gateway"].ToString())
                {
                    _gateway = json["gateway"].ToString();
                    NotifyClient<ConfigUpdateEvent>(Gateway);
                }
            }

            if (json.ContainsKey("dhcp") && json["dhcp"].IsBoolean)
            {
                if (Dhcp != (bool)json["dhcp"])
                {
                    _dhcp = (bool)json["dhcp"];
                    NotifyClient<ConfigUpdateEvent>(Dhcp);
                }
            }

            if (json.ContainsKey("portalservices") && json["portalservices"].IsBoolean)
            {
                if (Portalservices != (bool)json["portalservices"])
                {
                    Portalservices = (bool)json["portalservices"];
                    NotifyClient<ConfigUpdateEvent>(Portalservices);
                }
            }

            if (json.ContainsKey("UTC") && json["UTC"].IsString)
            {
                // The text is parsed the same way as in ComplexInit, so an unchanged string gives
                // an equal value and raises nothing. DateTime equality compares ticks only and
                // ignores Kind.
                if (Utc != DateTime.Parse(json["UTC"].ToString()))
                {
                    _utc = DateTime.Parse(json["UTC"].ToString());
                    NotifyClient<ConfigUpdateEvent>(Utc);
                }
            }

            if (json.ContainsKey("localtime") && json["localtime"].IsString)
            {
                if (Localtime != DateTime.Parse(json["localtime"].ToString()))
                {
                    Localtime = DateTime.Parse(json["localtime"].ToString());
                    NotifyClient<ConfigUpdateEvent>(Localtime);
                }
            }

            if (json.ContainsKey("timezone") && json["timezone"].IsString)
            {
                if (Timezone != json["timezone"].ToString())
                {
                    _timezone = json["timezone"].ToString();
                    NotifyClient<ConfigUpdateEvent>(Timezone);
                }
            }

            if (json.ContainsKey("zigbeechannel") && json["zigbeechannel"].IsInt)
            {
                // The same byte narrowing as in ComplexInit is applied before comparing, so the
                // test matches what would be stored.
                if (Zigbeechannel != (byte)(int)json["zigbeechannel"])
                {
                    _zigbeechannel = (byte)((int)json["zigbeechannel"]);
                    NotifyClient<ConfigUpdateEvent>(Zigbeechannel);
                }
            }

            if (json.ContainsKey("modelid") && json["modelid"].IsString)
            {
                if (Modelid != json["modelid"].ToString())
                {
                    Modelid = json["modelid"].ToString();
                    NotifyClient<ConfigUpdateEvent>(Modelid);
                }
            }

            if (json.ContainsKey("bridgeid") && json["bridgeid"].IsString)
            {
                if (Bridgeid != json["bridgeid"].ToString())
                {
                    Bridgeid = json["bridgeid"].ToString();
                    NotifyClient<ConfigUpdateEvent>(Bridgeid);
                }
            }

            if (json.ContainsKey("replacesbridgeid") && json["replacesbridgeid"] != null && json["replacesbridgeid"].IsString)
            {
                if (Replacesbridgeid != json["replacesbridgeid"].ToString())
                {
                    Replacesbridgeid = json["replacesbridgeid"].ToString();
                    NotifyClient<ConfigUpdateEvent>(Replacesbridgeid);
                }
            }

            if (json.ContainsKey("factorynew") && json["factorynew"].IsBoolean)
            {
                if (Factorynew != (bool)json["factorynew"])
                {
                    Factorynew = (bool)json["factorynew"];
                    NotifyClient<ConfigUpdateEvent>(Factorynew);
                }
            }

            if (json.ContainsKey("datastoreversion") && json["datastoreversion"].IsString)
            {
                if (Datastoreversion != json["datastoreversion"].ToString())
                {
                    Datastoreversion = json["datastoreversion"].ToString();
                    NotifyClient<ConfigUpdateEvent>(Datastoreversion);
                }
            }

            if (json.ContainsKey("starterkitid") && json["starterkitid"].IsString)
            {
                if (Starterkitid != json["starterkitid"].ToString())
                {
                    Starterkitid = json["starterkitid"].ToString();
                    NotifyClient<ConfigUpdateEvent>(Starterkitid);
                }
            }

            if (json.ContainsKey("swupdate2") && json["swupdate2"].IsObject)
            {
                // The null-conditional call drops the data when no SwUpdate2 was built at
                // construction, because this method never creates that child.
                SwUpdate2?.SetUpdate(json["swupdate2"]);
            }

            if (json.ContainsKey("whitelist") && json["whitelist"].IsObject)
            {
                // Only users that existed at construction are refreshed. A key new to this reply
                // is ignored and a user missing from it is kept, so Whitelist holds the set of
                // users seen first.
                foreach (string key in json["whitelist"].Keys)
                {
                    if (Whitelist != null && Whitelist.ContainsKey(key))
                    {
                        Whitelist[key].SetUpdate(json["whitelist"][key]);
                    }
                }
            }

            if (json.ContainsKey("portalstate") && json["portalstate"].IsObject)
            {
                // As with swupdate2, the data is forwarded only to a child that already exists.
                Portalstate?.SetUpdate(json["portalstate"]);
            }
        }
    }
}
