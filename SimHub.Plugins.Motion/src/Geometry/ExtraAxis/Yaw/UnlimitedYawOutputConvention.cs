namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Yaw;

/// <summary>
/// How an unlimited (continuous) yaw axis sends its angle: -180°…+180° or 0°…360°, both mapped to -1…1.
/// Written from its callers (YawAxis, YawAxisSettings).
/// </summary>
public enum UnlimitedYawOutputConvention
{
    SignedNormalized,
    UnsignedNormalized
}
