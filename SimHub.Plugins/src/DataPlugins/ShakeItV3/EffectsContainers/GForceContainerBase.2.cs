/*
 * Abstract base for tone-output containers that carry g-force settings: integer LowForce and
 * HighForce, a MaxGPercent, and an AutoMaxG switch with a runtime CurrentAutoMaxG value. Each
 * setter returns early when the value is unchanged and otherwise raises a change notification, so
 * bound UI updates only on real changes. The GForce edit control binds directly to the instance,
 * and Filter always hands back the one gamma filter created with the container.
 */
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;

public abstract class GForceContainerBase : EffectsContainerBase<ToneOutput>
{
    #region Filter

    /// <summary>
    /// Readonly and created once per container, so every read of Filter returns this same instance
    /// and changes made to it persist for the container's lifetime.
    /// </summary>
    private readonly SimpleGammaFilter filter = new() { GammaValue = 1d };

    public override FilterBase Filter
    {
        get { return filter; }
    }

    #endregion
    
    /// <summary>
    /// The editor gets this container as DataContext, so its bindings read and write the properties
    /// below.
    /// </summary>
    protected override UserControl GetEditControl()
    {
        return new GForce { DataContext = this };
    }

    /// <summary>
    /// Defaults: LowForce 4 below HighForce 6; the setters do not enforce that ordering.
    /// </summary>
    private int m_LowForce = 4;

    public int LowForce
    {
        get { return m_LowForce; }
        set
        {
            if (m_LowForce == value)
            {
                return;
            }

            m_LowForce = value;

            RaisePropertyChanged(() => LowForce);
        }
    }

    private int m_HighForce = 6;

    public int HighForce
    {
        get { return m_HighForce; }
        set
        {
            if (m_HighForce == value)
            {
                return;
            }

            m_HighForce = value;

            RaisePropertyChanged(() => HighForce);
        }
    }

    private double m_MaxGPercent = 90;

    public double MaxGPercent
    {
        get { return m_MaxGPercent; }
        set
        {
            if (m_MaxGPercent == value)
            {
                return;
            }

            m_MaxGPercent = value;

            RaisePropertyChanged(() => MaxGPercent);
        }
    }

    private bool m_AutoMaxG = true;

    public bool AutoMaxG
    {
        get { return m_AutoMaxG; }
        set
        {
            if (m_AutoMaxG == value)
            {
                return;
            }

            m_AutoMaxG = value;

            RaisePropertyChanged(() => AutoMaxG);
        }
    }

    /// <summary>
    /// JsonIgnore keeps this runtime value out of saved settings, so it starts at 0 after every
    /// load.
    /// </summary>
    private double m_CurrentAutoMaxG;

    [JsonIgnore]
    public double CurrentAutoMaxG
    {
        get { return m_CurrentAutoMaxG; }
        set
        {
            if (m_CurrentAutoMaxG == value)
            {
                return;
            }

            m_CurrentAutoMaxG = value;

            RaisePropertyChanged(() => CurrentAutoMaxG);
        }
    }

    public override void SetAudioDefaults(ToneOutput output)
    {
        // Only the high-frequency switch and the base frequency of 44 are set; every other output
        // field keeps its current value.
        output.UseHighFrequency = false;
        output.Frequency = 44;
        output.Frequency = 44;
    }
}
