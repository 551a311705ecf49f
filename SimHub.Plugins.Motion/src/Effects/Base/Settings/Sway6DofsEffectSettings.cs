/*
 * Declares a type that inherits all sway settings unchanged, including washout and the force
 * direction flags.
 */
namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class Sway6DofsEffectSettings : SwayEffectSettings
    {
    }
}
