using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LorvoTro.F12025.Packets
{
    /// <summary>
    /// Rebuilds typed event history from JSON by choosing the concrete EventData type from
    /// m_eventStringCode.
    /// </summary>
    public class F25AbstractEventDataConverter : JsonConverter
    {
        /// <summary>
        /// Codes missing here, such as DRS enabled or red flag, fall back to the untyped
        /// EventData&lt;PacketHeader&gt;.
        /// </summary>
        private static readonly Dictionary<string, Type> EventTypeMap = new Dictionary<string, Type>
        {
            { "FTLP", typeof(EventData<EventFastestLap, PacketHeader>) },
            { "RTMT", typeof(EventData<EventRetirement, PacketHeader>) },
            { "TMPT", typeof(EventData<EventTeamMateInPits, PacketHeader>) },
            { "RCWN", typeof(EventData<EventRaceWinner, PacketHeader>) },
            { "PENA", typeof(EventData<EventPenalty, PacketHeader>) },
            { "OVTK", typeof(EventData<EventOvertake, PacketHeader>) },
            { "STLG", typeof(EventData<EventStartLights, PacketHeader>) },
            { "SPTP", typeof(EventData<EventSpeedTrap, PacketHeader>) },
            { "BUTN", typeof(EventData<EventButtons, PacketHeader>) },
            { "SCAR", typeof(EventData<EventSafetyCar, PacketHeader>) },
            { "DRSD", typeof(EventData<EventDRSDisabled, PacketHeader>) },
            { "DTSV", typeof(EventData<EventDriveThroughPenaltyServed, PacketHeader>) },
            { "SGSV", typeof(EventData<EventStopGoPenaltyServed, PacketHeader>) },
            { "FLBK", typeof(EventData<EventFlashback, PacketHeader>) },
            { "COLL", typeof(EventData<EventCollision, PacketHeader>) },
        };

        public override bool CanConvert(Type objectType)
        {
            // Only matches the EventData type itself, so the concrete types created in ReadJson
            // are populated normally and do not recurse into this converter.
            return objectType == typeof(EventData); // applies to the parent class
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject item = JObject.Load(reader);
            // A missing or null code becomes an empty string, which matches no entry and takes the
            // fallback type.
            string eventCode = item["m_eventStringCode"]?.Value<string>() ?? "";

            if (!EventTypeMap.TryGetValue(eventCode, out Type targetType))
            {
                targetType = typeof(EventData<PacketHeader>);
            }

            // create instance of actual target type instead of the abstract class
            object target = Activator.CreateInstance(targetType);

            // populate the packet with properties from the text
            serializer.Populate(item.CreateReader(), target);

            return target;
        }
        /// <summary>
        /// Read only; writing uses default serialization, so WriteJson is never called.
        /// </summary>
        public override bool CanWrite => false;
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
