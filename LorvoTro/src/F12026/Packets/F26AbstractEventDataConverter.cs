/*
 * Reads event history entries back from JSON, picking the concrete payload type from each entry's
 * m_eventStringCode so that deserializing the EventData base yields typed events. Reading only:
 * CanWrite is false, so writing falls back to the serializer's default handling.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LorvoTro.F12026.Packets
{
    public class F26AbstractEventDataConverter : JsonConverter
    {
        /// <summary>
        /// Codes absent from this map, such as session start, DRS enabled or red flag, have no
        /// payload type and deserialize as a plain EventData&lt;PacketHeader&gt;.
        /// </summary>
        private static readonly Dictionary<string, Type> EventTypeMap = new Dictionary<string, Type>
        {
            { StructConstants.cs_fastestLapEventCode, typeof(EventData<EventFastestLap, PacketHeader>) },
            { StructConstants.cs_retirementEventCode, typeof(EventData<EventRetirement, PacketHeader>) },
            { StructConstants.cs_teamMateInPitsEventCode, typeof(EventData<EventTeamMateInPits, PacketHeader>) },
            { StructConstants.cs_raceWinnerEventCode, typeof(EventData<EventRaceWinner, PacketHeader>) },
            { StructConstants.cs_penaltyEventCode, typeof(EventData<EventPenalty, PacketHeader>) },
            { StructConstants.cs_overtakeEventCode, typeof(EventData<EventOvertake, PacketHeader>) },
            { (StructConstants.cs_startLightsEventCode), typeof(EventData<EventStartLights, PacketHeader>) },
            { (StructConstants.cs_speedTrapEventCode), typeof(EventData<EventSpeedTrap, PacketHeader>) },
            { (StructConstants.cs_buttonStatusEventCode), typeof(EventData<EventButtons, PacketHeader>) },
            { (StructConstants.cs_safetyCarEventCode), typeof(EventData<EventSafetyCar, PacketHeader>) },
            { (StructConstants.cs_drsDisabledEventCode), typeof(EventData<EventDRSDisabled, PacketHeader>) },
            { (StructConstants.cs_driveThroughServedEventCode), typeof(EventData<EventDriveThroughPenaltyServed, PacketHeader>) },
            { (StructConstants.cs_stopGoServedEventCode), typeof(EventData<EventStopGoPenaltyServed, PacketHeader>) },
            { (StructConstants.cs_flashbackEventCode), typeof(EventData<EventFlashback, PacketHeader>) },
            { (StructConstants.cs_collisionEventCode), typeof(EventData<EventCollision, PacketHeader>) },
        };

        /// <summary>
        /// Matches only the exact EventData type, not its generic subclasses, so it applies where
        /// EventData is the declared type and not to members already typed as a subclass.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(EventData); // applies to the parent class
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject item = JObject.Load(reader);
            // A missing or null code becomes the empty string, which matches no key and so yields
            // the generic event; a code of PENA instead yields EventData<EventPenalty,
            // PacketHeader>.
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
        public override bool CanWrite => false;
        /// <summary>
        /// Not called by the serializer while CanWrite is false.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
