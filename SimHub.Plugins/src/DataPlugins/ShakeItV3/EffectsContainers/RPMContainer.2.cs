/*
 * RPM container with a single RPMEffect passed through a spline filter, a starting gain of 20, and
 * no dedicated editor: GetEditControl returns null. Its audio defaults switch on a second high
 * frequency and white noise and make the frequency follow the pre-filter value.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;

[ShakeItContainerMetadata(92, "RPMs", "Simulates engine RPMS with a full customizable RPM/response curve", "Special", OutputMode.Any, false, DeviceTarget.Generic, DeviceTarget.None)]
public class RPMContainer : EffectsContainerBase<ToneOutput>
{
    #region Filter

    private SplineFilter filter = new();

    #endregion

    /// <summary>
    /// Excluded from JSON and created with the container; AvailableEffects yields only this
    /// instance.
    /// </summary>
    [JsonIgnore] public EffectBase All { get; } = new RPMEffect("RPM vibrations");
    
    public RPMContainer()
    {
        // Starting gain of 20, against 100 for the gear-shift container.
        Gain = 20d;
    }
    
    protected override IEnumerable<EffectBase> AvailableEffects
    {
        get { yield return All; }
    }
    
    public override FilterBase Filter
    {
        get { return filter; }
    }
    
    protected override UserControl GetEditControl()
    {
        return null;
    }

    /// <summary>
    /// Sets a base frequency of 34 and a high frequency of 50, turns on white noise at 40, and
    /// makes the frequency follow the pre-filter value; other output fields are left unchanged.
    /// </summary>
    public override void SetAudioDefaults(ToneOutput output)
    {
        output.UseHighFrequency = true;
        output.Frequency = 34;
        output.HighFrequency = 50;
        output.WhiteNoise = 40;
        output.UseWhiteNoise = true;
        output.FrequencyBasedOnPreFilter = true;
    }
}
