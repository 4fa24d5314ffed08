/*
 * Holds the portal connection flags and communication status from the "portalstate" object of a
 * bridge configuration reply. ComplexInit copies each key of the expected type at construction.
 * SetUpdate later overwrites a value and raises a ConfigUpdateEvent only when it differs. Nothing
 * here writes to the bridge; Config builds this object and subscribes to its Update event.
 */
using PeltaZo.IoT.Hue.Events;
using PeltaZo.IoT.Hue.Interfaces;
using PeltaZo.IoT.Hue.lib;
using LitJson;

namespace PeltaZo.IoT.Hue.Devices.Configs
{
    public class Portalstate : AConfig
    {
        public bool Signedon { get; private set; }

        public bool Incoming { get; private set; }

        public bool Outgoing { get; private set; }

        public string Communication { get; private set; }

        public Portalstate(JsonData json, HttpConnection http, bool polling) : base(json, http, polling)
        {
            ComplexInit(json);
        }

        /// <summary>
        /// Missing or mistyped keys leave the defaults: false for the flags and null for
        /// Communication, which string concatenation in ToString prints as empty text.
        /// </summary>
        private void ComplexInit(JsonData json)
        {
            if (json.ContainsKey("signedon") && json["signedon"].IsBoolean)
            {
                Signedon = (bool)json["signedon"];
            }

            if (json.ContainsKey("incoming") && json["incoming"].IsBoolean)
            {
                Incoming = (bool)json["incoming"];
            }

            if (json.ContainsKey("outgoing") && json["outgoing"].IsBoolean)
            {
                Outgoing = (bool)json["outgoing"];
            }

            if (json.ContainsKey("communication") && json["communication"].IsString)
            {
                Communication = json["communication"].ToString();
            }
        }

        public override string ToString()
        {
            return "Portalstate: On-" + Signedon.ToString() + " In-" + Incoming.ToString() + " Out-" + Outgoing.ToString() + " Communication-" + Communication;
        }

        /// <summary>
        /// Each changed field raises its own event. A reply that flips both incoming and outgoing
        /// raises two ConfigUpdateEvents, in the order signedon, incoming, outgoing, communication.
        /// </summary>
        public override void SetUpdate(JsonData json)
        {
            if (json.ContainsKey("signedon") && json["signedon"].IsBoolean)
            {
                if (Signedon != (bool)json["signedon"])
                {
                    Signedon = (bool)json["signedon"];
                    NotifyClient<ConfigUpdateEvent>(Signedon);
                }
            }

            if (json.ContainsKey("incoming") && json["incoming"].IsBoolean)
            {
                if (Incoming != (bool)json["incoming"])
                {
                    Incoming = (bool)json["incoming"];
                    NotifyClient<ConfigUpdateEvent>(Incoming);
                }
            }

            if (json.ContainsKey("outgoing") && json["outgoing"].IsBoolean)
            {
                if (Outgoing != (bool)json["outgoing"])
                {
                    Outgoing = (bool)json["outgoing"];
                    NotifyClient<ConfigUpdateEvent>(Outgoing);
                }
            }

            if (json.ContainsKey("communication") && json["communication"].IsString)
            {
                if (Communication != json["communication"].ToString())
                {
                    Communication = json["communication"].ToString();
                    NotifyClient<ConfigUpdateEvent>(Communication);
                }
            }
        }
    }
}
