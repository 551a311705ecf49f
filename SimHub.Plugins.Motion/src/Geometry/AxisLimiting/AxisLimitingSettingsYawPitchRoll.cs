/*
 * Adds a yaw limit, starting at 40 instead of 10, which Limit finds by type test.
 */
namespace SimHub.Plugins.Motion.Geometry.AxisLimiting
{
    public class AxisLimitingSettingsYawPitchRoll : AxisLimitingSettings
    {
        public AxisLimitingSettingsYawPitchRoll()
        {
            YawLimit = new AxisLimit(this) { Limit = 40.0 };
        }

        public AxisLimit YawLimit { get; }
    }
}
