/*
 * Speed boost switch plus boost value and speed, all settable.
 */
namespace SimHub.Plugins.Motion.Effects.Base.Settings;

public interface ISpeedBoostSettings
{
    double BoostValue { get; set; }
    double BoostSpeed { get; set; }
    bool EnableSpeedBoost { get; set; }
}
