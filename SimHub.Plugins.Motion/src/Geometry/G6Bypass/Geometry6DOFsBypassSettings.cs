/*
 * Holds the axis-limit configuration that the 6DOF bypass geometry applies to the pose and uses
 * for its axis ranges.
 */
using SimHub.Plugins.Motion.Geometry.AxisLimitingV2;

namespace SimHub.Plugins.Motion.Geometry.G6Bypass;

public class Geometry6DOFsBypassSettings : GeometrySettingsBase
{
    public Geometry6DOFsBypassSettings()
	{
		// Pitch, heave and surge get separate negative and positive limits. Roll, yaw and sway get
		// one entry that covers both directions.
		AxisLimitingSettings = new AxisLimitingSettingsV2(this, (Models.MotionAxis.PitchDegrees, LimitDirection.Negative), (Models.MotionAxis.PitchDegrees, LimitDirection.Positive), (Models.MotionAxis.RollDegrees, LimitDirection.Both), (Models.MotionAxis.YawDegrees, LimitDirection.Both), (Models.MotionAxis.HeaveMm, LimitDirection.Negative), (Models.MotionAxis.HeaveMm, LimitDirection.Positive), (Models.MotionAxis.SwayMm, LimitDirection.Both), (Models.MotionAxis.SurgeMm, LimitDirection.Negative), (Models.MotionAxis.SurgeMm, LimitDirection.Positive));
    }

    /// <summary>
    /// The property is get-only and is created once in the constructor.
    /// </summary>
    public AxisLimitingSettingsV2 AxisLimitingSettings { get; }
}
