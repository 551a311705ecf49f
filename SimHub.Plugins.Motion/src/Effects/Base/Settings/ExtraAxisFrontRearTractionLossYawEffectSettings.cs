/*
 * Declares a type that carries all yaw settings, including washout, and adds nothing.
 */
namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class ExtraAxisFrontRearTractionLossYawEffectSettings : YawEffectSettings
    {
    }
}
