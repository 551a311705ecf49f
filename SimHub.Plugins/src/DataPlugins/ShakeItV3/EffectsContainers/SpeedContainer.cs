/*
 * Speed container: a single centered `SpeedEffect` goes through a `SimpleGammaFilter` to a
 * `ToneOutput` defaulted to 55 Hz. It stores the speed bounds and automatic maximum settings that
 * its Speed editor binds to through `DataContext`, raising a change notification only when a value
 * actually changes. `CurrentAutoMaxSpeed` is a runtime value kept out of the JSON.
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

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
  [ShakeItContainerMetadata(41, "Speed", "Provide simple speed proportional feedback", "Speed/Wind", OutputMode.Any, false, DeviceTarget.Generic, DeviceTarget.None)]
  public class SpeedContainer : EffectsContainerBase<ToneOutput>
  {
    private double currentAutoMaxSpeed;
    /// <summary>
    /// One filter instance for the container's lifetime; `Filter` always returns this same object.
    /// </summary>
    private SimpleGammaFilter filter = new SimpleGammaFilter();
    /// <summary>
    /// Defaults: low bound 5, high bound 120, automatic maximum on at 90 percent.
    /// </summary>
    private int lowSpeed = 5;
    private int highSpeed = 120;
    private bool autoMaxSpeed = true;
    private double maxSpeedPercent = 90.0;

    [JsonIgnore]
    public EffectBase Center { get; } = new SpeedEffect("Speed", FFBPlacement.Center);

    public SpeedContainer()
    {
    }

    /// <summary>
    /// Only the `Center` effect is yielded, so `IsSupportedOnCurrentGame` depends on it alone.
    /// </summary>
    protected override IEnumerable<EffectBase> AvailableEffects
    {
      get
      {
        yield return this.Center;
      }
    }

    public override void SetAudioDefaults(ToneOutput output) => output.Frequency = 55;

    public override FilterBase Filter => this.filter;

    protected override UserControl GetEditControl()
    {
      return new SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects.Speed()
      {
        DataContext = (this)
      };
    }

    /// <summary>
    /// Each setter compares first, so assigning the current value raises no `PropertyChanged`.
    /// </summary>
    public int LowSpeed
    {
      get => this.lowSpeed;
      set
      {
        if (this.lowSpeed == value)
          return;
        this.lowSpeed = value;
        this.OnPropertyChanged(nameof (LowSpeed));
      }
    }

    public int HighSpeed
    {
      get => this.highSpeed;
      set
      {
        if (this.highSpeed == value)
          return;
        this.highSpeed = value;
        this.OnPropertyChanged(nameof (HighSpeed));
      }
    }

    public bool AutoMaxSpeed
    {
      get => this.autoMaxSpeed;
      set
      {
        if (this.autoMaxSpeed == value)
          return;
        this.autoMaxSpeed = value;
        this.OnPropertyChanged(nameof (AutoMaxSpeed));
      }
    }

    public double MaxSpeedPercent
    {
      get => this.maxSpeedPercent;
      set
      {
        if (this.maxSpeedPercent == value)
          return;
        this.maxSpeedPercent = value;
        this.OnPropertyChanged(nameof (MaxSpeedPercent));
      }
    }

    /// <summary>
    /// Not saved in the profile; changes still raise `PropertyChanged`.
    /// </summary>
    [JsonIgnore]
    public double CurrentAutoMaxSpeed
    {
      get => this.currentAutoMaxSpeed;
      set
      {
        if (this.currentAutoMaxSpeed == value)
          return;
        this.currentAutoMaxSpeed = value;
        this.OnPropertyChanged(nameof (CurrentAutoMaxSpeed));
      }
    }
  }
}
