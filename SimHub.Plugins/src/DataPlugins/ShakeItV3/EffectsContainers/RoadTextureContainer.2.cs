/*
 * Simulated road-texture container with one RoadTextureEffect passed through a gamma filter that
 * keeps its default settings. It stores Grain together with a LowSpeed to HighSpeed range, and the
 * RoadTexture editor binds to the container to edit them. As in the other containers, each setter
 * skips equal values and otherwise raises a change notification. The constructor sets Gain to 20,
 * and the audio defaults turn on a second frequency.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;

[ShakeItContainerMetadata(91, "Simulated road texture", "Simulate the road texture based on speed", "Special", OutputMode.Any, false, DeviceTarget.Generic, DeviceTarget.None)]
public class RoadTextureContainer : EffectsContainerBase<ToneOutput>
{
    #region Filter

    /// <summary>
    /// Unlike the g-force base, no GammaValue is set here, so the filter keeps whatever default it
    /// constructs with.
    /// </summary>
    private SimpleGammaFilter filter = new();

    #endregion

    /// <summary>
    /// Grain starts at 50 and has no range check in its setter.
    /// </summary>
    private double m_Grain = 50d;
    /// <summary>
    /// Typed as RoadTextureEffect rather than EffectBase, so callers can use its specific members;
    /// it is excluded from JSON and rebuilt with the container.
    /// </summary>
    [JsonIgnore] public RoadTextureEffect All { get; } = new("Road texture");
    /// <summary>
    /// Speed range defaults to 5 through 120; neither setter checks that LowSpeed stays below
    /// HighSpeed.
    /// </summary>
    private int m_LowSpeed = 5;
    private int m_HighSpeed = 120;
    
    public RoadTextureContainer()
    {
        Gain = 20d;
    }

    public double Grain
    {
        get => m_Grain;
        set
        {
            if (m_Grain == value)
            {
                return;
            }

            m_Grain = value;

            RaisePropertyChanged(() => Grain);
        }
    }

    /// <summary>
    /// Yields the single All effect, the same instance on each enumeration.
    /// </summary>
    protected override IEnumerable<EffectBase> AvailableEffects
    {
        get { yield return All; }
    }
    
    public override FilterBase Filter
    {
        get { return filter; }
    }
    
    /// <summary>
    /// The editor's DataContext is this container, so Grain, LowSpeed and HighSpeed changes flow
    /// back to the instance.
    /// </summary>
    protected override UserControl GetEditControl()
    {
        return new RoadTexture { DataContext = this };
    }
    
    public int LowSpeed
    {
        get { return m_LowSpeed; }
        set
        {
            if (m_LowSpeed == value)
            {
                return;
            }

            m_LowSpeed = value;

            RaisePropertyChanged(() => LowSpeed);
        }
    }

    public int HighSpeed
    {
        get { return m_HighSpeed; }
        set
        {
            if (m_HighSpeed == value)
            {
                return;
            }

            m_HighSpeed = value;

            RaisePropertyChanged(() => HighSpeed);
        }
    }
    
    /// <summary>
    /// High frequency is set to 44, below the base frequency of 50; the white-noise fields are left
    /// untouched.
    /// </summary>
    public override void SetAudioDefaults(ToneOutput output)
    {
        output.UseHighFrequency = true;
        output.Frequency = 50;
        output.HighFrequency = 44;
    }
}
