/*
 * Wraps one Game snapshot as the bus manager's raw data type.
 */
namespace GSIReader.BusBound
{
    public class BusTelemetry
    {
        public BusGameTelemetry.Game Telemetry { get; set; }
    }
}
