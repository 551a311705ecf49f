/*
 * Reads a JSON event packet into a concrete generic EventData type chosen by its
 * "m_eventStringCode" property, then fills that instance with the serializer's normal member
 * mapping. The whole object is buffered first so the code can be read before the target exists.
 */
namespace LorvoTro.F12024.Packets;

using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class F24AbstractEventDataConverter : JsonConverter
{
    public override bool CanConvert(System.Type objectType)
    {
        // Matches only the exact EventData type, not the generic types built below.
        return objectType == typeof(EventData);
    }

    public override object? ReadJson(JsonReader reader, System.Type objectType, object? existingValue, JsonSerializer serializer)
    {
        JObject jsonObject = JObject.Load(reader);
        string? eventStringCode = jsonObject["m_eventStringCode"]?.Value<string>();

        // This is the fallback when the code is missing, null or unlisted. For example, "XXXX"
        // yields EventData<PacketHeader>.
        System.Type targetType = typeof(EventData<PacketHeader>);

        switch (eventStringCode)
        {
            case "FTLP":
                targetType = typeof(EventData<EventFastestLap, PacketHeader>);
                break;
            case "RTMT":
                targetType = typeof(EventData<EventRetirement, PacketHeader>);
                break;
            case "TMPT":
                targetType = typeof(EventData<EventTeamMateInPits, PacketHeader>);
                break;
            case "RCWN":
                targetType = typeof(EventData<EventRaceWinner, PacketHeader>);
                break;
            case "PENA":
                targetType = typeof(EventData<EventPenalty, PacketHeader>);
                break;
            case "OVTK":
                targetType = typeof(EventData<EventOvertake, PacketHeader>);
                break;
            case "STLG":
                targetType = typeof(EventData<EventStartLIghts, PacketHeader>);
                break;
            case "SPTP":
                targetType = typeof(EventData<EventSpeedTrap, PacketHeader>);
                break;
            case "BUTN":
                targetType = typeof(EventData<EventButtons, PacketHeader>);
                break;
            case "SCAR":
                targetType = typeof(EventData<EventSafetyCar, PacketHeader>);
                break;
        }

        // Each target type needs a parameterless constructor, or Activator throws.
        var target = Activator.CreateInstance(targetType);

        // JObject.Load already consumed the original reader, so a fresh reader over the buffered
        // object is required.
        serializer.Populate(jsonObject.CreateReader(), target);
        return target;
    }

    public override bool CanWrite => false;

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}
