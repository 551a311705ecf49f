/*
 * Holds one decoded telemetry frame: a header, values keyed by standard field type, and custom
 * values keyed by name compared ordinally. The typed getters look a field up and cast it to
 * Field<T>. An absent field yields a default, but a field stored with a different type throws
 * InvalidCastException. GetValues publishes every entry as an exposable property whose getter
 * reads the dictionary again each time it is called.
 */
using System;
using System.Collections.Generic;
using GameReaderCommon;
using SimHub.Plugins.ExternalSims.Fields.StandardFields;
using SimHub.Plugins.SettingsBuilderModule;
using TaltaZa.Extensions;
using SimHub.Plugins.ExternalSims.Fields;
using Newtonsoft.Json;

namespace SimHub.Plugins.ExternalSims.Parser
{
    public class ExternalSimTelemetry : IExposable
    {
        public TelemetryHeader Header { get; set; }

        public Dictionary<StandardFieldType, IField> Telemetry { get; } = new Dictionary<StandardFieldType, IField>();

        public Dictionary<string, IField> CustomFields { get; } = new Dictionary<string, IField>(System.StringComparer.Ordinal);

        public T GetValueOrDefault<T>(StandardFieldType field, T defaultValue = default(T))
        {
            if (Telemetry.TryGetValue(field, out var f))
            {
                // The cast needs the exact T, with no numeric conversion, so a Field<float> read
                // as double throws.
                var typedField = f as Field<T>;
                if (typedField is null)
                {
                    throw new InvalidCastException($"Field {field} is not of type {typeof(T).Name}");
                }

                return typedField.TypedValue;
            }

            return defaultValue;

        }

        public string GetStringOrDefault(StandardFieldType field, string defaultValue = null)
        {
            if (Telemetry.TryGetValue(field, out var f))
            {
                if (f is Field<string> typedField)
                {
                    var value = typedField.TypedValue;
                    // Null, empty or whitespace-only text counts as missing; "  " returns
                    // defaultValue.
                    return (string.IsNullOrWhiteSpace(value))? defaultValue :value;
                }

                throw new InvalidCastException($"Field {field} is not of type string");
            }

            return defaultValue;
        }

        /// <summary>
        /// Unlike GetValueOrDefault, an absent field gives null, so callers can tell a missing
        /// value from a real zero.
        /// </summary>
        public T? GetValueOrNull<T>(StandardFieldType field) where T : struct
        {
            if (Telemetry.TryGetValue(field, out var f))
            {
                var typedField = f as Field<T>;
                if (typedField is null)
                {
                    throw new InvalidCastException($"Field {field} is not of type {typeof(T).Name}");
                }

                return typedField.TypedValue;
            }

            return null;

        }

        public TimeSpan? GetNullableTimeSpanFromDouble(StandardFieldType field)
        {
            if (Telemetry.TryGetValue(field, out var f))
            {
                var typedField = f as Field<double>;
                if (typedField is null)
                {
                    throw new InvalidCastException($"Field {field} is not of type {typeof(double).Name}");
                }

                // The stored double is taken as milliseconds, so 1500.0 becomes 1.5 seconds;
                // values beyond TimeSpan's range make TimeSpan.FromMilliseconds throw.
                return TimeSpan.FromMilliseconds(typedField.TypedValue);
            }

            return null;

        }

        public TimeSpan GetTimeSpanFromDouble(StandardFieldType field)
        {
            if (Telemetry.TryGetValue(field, out var f))
            {
                var typedField = f as Field<double>;
                if (typedField is null)
                {
                    throw new InvalidCastException($"Field {field} is not of type {typeof(double).Name}");
                }

                return TimeSpan.FromMilliseconds(typedField.TypedValue);
            }

            // A missing field looks the same as a real zero duration here; use
            // GetNullableTimeSpanFromDouble to tell them apart.
            return TimeSpan.Zero;

        }

        /// <summary>
        /// Get value or declare it exposable
        /// </summary>
        public IEnumerable<ExposableObject> GetValues()
        {
            // Each getter takes the telemetry object at read time and yields null if it is given
            // anything else.
            yield return new ExposableObject("Header", o => (o as ExternalSimTelemetry)?.Header);
            foreach (var f in Telemetry)
            {
                // The key is copied into a local so each lambda captures its own key. The list of
                // names is fixed when GetValues is enumerated, so fields added later appear only
                // after enumerating again.
                var fieldKey = f.Key;
                yield return new ExposableObject(fieldKey.ToString(), o => (o as ExternalSimTelemetry)?.Telemetry?.GetValueOrDefault(fieldKey)?.Value);
            }
            foreach (var f in CustomFields)
            {
                var fieldKey = f.Key;
                // The "Custom_" prefix keeps custom names apart from standard ones; a custom
                // "Speed" is exposed as "Custom_Speed".
                yield return new ExposableObject("Custom_" + fieldKey, o => (o as ExternalSimTelemetry)?.CustomFields?.GetValueOrDefault(fieldKey)?.Value);
            }
        }
    }
}
