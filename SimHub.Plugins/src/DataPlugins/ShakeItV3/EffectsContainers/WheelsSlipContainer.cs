/*
 * Wheel slip container with one `WheelSlipEffect` per wheel, a `GammaFilter` at gamma 1.0 and a 50
 * Hz `ToneOutput`. When capabilities arrive, it grades how well the game reports slip into
 * `LowQualityAlgorythmLevel`, which selects the warning text in `SupportWarnInfo` and
 * `SupportWarnMessage`. `IsAllowed` answers whether the enabled brake and throttle thresholds let
 * the effect act. The other properties are saved options that notify only on real changes.
 */
using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
  [ShakeItContainerMetadata(13, "Wheels slip", "Provide localized wheel slip feedback", "Slip and lock", OutputMode.Any, false, DeviceTarget.Generic, DeviceTarget.None)]
  public class WheelsSlipContainer : 
    EffectsContainerBase<ToneOutput>,
    IWheelsSlipContainer
  {
    private int lowQualityAlgorythmLevel;
    private bool muteWhenLockEffectIsActive;
    private bool useBrakeFilter;
    private bool useThrottleFilter;
    private bool useLegacyIracingAlgorythm;
    /// <summary>
    /// Gamma starts at 1.0, and both brake and throttle thresholds start at 10.
    /// </summary>
    private GammaFilter filter = new GammaFilter() { GammaValue = 1.0 };
    private int brakeFilter = 10;
    private int throttleFilter = 10;

    [JsonIgnore]
    public EffectBase FrontLeft { get; } = new WheelSlipEffect("Front left", FFBPlacement.Wheel1Vibration);

    [JsonIgnore]
    public EffectBase FrontRight { get; } = new WheelSlipEffect("Front right", FFBPlacement.Wheel2Vibration);

    [JsonIgnore]
    public EffectBase RearLeft { get; } = new WheelSlipEffect("Rear left", FFBPlacement.Wheel3Vibration);

    [JsonIgnore]
    public EffectBase RearRight { get; } = new WheelSlipEffect("Rear right", FFBPlacement.Wheel4Vibration);

    [JsonIgnore]
    public bool IsLock => false;

    public WheelsSlipContainer()
    {
    }

    public override void SetFeedbackCapabilities(FeedbackCapabilities feedbackCapabilities, string currentGame)
    {
      // The base runs first, so `CurrentGame`, the capabilities and the support cache are updated;
      // with null capabilities the level keeps its previous value.
      base.SetFeedbackCapabilities(feedbackCapabilities, currentGame);
      if (feedbackCapabilities == null)
        return;
      // Level by first match: game code "RFactor2" (case-insensitive) gives 3 whatever the
      // capabilities; native slip data gives 0; simple braking, wheel speeds or wheel RPS give 1;
      // none of these gives 2.
      this.LowQualityAlgorythmLevel = 0;
      if (currentGame.Equals("RFactor2", StringComparison.InvariantCultureIgnoreCase))
        this.LowQualityAlgorythmLevel = 3;
      else if (feedbackCapabilities.WheelsSlip)
        this.LowQualityAlgorythmLevel = 0;
      else if (feedbackCapabilities.WheelSlipUseSimpleBraking)
        this.LowQualityAlgorythmLevel = 1;
      else if (feedbackCapabilities.WheelsSpeed)
        this.LowQualityAlgorythmLevel = 1;
      else if (feedbackCapabilities.WheelsRPS)
      {
        this.LowQualityAlgorythmLevel = 1;
      }
      else
      {
        if (feedbackCapabilities.WheelsRPS)
          return;
        this.LowQualityAlgorythmLevel = 2;
      }
    }

    /// <summary>
    /// With neither filter on, it is always allowed. Otherwise an enabled filter allows the effect
    /// when its pedal exceeds its threshold or the game lacks that pedal's data. Example: brake
    /// filter on at 10 with brake 25 allows; brake 5 with brake data available denies, unless the
    /// throttle filter is also on and throttle exceeds its threshold.
    /// </summary>
    public virtual bool IsAllowed(GameData data, FeedbackCapabilities caps)
    {
      bool allowed = true;
      if (this.UseBrakeFilter || this.UseThrottleFilter)
      {
        allowed = false;
        if (this.UseBrakeFilter)
          allowed = allowed || data.NewData.Brake > this.BrakeFilter || !caps.Brake;
        if (this.UseThrottleFilter)
          allowed = allowed || data.NewData.Throttle > this.ThrottleFilter || !caps.Throttle;
      }
      return allowed;
    }

    public int BrakeFilter
    {
      get => this.brakeFilter;
      set
      {
        if (this.brakeFilter == value)
          return;
        this.brakeFilter = value;
        this.OnPropertyChanged(nameof (BrakeFilter));
      }
    }

    /// <summary>
    /// Not saved; `SetFeedbackCapabilities` recomputes it. The setter also notifies
    /// `SupportWarnInfo` and `SupportWarnMessage`, because both derive from it.
    /// </summary>
    [JsonIgnore]
    public int LowQualityAlgorythmLevel
    {
      get => this.lowQualityAlgorythmLevel;
      set
      {
        if (this.lowQualityAlgorythmLevel == value)
          return;
        this.lowQualityAlgorythmLevel = value;
        this.OnPropertyChanged("SupportWarnInfo");
        this.OnPropertyChanged("SupportWarnMessage");
        this.OnPropertyChanged(nameof (LowQualityAlgorythmLevel));
      }
    }

    protected override IEnumerable<EffectBase> AvailableEffects
    {
      get
      {
        yield return this.FrontLeft;
        yield return this.FrontRight;
        yield return this.RearLeft;
        yield return this.RearRight;
      }
    }

    [JsonIgnore]
    public override string SupportWarnInfo
    {
      get
      {
        // Levels 1–3 return a template with {0} for the game name; level 0 or any other value
        // means no warning.
        switch (this.LowQualityAlgorythmLevel)
        {
          case 1:
            return "{0} does not provide accurate slip information, you can complete this effect with the traction loss effect";
          case 2:
            return "{0} does not provide any slip information, a basic RPM based detection algorithm is being used, you can complete this effect with the traction loss effect";
          case 3:
            return "{0} does not always provide accurate slip information, when missing a fallback will be used, you can complete this effect with the traction loss effect";
          default:
            return null;
        }
      }
    }

    public override string SupportWarnMessage
    {
      get
      {
        // Fills {0} with the current game manager's name; when no manager matches, `string.Format`
        // renders the null as empty text.
        return this.SupportWarnInfo == null ? null : string.Format(this.SupportWarnInfo, (object) this.CurrentGameManager?.Name);
      }
    }

    public override FilterBase Filter => this.filter;

    public bool MuteWhenLockEffectIsActive
    {
      get => this.muteWhenLockEffectIsActive;
      set
      {
        if (this.muteWhenLockEffectIsActive == value)
          return;
        this.muteWhenLockEffectIsActive = value;
        this.OnPropertyChanged(nameof (MuteWhenLockEffectIsActive));
      }
    }

    public int ThrottleFilter
    {
      get => this.throttleFilter;
      set
      {
        if (this.throttleFilter == value)
          return;
        this.throttleFilter = value;
        this.OnPropertyChanged(nameof (ThrottleFilter));
      }
    }

    public bool UseBrakeFilter
    {
      get => this.useBrakeFilter;
      set
      {
        if (this.useBrakeFilter == value)
          return;
        this.useBrakeFilter = value;
        this.OnPropertyChanged(nameof (UseBrakeFilter));
      }
    }

    public bool UseThrottleFilter
    {
      get => this.useThrottleFilter;
      set
      {
        if (this.useThrottleFilter == value)
          return;
        this.useThrottleFilter = value;
        this.OnPropertyChanged(nameof (UseThrottleFilter));
      }
    }

    public bool UseLegacyIracingAlgorythm
    {
      get => this.useLegacyIracingAlgorythm;
      set
      {
        if (this.useLegacyIracingAlgorythm == value)
          return;
        this.useLegacyIracingAlgorythm = value;
        this.OnPropertyChanged(nameof (UseLegacyIracingAlgorythm));
      }
    }

    public override void SetAudioDefaults(ToneOutput output)
    {
      // Single 50 Hz tone with the high frequency off.
      output.UseHighFrequency = false;
      output.Frequency = 50;
    }

    protected override UserControl GetEditControl()
    {
      return new SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects.WheelsSlip()
      {
        DataContext = (this)
      };
    }
  }
}
