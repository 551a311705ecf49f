/*
 * Container for the RPM vibration effect: it exposes one RPMEffect placed on all positions, shapes
 * it with a SplineFilter, starts at gain 20 and returns no container-specific edit control. Its
 * tone defaults enable the high frequency (base 34, high 50), turn on white noise at 40, and set
 * FrequencyBasedOnPreFilter.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    [ShakeItContainerMetadata(92, "RPMs", "Simulates engine RPMS with a full customizable RPM/response curve", "Special")]
    public class RPMContainer : EffectsContainerBase<ToneOutput>
    {
        public RPMContainer()
        {
            Gain = 20;
        }

        [JsonIgnore] public  EffectBase All { get; } = new RPMEffect("RPM vibrations", GameReaderCommon.Enums.FFBPlacement.All);

        protected override IEnumerable<EffectBase> AvailableEffects
        {
            get
            {
                yield return All;
            }
        }


        /// <summary>
        /// One SplineFilter per container; Filter always returns this same instance.
        /// </summary>
        private SplineFilter filter = new SplineFilter();

        public override FilterBase Filter
        {
            get { return filter; }
        }

        protected override UserControl GetEditControl()
        {
            return null;
        }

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
}
