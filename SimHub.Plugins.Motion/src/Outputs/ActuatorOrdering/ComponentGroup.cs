using System;

namespace SimHub.Plugins.Motion.Outputs.ActuatorOrdering
{
    /// <summary>
    /// Members take consecutive values (None = 0, ThreeDOF = 1, ...), not single bits, so a
    /// combination of two groups can equal another single group.
    /// </summary>
    [Flags]
    public enum ComponentGroup
    {
        None,
        ThreeDOF,
        Hexapod,
        Belts,
        Traction,
        Sway,
        Surge,
        SurgeSecondary,
        Tests,
        Wind,
        FourDofs,
        Heave,
        Pitch,
        Roll,
        Yaw
    }
}
