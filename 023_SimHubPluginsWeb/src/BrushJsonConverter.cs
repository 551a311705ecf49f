using System;
using System.Windows.Media;
using Newtonsoft.Json;

namespace SimHub.Plugins.Web
{
    /// <summary>
    /// Writes a solid brush as its color text ("#AARRGGBB") and reads it back; other brushes are
    /// written as null. Written for BrushWrapper.Color, its only user.
    /// </summary>
    public class BrushJsonConverter : JsonConverter<Brush>
    {
        public override void WriteJson(JsonWriter writer, Brush value, JsonSerializer serializer)
        {
            writer.WriteValue((value as SolidColorBrush)?.Color.ToString());
        }

        public override Brush ReadJson(JsonReader reader, Type objectType, Brush existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var text = reader.Value as string;
            return string.IsNullOrEmpty(text) ? null : new SolidColorBrush((Color)ColorConverter.ConvertFromString(text));
        }
    }
}
