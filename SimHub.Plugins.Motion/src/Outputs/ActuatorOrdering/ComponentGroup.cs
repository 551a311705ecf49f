using System;

namespace SimHub.Plugins.Motion.Outputs.ActuatorOrdering
{
    /// <summary>
    /// Each member after None is a single bit, so a combination of groups never equals another
    /// single group.
    /// </summary>
    [Flags]
    public enum ComponentGroup
    {
        None,
        ThreeDOF = 1,
        Hexapod = 2,
        Belts = 4,
        Traction = 8,
        Sway = 16,
        Surge = 32,
        SurgeSecondary = 64,
        Tests = 128,
        Wind = 256,
        FourDofs = 512,
        Heave = 1024,
        Pitch = 2048,
        Roll = 4096,
        Yaw = 8192
    }
}
