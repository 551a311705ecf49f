using System;
using GTR2SharedMemory.GTR2Data;

namespace RenbeLia.GTR2IW
{
    /// <summary>
    /// One GTR2 sample as GTR2IWManager builds it: the three buffers plus the player's entries
    /// taken from them and the interpolated lap time.
    /// </summary>
    public class WrapV2
    {
        public GTR2Telemetry telemetry;
        public GTR2ScoringInfo Data;
        public GTR2Scoring Scoring;
        public GTR2Extended Extended;

        public GTR2VehicleScoring CurrentPlayer { get; set; }
        public GTR2VehicleTelemetry CurrentPlayerTelemetry { get; set; }
        public GTR2ExtendedVehicleScoring CurrentPlayerExtentdedScoring { get; set; }

        public TimeSpan TimeInterpolation { get; set; }
    }
}
