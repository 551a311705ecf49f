/*
 * Stores a DashboardSelection in JSON as just its Dashboard name. Writing emits that string, or
 * null for a null selection. Reading puts the token's value into the existing instance or a new
 * one, so "A" round-trips to a selection whose Dashboard is "A".
 */
using Newtonsoft.Json;
using TaltaZa;
using Newtonsoft.Json.Linq;
using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Converter to deal with json definition of DashboardSelection
    /// </summary>
    public class DashboardSelectionConverter : JsonConverter<DashboardSelection>
    {
        public override void WriteJson(JsonWriter writer, DashboardSelection value, JsonSerializer serializer)
        {
            writer.WriteValue(value?.Dashboard);

        }

        public override DashboardSelection ReadJson(JsonReader reader, Type objectType, DashboardSelection existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var name = (string)reader.Value;
            var result = existingValue ?? new DashboardSelection();
            result.Dashboard = name;
            return result;
        }
    }
}
