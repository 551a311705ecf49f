/*
 * Bundles axis-limiting settings with the geometry settings and makes any change to axis limiting
 * re-apply the attached geometry's settings, if a geometry is attached.
 */
using SimHub.Plugins.Motion.Geometry.AxisLimiting;

namespace SimHub.Plugins.Motion.Geometry
{
    public class AxisLimitingGeometrySettingsBase : GeometrySettingsBase
    {
        public AxisLimitingSettings AxisLimitingSettings { get; } = new AxisLimitingSettings();

        public AxisLimitingGeometrySettingsBase()
        {
            this.AxisLimitingSettings.AxisLimitingChanged += (s, e) => this.Geometry?.ApplySettings();
        }
    }
}
