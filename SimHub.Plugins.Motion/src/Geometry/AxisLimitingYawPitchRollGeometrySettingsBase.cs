/*
 * Owns yaw, pitch and roll axis-limiting settings and reapplies the attached geometry's settings
 * whenever those limits change.
 */
using SimHub.Plugins.Motion.Geometry.AxisLimiting;


namespace SimHub.Plugins.Motion.Geometry
{
    public class AxisLimitingYawPitchRollGeometrySettingsBase : GeometrySettingsBase
    {
        public AxisLimitingSettingsYawPitchRoll AxisLimitingSettings { get; } = new AxisLimitingSettingsYawPitchRoll();

        public AxisLimitingYawPitchRollGeometrySettingsBase()
        {
            // Does nothing while no geometry is attached.
            AxisLimitingSettings.AxisLimitingChanged += (s, e) => Geometry?.ApplySettings();
        }
    }
}
