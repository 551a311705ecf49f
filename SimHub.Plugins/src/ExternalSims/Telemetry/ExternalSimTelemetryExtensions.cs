using System;
using SimHub.Plugins.ExternalSims.Fields.StandardFields;
using SimHub.Plugins.ExternalSims.Parser;

namespace SimHub.Plugins.ExternalSims.Telemetry
{
    /// <summary>
    /// Time fields read as seconds, as the standard fields define them.
    /// </summary>
    public static class ExternalSimTelemetryExtensions
    {
        public static TimeSpan? GetNullableTimeSpanFromSeconds(this ExternalSimTelemetry telemetry, StandardFieldType field)
        {
            // A field that is absent gives null.
            var seconds = telemetry.GetValueOrNull<double>(field);
            return seconds.HasValue ? TimeSpan.FromSeconds(seconds.Value) : null;
        }

        public static TimeSpan GetTimeSpanFromSeconds(this ExternalSimTelemetry telemetry, StandardFieldType field)
        {
            // An absent field reads as TimeSpan.Zero, the same as a real zero. Use the nullable
            // form to tell them apart.
            return GetNullableTimeSpanFromSeconds(telemetry, field) ?? TimeSpan.Zero;
        }
    }
}
