using System;
using System.Windows.Media;
using Newtonsoft.Json;

namespace SimHub.Plugins.Web
{
    /// <summary>
    /// Writes a solid brush as its color text ("#AARRGGBB") and reads it back; other brushes are
    /// written as null. Written for BrushWrapper.Color, its only user. Not a JsonConverter&lt;Brush&gt;:
    /// a WPF type in the base type would make Assembly.GetTypes (MVC's controller discovery) fail
    /// where PresentationCore is missing.
    /// </summary>
    public class BrushJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(Brush).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue((value as SolidColorBrush)?.Color.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var text = reader.Value as string;
            return string.IsNullOrEmpty(text) ? null : new SolidColorBrush((Color)ColorConverter.ConvertFromString(text));
        }
    }
}
