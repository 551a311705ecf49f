/*
 * Road vibration container with one `WheelVibrationEffect` per wheel, a `GammaFilter`, `Gain`
 * raised to 90, and a `ToneOutput` using 50 Hz plus a 44 Hz high frequency. The saved
 * `AutocalibrationMax` and `AutoThresholdValue` each have an unsaved Ex view for the editor, and
 * each setter notifies both the value and its view. `CurrentAutoThreshHoldValue` is a runtime
 * value kept out of the JSON.
 */
using GameReaderCommon.Enums;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects;
using System.Collections.Generic;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
  [ShakeItContainerMetadata(0, "Road vibration", "Provides localized road vibration based on suspension telemetry", "Road", OutputMode.Any, false, DeviceTarget.Generic, DeviceTarget.None)]
  public class WheelsVibrationContainer : EffectsContainerBase<ToneOutput>
  {
    private double currentAutoThreshHoldValue;
    private GammaFilter filter = new GammaFilter();
    /// <summary>
    /// Defaults: autocalibration maximum 100, automatic threshold on at 50.
    /// </summary>
    private double autocalibrationMax = 100.0;
    private bool useAutoThreshold = true;
    private double autoThresholdValue = 50.0;

    [JsonIgnore]
    public EffectBase FrontLeft { get; } = new WheelVibrationEffect("Front left", FFBPlacement.Wheel1Vibration);

    [JsonIgnore]
    public EffectBase FrontRight { get; } = new WheelVibrationEffect("Front right", FFBPlacement.Wheel2Vibration);

    [JsonIgnore]
    public EffectBase RearLeft { get; } = new WheelVibrationEffect("Rear left", FFBPlacement.Wheel3Vibration);

    [JsonIgnore]
    public EffectBase RearRight { get; } = new WheelVibrationEffect("Rear right", FFBPlacement.Wheel4Vibration);

    public WheelsVibrationContainer() => this.Gain = 90.0;

    public override void SetAudioDefaults(ToneOutput output)
    {
      output.UseHighFrequency = true;
      output.Frequency = 50;
      output.HighFrequency = 44;
    }

    public double AutocalibrationMax
    {
      get => this.autocalibrationMax;
      set
      {
        if (this.autocalibrationMax == value)
          return;
        // Also notifies `AutocalibrationMaxEx`, since that view is derived from this value.
        this.autocalibrationMax = value;
        this.OnPropertyChanged(nameof (AutocalibrationMaxEx));
        this.OnPropertyChanged(nameof (AutocalibrationMax));
      }
    }

    public bool UseAutoThreshold
    {
      get => this.useAutoThreshold;
      set
      {
        if (this.useAutoThreshold == value)
          return;
        this.useAutoThreshold = value;
        this.OnPropertyChanged(nameof (UseAutoThreshold));
      }
    }

    public double AutoThresholdValue
    {
      get => this.autoThresholdValue;
      set
      {
        if (this.autoThresholdValue == value)
          return;
        // Also notifies `AutoThresholdValueEx` for the same reason.
        this.autoThresholdValue = value;
        this.OnPropertyChanged(nameof (AutoThresholdValueEx));
        this.OnPropertyChanged(nameof (AutoThresholdValue));
      }
    }

    [JsonIgnore]
    public double AutocalibrationMaxEx
    {
      // The view is (100 − max) × 2: the default 100 shows 0, and 75 shows 50.
      get => (100.0 - this.AutocalibrationMax) * 2.0;
      set
      {
        if (this.AutocalibrationMaxEx == value)
          return;
        // Inverse, 100 − view / 2: a view of 50 stores 75, and a view of 200 stores 0.
        this.AutocalibrationMax = -(value / 2.0 - 100.0);
        this.OnPropertyChanged(nameof (AutocalibrationMaxEx));
      }
    }

    [JsonIgnore]
    public double AutoThresholdValueEx
    {
      // Calls Map with three points on each side, stored 5/50/80 against shown 0/50/100; the
      // setter swaps the point lists to convert back.
      get => this.AutoThresholdValue.Map(5.0, 50.0, 80.0, 0.0, 50.0, 100.0);
      set
      {
        if (this.AutoThresholdValueEx == value)
          return;
        this.AutoThresholdValue = value.Map(0.0, 50.0, 100.0, 5.0, 50.0, 80.0);
        this.OnPropertyChanged(nameof (AutoThresholdValueEx));
      }
    }

    /// <summary>
    /// Front-left comes first and is the effect `IsSupportedOnCurrentGame` checks.
    /// </summary>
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

    public override FilterBase Filter => this.filter;

    /// <summary>
    /// Not saved in the profile; changes still raise `PropertyChanged`.
    /// </summary>
    [JsonIgnore]
    public double CurrentAutoThreshHoldValue
    {
      get => this.currentAutoThreshHoldValue;
      set
      {
        if (this.currentAutoThreshHoldValue == value)
          return;
        this.currentAutoThreshHoldValue = value;
        this.OnPropertyChanged(nameof (CurrentAutoThreshHoldValue));
      }
    }

    protected override UserControl GetEditControl()
    {
      return new SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects.WheelsVibration()
      {
        DataContext = (this)
      };
    }
  }
}
