using Newtonsoft.Json;

namespace GSIReader.DCS.Models
{
    /// <summary>
    /// A vector of the export script: x east, y up, z north in the simulator's axes.
    /// </summary>
    public class AccelerationUnits
    {
        [JsonProperty("x")]
        public double X;
        [JsonProperty("y")]
        public double Y;
        [JsonProperty("z")]
        public double Z;
    }

    /// <summary>
    /// The player's own object; Name is the aircraft type.
    /// </summary>
    public class SelfData
    {
        [JsonProperty("Name")]
        public string Name;
    }

    /// <summary>
    /// Engine state; RPM per engine in percent.
    /// </summary>
    public class EngineInfo
    {
        [JsonProperty("RPM")]
        public EngineSides Rpm;
    }

    /// <summary>
    /// A value per engine of a twin.
    /// </summary>
    public class EngineSides
    {
        [JsonProperty("left")]
        public double Left;
        [JsonProperty("right")]
        public double Right;
    }

    /// <summary>
    /// The stores block of the export; the reader keeps it whole in the raw data.
    /// </summary>
    public class PayloadInfo
    {
    }

    /// <summary>
    /// The horizontal situation indicator block of the export; kept whole in the raw data.
    /// </summary>
    public class ControlPanelHsi
    {
    }

    /// <summary>
    /// The mechanization block (gear, flaps, brakes) of the export; kept whole in the raw data.
    /// </summary>
    public class MechInfo
    {
    }

    /// <summary>
    /// A wingman's position block of the export; kept whole in the raw data.
    /// </summary>
    public class PositionAsMatrix
    {
    }
}
