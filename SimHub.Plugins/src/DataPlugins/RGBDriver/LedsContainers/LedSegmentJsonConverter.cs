/*
 * Stores an LED segment in JSON as one semicolon-separated string holding the count, start value,
 * normal colour, blink flag and blink colour, and reads that string back. A non-value token is
 * instead populated as an ordinary object into the given or a new segment.
 */
using System.Drawing;
using Newtonsoft.Json;
using System;
using System.Globalization;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers
{

    public class LedSegmentJsonConverter : JsonConverter<LedSegment>
    {
        public override void WriteJson(JsonWriter writer, LedSegment value, JsonSerializer serializer)
        {
            // The start value uses invariant culture, so its decimal point stays fixed whatever
            // the machine's locale; the fifth field is empty when blinking is off.
            var val = $"{value.LedCount};{value.StartValue.ToString(CultureInfo.InvariantCulture)};{value.NormalColor.ToHtmlName()};{(value.UseBlinkingColor ? 1 : 0)};{(value.UseBlinkingColor ? value.BlinkingColor.ToHtmlName() : "")}";
            writer.WriteValue(val);
        }

        public override LedSegment ReadJson(JsonReader reader, Type objectType, LedSegment existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (existingValue == null)
            {
                existingValue = new LedSegment();
            }
            if (reader.Value == null)
            {
                serializer.Populate(reader, existingValue);
                return existingValue;
            }

            var val = reader.Value.ToString();
            if (string.IsNullOrEmpty(val))
            {
                return existingValue;
            }

            var values = val.Split(';');
            existingValue.LedCount = int.Parse(values[0]);
            try
            {
                existingValue.StartValue = double.Parse(values[1], CultureInfo.InvariantCulture);
            }
            catch
            {
                // Reached when invariant parsing throws, so a number in the current culture's
                // format still loads.
                existingValue.StartValue = double.Parse(values[1]);
            }
            existingValue.NormalColor = ColorTranslator.FromHtml(values[2]);
            existingValue.UseBlinkingColor = values[3] == "1";
            // BlinkingColor keeps its prior value unless the flag is "1", so an empty fifth field
            // is never parsed.
            if (existingValue.UseBlinkingColor)
            {
                existingValue.BlinkingColor = ColorTranslator.FromHtml(values[4]);
            }

            return existingValue;
        }
    }
}
