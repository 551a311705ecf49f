/*
 * Gear-shift container whose single available effect is a GearShiftEffect, shaped by a pulse
 * filter with an 80 duration. It holds user settings for RPM-based gain modulation, RPM percent
 * bounds, gear mode and debounce times; three of these are marked Obsolete but remain public
 * read/write properties. Every setter ignores equal values and otherwise raises a change
 * notification, and a GearMode change also notifies the derived IsAlwaysGearMode. The constructor
 * sets Gain to 100 and attaches a callback that lets the pulse filter lengthen its pulse.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;

[ShakeItContainerMetadata(20, "Gear shift", "Provides a pulse effect for gear shifting", "Gear", OutputMode.Any, false, DeviceTarget.Generic, DeviceTarget.None)]
public class GearEffectContainer : EffectsContainerBase<SingleToneOutput>
{
    #region Properties

    /// <summary>
    /// Iterator yields the same Gear instance on each enumeration, so the effect's state is shared
    /// by every caller.
    /// </summary>
    protected override IEnumerable<EffectBase> AvailableEffects
    {
        get { yield return Gear; }
    }

    /// <summary>
    /// Created with the container and excluded from JSON, so it is rebuilt on load instead of being
    /// read back from settings.
    /// </summary>
    [JsonIgnore] public EffectBase Gear { get; } = new GearShiftEffect("Gear shift");

    private bool m_ModulateGainUsingRpms;
    private bool m_AlwaysIgnoreNeutral;

    #region Filter

    /// <summary>
    /// The 80 duration is only the base; the constructor's callback can add more on top of it.
    /// </summary>
    private readonly PulseFilter filter = new() { Duration = 80 };

    #endregion

    public bool ModulateGainUsingRpms
    {
        get => m_ModulateGainUsingRpms;
        set
        {
            if (m_ModulateGainUsingRpms == value)
            {
                return;
            }

            m_ModulateGainUsingRpms = value;

            RaisePropertyChanged(() => ModulateGainUsingRpms);
        }
    }

    /// <summary>
    /// Default RPM window runs from 50 to 90 percent; nothing here keeps the minimum below the
    /// maximum.
    /// </summary>
    private int m_MaxFeedbackRpmPercent = 90;

    public int MaxFeedbackRpmPercent
    {
        get => m_MaxFeedbackRpmPercent;
        set
        {
            if (m_MaxFeedbackRpmPercent == value)
            {
                return;
            }

            m_MaxFeedbackRpmPercent = value;

            RaisePropertyChanged(() => MaxFeedbackRpmPercent);
        }
    }

    private int m_MinFeedbackRpmPercent = 50;

    public int MinFeedbackRpmPercent
    {
        get => m_MinFeedbackRpmPercent;
        set
        {
            if (m_MinFeedbackRpmPercent == value)
            {
                return;
            }

            m_MinFeedbackRpmPercent = value;

            RaisePropertyChanged(() => MinFeedbackRpmPercent);
        }
    }

    /// <summary>
    /// Display pairs for a mode picker, rebuilt on each enumeration and not saved.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<KeyValuePair<GearMode, string>> GearModes
    {
        get
        {
            yield return new KeyValuePair<GearMode, string>(GearMode.Always, "Always (Disengaging and engaging)");
            yield return new KeyValuePair<GearMode, string>(GearMode.WhenDesengagingGear, "When disengaging gear");
            yield return new KeyValuePair<GearMode, string>(GearMode.WhenEngagingGear, "When engaging gear");
        }
    }

    private GearMode m_GearMode = GearMode.Always;

    public GearMode GearMode
    {
        get => m_GearMode;
        set
        {
            if (m_GearMode == value)
            {
                return;
            }

            m_GearMode = value;

            // IsAlwaysGearMode is computed from GearMode and has no setter of its own, so without
            // this call bindings to it would stay stale after a mode change.
            RaisePropertyChanged(() => IsAlwaysGearMode);
            RaisePropertyChanged(() => GearMode);
        }
    }

    /// <summary>
    /// True only for GearMode.Always; either single-direction mode gives false.
    /// </summary>
    [JsonIgnore] public bool IsAlwaysGearMode => GearMode == GearMode.Always;

    /// <summary>
    /// Obsolete only produces compiler warnings; the property still has a public getter and setter,
    /// so the JSON serializer keeps reading and writing it.
    /// </summary>
    [Obsolete]
    public bool AlwaysIgnoreNeutral
    {
        get => m_AlwaysIgnoreNeutral;
        set
        {
            if (m_AlwaysIgnoreNeutral == value)
            {
                return;
            }

            m_AlwaysIgnoreNeutral = value;

            RaisePropertyChanged(() => AlwaysIgnoreNeutral);
        }
    }

    private bool m_IgnoreNeutral = true;

    [Obsolete]
    public bool IgnoreNeutral
    {
        get => m_IgnoreNeutral;
        set
        {
            if (m_IgnoreNeutral == value)
            {
                return;
            }

            m_IgnoreNeutral = value;

            RaisePropertyChanged(() => IgnoreNeutral);
        }
    }

    private double m_NeutralDebouningTime = 200;

    [Obsolete]
    public double NeutralDebouningTime
    {
        get => m_NeutralDebouningTime;
        set
        {
            if (m_NeutralDebouningTime == value)
            {
                return;
            }

            m_NeutralDebouningTime = value;

            RaisePropertyChanged(() => NeutralDebouningTime);
        }
    }

    /// <summary>
    /// Default of 100 for engaging, against 200 for the obsolete neutral debounce.
    /// </summary>
    private double m_EngagingDebouningTime = 100;
    public double EngagingDebouningTime
    {
        get => m_EngagingDebouningTime;
        set
        {
            if (m_EngagingDebouningTime == value)
            {
                return;
            }

            m_EngagingDebouningTime = value;

            RaisePropertyChanged(() => EngagingDebouningTime);
        }
    }

    public override FilterBase Filter
    {
        get { return filter; }
    }

    #endregion

    #region Constructors and Destructors

    public GearEffectContainer()
    {
        Gain = 100d;
        // The lambda runs whenever the filter invokes it, so it sees the current update interval
        // and Output at that moment. Example: an interval of 16 with a SingleToneOutput whose
        // UsePrehemptiveMode is true gives 34; an interval of 20, or preemptive mode off, or any
        // other output type gives 0.
        filter.AdditionnalDuration = () => PluginManager.Instance.GameManager.UpdateInterval < 20d ? Output is SingleToneOutput { UsePrehemptiveMode: true } ? 34 : 0 : 0;
    }

    #endregion

    #region Methods

    protected override UserControl GetEditControl()
    {
        return new GearShift { DataContext = this };
    }

    public override void SetAudioDefaults(SingleToneOutput output)
    {
        output.Frequency = 44;
        // Preemptive mode off by default means the extra-duration callback above returns 0 until
        // the user turns it on.
        output.UsePrehemptiveMode = false;
    }

    /// <summary>
    /// Delegates to the pulse filter, so the test length follows its Duration together with any
    /// added duration.
    /// </summary>
    public override double GetTestDuration()
    {
        return Filter.GetTestDuration();
    }

    #endregion
}
