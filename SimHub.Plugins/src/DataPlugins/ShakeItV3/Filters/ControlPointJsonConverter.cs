using System;
using System.Globalization;
using Newtonsoft.Json;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Filters
{
    /// <summary>
    /// Writes a spline control point as a compact "X;Y" string, the form the response curves of
    /// GenericResponseFilters are saved in too; the point's filter is set again after loading.
    /// </summary>
    public class ControlPointJsonConverter : JsonConverter<ControlPoint>
    {
        public override void WriteJson(JsonWriter writer, ControlPoint value, JsonSerializer serializer)
        {
            writer.WriteValue(value.X.ToString(CultureInfo.InvariantCulture) + ";" + value.Y.ToString(CultureInfo.InvariantCulture));
        }

        public override ControlPoint ReadJson(JsonReader reader, Type objectType, ControlPoint existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var parts = ((string)reader.Value).Split(';');
            return new ControlPoint(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        }
    }
}
