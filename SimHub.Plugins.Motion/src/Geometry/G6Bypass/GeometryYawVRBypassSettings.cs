/*
 * Stores the fallback state that GetStatusInternal reads and refreshes.
 */
using SimHub.Plugins.Motion.Outputs.YawVR;

namespace SimHub.Plugins.Motion.Geometry.G6Bypass;

public class GeometryYawVRBypassSettings : GeometrySettingsBase
{
    public bool WasUnlimited;
    public YawVRStatus LastStatus;
}
