/*
 * Pulse-style motion effects share this base. The constructor puts an output range and a pulse
 * duration into the settings and keeps the output unit, which also feeds the output title. The
 * settings panel reaches the effect through a `SettingAdapter`. The two subclasses differ only in
 * the settings type they fix: plain pulse settings, or settings with a speed boost.
 */
using System.Windows.Controls;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;

namespace SimHub.Plugins.Motion.Effects.Base;

internal abstract class SimplePulseEffectBase<T> : MotionEffectBase<T> where T : SimplePulseEffectSettings,
    new()
{
    /// <summary>
    /// A new panel is built every time this property is read.
    /// </summary>
    public override Control SettingsControl =>
        new SimplePulseEffectUI
        {
            SimplePulseEffectSettings = new SettingAdapter<SimplePulseEffectSettings>(this)
        };

    public string OutputUnit { get; }

    /// <summary>
    /// With the advanced shape the label adds up pulse, ramp-up and ramp-down durations, so 50, 10
    /// and 20 give "80ms pulses".
    /// </summary>
    public override string RangeLabel => Settings.UseAdvancedShape
        ? $"{Settings.AdvancedPulseDuration + Settings.AdvancedRampUpDuration + Settings.AdvancedRampDownDuration:0}ms pulses"
        : $"{Settings.PulseDuration:0}ms pulses";

    public string OutputUnitTitle => $"Output ({OutputUnit})";

    /// <summary>
    /// The value written to `Settings` here goes into whatever settings object the base provides at
    /// construction.
    /// </summary>
    protected SimplePulseEffectBase(double outRange, string outputUnit, double duration)
    {
        Settings.MaxOutputRange = outRange;
        Settings.PulseDuration = duration;
        OutputUnit = outputUnit;
    }
}

internal abstract class SimplePulseEffect : SimplePulseEffectBase<SimplePulseEffectSettings>
{
    protected SimplePulseEffect(double outRange, string outputUnit, double duration) : base(outRange, outputUnit, duration)
    {
    }
}

internal abstract class SimplePulseEffectWithSpeedBoost : SimplePulseEffectBase<SimplePulseEffectSettingsWithSpeedBoost>
{
    protected SimplePulseEffectWithSpeedBoost(double outRange, string outputUnit, double duration) : base(outRange, outputUnit, duration)
    {
    }
}
