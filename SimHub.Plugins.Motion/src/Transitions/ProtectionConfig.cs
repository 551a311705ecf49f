namespace SimHub.Plugins.Motion.Transitions
{
    /// <summary>
    /// Per-axis protection limits. MinProtectionTimeSec defaults to 0.1 s and every other limit
    /// defaults to zero.
    /// </summary>
    public class ProtectionConfig
    {
        // threshold to consider the motor entering protection
        public double MaxSpeedPerSec { get; set; }

        public double MaxAccelPerSec2 { get; set; }

        // protection duration in seconds
        public double MinProtectionTimeSec { get; set; } = 100 * 0.001; // 100ms

        // threshold to consider the motor leaving protection
        public double ExitThreshold { get; set; }
    }
}
