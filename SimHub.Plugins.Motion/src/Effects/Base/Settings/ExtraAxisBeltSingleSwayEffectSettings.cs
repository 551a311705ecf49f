/*
 * Belt settings for a single sway axis, with nothing added to BeltEffectSettings.
 */
namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class ExtraAxisBeltSingleSwayEffectSettings : BeltEffectSettings
    {

    }
}
