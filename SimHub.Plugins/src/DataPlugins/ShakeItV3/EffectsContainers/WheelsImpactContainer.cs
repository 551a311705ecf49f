/*
 * Road impact container with one `WheelImpactEffect` per wheel placement, all passed through a
 * `GammaFilter` at gamma 1.0 and a `ToneOutput` defaulted to 44 Hz without the high frequency. The
 * constructor raises `Gain` to 90 from the base 50. `AutocalibrationMin` is the saved value, while
 * `AutocalibrationMinEx` is an unsaved view of it through Map for the `WheelsImpact` editor; each
 * setter notifies both properties.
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
  [ShakeItContainerMetadata(2, "Road impacts", "Provides localized feedback for bumps and other wheels impact on road", "Road", OutputMode.Any, false, DeviceTarget.Generic, DeviceTarget.None)]
  public class WheelsImpactContainer : EffectsContainerBase<ToneOutput>
  {
    private GammaFilter filter = new GammaFilter();
    private double autocalibrationMin = 50.0;

    [JsonIgnore]
    public EffectBase FrontLeft { get; } = new WheelImpactEffect("Front left", FFBPlacement.Wheel1Vibration);

    [JsonIgnore]
    public EffectBase FrontRight { get; } = new WheelImpactEffect("Front right", FFBPlacement.Wheel2Vibration);

    [JsonIgnore]
    public EffectBase RearLeft { get; } = new WheelImpactEffect("Rear left", FFBPlacement.Wheel3Vibration);

    [JsonIgnore]
    public EffectBase RearRight { get; } = new WheelImpactEffect("Rear right", FFBPlacement.Wheel4Vibration);

    public WheelsImpactContainer()
    {
      this.Gain = 90.0;
      this.filter.GammaValue = 1.0;
    }

    public override void SetAudioDefaults(ToneOutput output)
    {
      output.UseHighFrequency = false;
      output.Frequency = 44;
    }

    /// <summary>
    /// Also notifies `AutocalibrationMinEx`, since that view is derived from this value.
    /// </summary>
    public double AutocalibrationMin
    {
      get => this.autocalibrationMin;
      set
      {
        if (this.autocalibrationMin == value)
          return;
        this.autocalibrationMin = value;
        this.OnPropertyChanged(nameof (AutocalibrationMinEx));
        this.OnPropertyChanged(nameof (AutocalibrationMin));
      }
    }

    [JsonIgnore]
    public double AutocalibrationMinEx
    {
      // Calls Map between the stored 30–70 range and a 100–0 view; the setter passes the same
      // ranges swapped, converting the edited value back into `AutocalibrationMin`.
      get => this.AutocalibrationMin.Map(30.0, 70.0, 100.0, 0.0, false);
      set
      {
        // The comparison is on the derived view, so a value matching the current view changes
        // nothing.
        if (this.AutocalibrationMinEx == value)
          return;
        this.AutocalibrationMin = value.Map(100.0, 0.0, 30.0, 70.0, false);
        this.OnPropertyChanged(nameof (AutocalibrationMinEx));
      }
    }

    /// <summary>
    /// Order is front-left, front-right, rear-left, rear-right; front-left is the effect
    /// `IsSupportedOnCurrentGame` checks.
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

    protected override UserControl GetEditControl()
    {
      return new SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects.WheelsImpact()
      {
        DataContext = (this)
      };
    }
  }
}
