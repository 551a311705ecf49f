/*
 * Stores an IPAddress in JSON as its text form and parses that text back when reading; null maps
 * to JSON null both ways.
 */
using Newtonsoft.Json;
using System;
using System.Net;

namespace SimHub.Plugins
{
  internal class IPAddressConverter : JsonConverter
  {
    public override bool CanConvert(Type objectType) => objectType == typeof (IPAddress);

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      writer.WriteValue(value != null ? (object) value.ToString() : null);
    }

    public override object ReadJson(
      JsonReader reader,
      Type objectType,
      object existingValue,
      JsonSerializer serializer)
    {
      // A string that is not a valid address makes IPAddress.Parse throw a FormatException.
      return (string) reader.Value != null ? IPAddress.Parse((string) reader.Value) : null;
    }
  }
}
