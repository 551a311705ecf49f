/*
 * Reuses every SurgeEffectSettings member unchanged under its own type name.
 */
namespace SimHub.Plugins.Motion.Effects.Base.Settings;

public class Surge6DofsEffectSettings : SurgeEffectSettings
{
}
