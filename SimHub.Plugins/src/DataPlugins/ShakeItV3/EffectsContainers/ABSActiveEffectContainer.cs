/*
 * Defines the ABS Active container: one ABS effect played through a single tone output and shaped
 * by an 80-long pulse filter. The pulse is lengthened only when the game updates fast and the
 * output uses prehemptive mode.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;
using Newtonsoft.Json;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    [ShakeItContainerMetadata(21, "ABS Active", "Provides feedback when ABS is currently active", "Slip and lock",
    OutputMode.Any)]
    public class ABSActiveEffectContainer : EffectsContainerBase<SingleToneOutput>
    {
        protected override IEnumerable<EffectBase> AvailableEffects
        {
            get
            {
                yield return ABSActive;
            }
        }

        [JsonIgnore]
        public EffectBase ABSActive { get; } = new ABSActiveEffect();

        private PulseFilter filter = new PulseFilter()
        {
            Duration = 80,
        };

        public ABSActiveEffectContainer()
        {
            Gain = 100;
            // Adds 34 to the pulse only when the update interval is below 20 and the output is a
            // SingleToneOutput with UsePrehemptiveMode on. ?? binds before ?:, so a missing output
            // counts as false.
            filter.AdditionnalDuration = () =>
            {
                if (PluginManager.Instance.GameManager.UpdateInterval < 20)
                {
                    return  (Output as SingleToneOutput)?.UsePrehemptiveMode ?? false ? 34 : 0;
                }
                else
                {
                    return 0;
                }
            };
        }

        public override FilterBase Filter => filter;

        protected override UserControl GetEditControl() => null;

        public override void SetAudioDefaults(SingleToneOutput output)
        {
            // Prehemptive mode defaults to off, so the extra pulse duration stays 0 until it is
            // turned on.
            output.Frequency = 44;
            output.UsePrehemptiveMode = false;
        }

        /// <summary>
        /// The test length is whatever the pulse filter reports, including any added duration.
        /// </summary>
        public override double GetTestDuration() => Filter.GetTestDuration();
    }
}
