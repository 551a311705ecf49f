using System.Collections.Generic;
using System.Windows.Controls;
using GameReaderCommon.Enums;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    /// <summary>
    /// Engine sound played from the FMOD engine banks: the RPM effect drives the bank's RPM, the
    /// load (scaled by LoadSensitivity), the cut-off and the pitch offset.
    /// </summary>
    [ShakeItContainerMetadata(93, "RPMs (engine sound)", "Simulates the engine with a recorded engine sound", "Special", OutputMode.Shakers)]
    public class RPMSoundEffectContainer : EffectsContainerBase<RpmBankOutput>
    {
        private SimpleGammaFilter filter = new SimpleGammaFilter();
        private double loadSensitivity = 50;
        private double cutOff;
        private float pitchOffset;

        [JsonIgnore]
        public EffectBase All { get; } = new RPMEffect("RPM sound", FFBPlacement.All);

        protected override IEnumerable<EffectBase> AvailableEffects
        {
            get
            {
                yield return All;
            }
        }

        public override FilterBase Filter => filter;

        public override void SetAudioDefaults(RpmBankOutput output)
        {
        }

        protected override UserControl GetEditControl() => null;

        /// <summary>
        /// Percent; 100 gives the load 1.5 times the throttle.
        /// </summary>
        public double LoadSensitivity
        {
            get => loadSensitivity;
            set { if (loadSensitivity == value) return; loadSensitivity = value; OnPropertyChanged(nameof(LoadSensitivity)); }
        }

        public double CutOff
        {
            get => cutOff;
            set { if (cutOff == value) return; cutOff = value; OnPropertyChanged(nameof(CutOff)); }
        }

        /// <summary>
        /// Percent added to the pitch, e.g. 10 gives 1.1.
        /// </summary>
        public float PitchOffset
        {
            get => pitchOffset;
            set { if (pitchOffset == value) return; pitchOffset = value; OnPropertyChanged(nameof(PitchOffset)); }
        }
    }
}
