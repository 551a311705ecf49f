/*
 * Reads JSON into the right EventData subclass by checking the m_eventStringCode property first.
 * ReadJson loads the whole object and maps the code to a generic EventData type that carries the
 * matching F1 2023 payload. It then creates an instance and lets the serializer fill it. Writing
 * is left to the default serializer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace LorvoTro.F12023.Packets
{
    public class F23AbstractEventDataConverter : JsonConverter
    {
        /// <summary>
        /// Applies only where the declared type is exactly EventData, such as elements of a
        /// List&lt;EventData&gt;; the concrete types created below do not match it.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(EventData));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jsonObject = JObject.Load(reader);

            // This is null when the property is missing or null. That case, like DRSE, DRSD, RDFL
            // or any unlisted code, keeps the bare EventData<PacketHeader> type.
            string key = jsonObject["m_eventStringCode"]?.Value<string>();

            var type = typeof(EventData<Packets.PacketHeader>);

            switch (key)
            {
                case "FTLP":
                    type = typeof(EventData<Packets.EventFastestLap, Packets.PacketHeader>);
                    break;
                case "RTMT":
                    type = typeof(EventData<Packets.EventRetirement, Packets.PacketHeader>);
                    break;
                case "TMPT":
                    type = typeof(EventData<Packets.EventTeamMateInPits, Packets.PacketHeader>);
                    break;
                case "RCWN":
                    type = typeof(EventData<Packets.EventRaceWinner, Packets.PacketHeader>);
                    break;
                case "PENA":
                    type = typeof(EventData<Packets.EventPenalty, Packets.PacketHeader>);
                    break;
                case "OVTK":
                    type = typeof(EventData<Packets.EventOvertake, Packets.PacketHeader>);
                    break;
                case "STLG":
                    type = typeof(EventData<Packets.EventStartLIghts, Packets.PacketHeader>);
                    break;
                case "SPTP":
                    type = typeof(EventData<Packets.EventSpeedTrap, Packets.PacketHeader>);
                    break;
                case "BUTN":
                    type = typeof(EventData<Packets.EventButtons, Packets.PacketHeader>);
                    break;
            }

            // Each chosen type needs a public parameterless constructor.
            var eventData = Activator.CreateInstance(type);

            // Populate the event data 
            serializer.Populate(jsonObject.CreateReader(), eventData);

            return eventData;
        }

        /// <summary>
        /// With CanWrite false, the serializer writes events with its default logic and never calls
        /// WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

    }
}
