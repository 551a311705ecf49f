using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Vibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.Utilities;
using System;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
  [JsonConverter(typeof (EffectsContainerJsonConverter))]
  public abstract class EffectsContainerBase<ShakerOutputType> : EffectsContainerBase where ShakerOutputType : AudioOutputBase
  {
    public abstract void SetAudioDefaults(ShakerOutputType output);

    /// <summary>
    /// Each mode calls EnsureOutputType for its type. The audio defaults are applied only when that
    /// call returns true, which happens when the shaker-type output is created or replaced, so
    /// user-tuned values are kept otherwise.
    /// </summary>
    public override void SetDefaults(OutputMode mode)
    {
      if (mode == OutputMode.Shakers && this.EnsureOutputType(typeof (ShakerOutputType), () => Activator.CreateInstance<ShakerOutputType>()))
        this.SetAudioDefaults((ShakerOutputType) this.Output);
      // Motors mode uses a plain vibration output, so audio defaults do not apply.
      if (mode == OutputMode.Motors)
        this.EnsureOutputType(typeof (VibrationOutput), () => new VibrationOutput());
      if (mode == OutputMode.MotorsWithFrequency && this.EnsureOutputType(typeof (ShakerOutputType), () => Activator.CreateInstance<ShakerOutputType>()))
        this.SetAudioDefaults((ShakerOutputType) this.Output);
      // If no output exists for an unmatched mode, there is nothing to tag with the mode.
      if (this.Output == null)
        return;
      this.Output.OutputMode = mode;
    }
  }
}
