/*
 * Declares a type that inherits every traction-loss sway setting and adds nothing of its own.
 */
namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class ExtraAxisFrontRearTractionLossSwayEffectSettings : TractionLossSwayEffectSettings
    {

    }
}
