using System;
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Effects.Implementations.Helpers;

public partial class TractionLossEffectHelper
{
    /// <summary>
    /// The slip angle in degrees: the angle between the car's heading and its velocity
    /// (lateral against forward velocity).
    /// </summary>
    public static double GetTLAngle(IMotionInputData data)
    {
        if (data == null)
        {
            return 0;
        }
        return RadiansToDegrees(Math.Atan2(data.LocalVelocityLateral, data.LocalVelocityForward));
    }
}
