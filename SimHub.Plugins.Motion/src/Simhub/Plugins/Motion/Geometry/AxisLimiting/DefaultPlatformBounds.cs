namespace SimHub.Plugins.Motion.Geometry.AxisLimiting
{
    /// <summary>
    /// Defines the default platform bounds. These are the bounds a simulator will use when there's nothing DOFReduction defaults/replaces.
    /// This is also the bounds we should allow the platform to use when there's no limit set.
    /// </summary>
    public class DefaultPlatformBounds
    {
        /// <summary>
        /// Null means no default bound is given for this axis.
        /// </summary>
        public double? Pitch { get; set; }

        public double? Roll { get; set; }

        public double? Yaw { get; set; }
    }
}
