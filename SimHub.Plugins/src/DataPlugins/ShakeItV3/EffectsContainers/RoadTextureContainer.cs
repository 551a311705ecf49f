/*
 * Container for the road texture effect: one RoadTextureEffect, passed through a SimpleGammaFilter
 * with default settings and output as a tone starting at gain 20. The saved Grain, LowSpeed and
 * HighSpeed values are edited through the RoadTexture control, which binds to the container
 * itself. Each setter skips Notify when the value is unchanged.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects;
using System.Windows.Controls;
using System.Windows;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    [ShakeItContainerMetadata(91, "Simulated road texture", "Simulate the road texture based on speed", "Special")]
    public class RoadTextureContainer : EffectsContainerBase<ToneOutput>
    {
        public RoadTextureContainer()
        {
            Gain = 20;
        }

        /// <summary>
        /// JsonIgnore keeps the effect out of saved settings. It is typed as RoadTextureEffect
        /// rather than EffectBase, so the concrete type is reachable without a cast.
        /// </summary>
        [JsonIgnore] public RoadTextureEffect All { get; } = new RoadTextureEffect("Road texture");

        protected override IEnumerable<EffectBase> AvailableEffects
        {
            get
            {
                yield return All;
            }
        }

        private SimpleGammaFilter filter = new SimpleGammaFilter();
        private double _grain = 50;

        public double Grain
        {
            get { return _grain; }
            set
            {
                if (_grain == value)
                    return;
                _grain = value;
                this.Notify(() => Grain);
            }
        }

        public override FilterBase Filter
        {
            get { return filter; }
        }

        protected override UserControl GetEditControl()
        {
            return new RoadTexture()
            {
                DataContext = this
            };
        }

        /// <summary>
        /// The default speed range is 5 to 120. The setters accept any integer and do not keep
        /// LowSpeed below HighSpeed.
        /// </summary>
        private int _lowSpeed = 5;
        private int _highSpeed = 120;


        public int LowSpeed
        {
            get { return _lowSpeed; }
            set
            {
                if (_lowSpeed == value)
                    return;
                _lowSpeed = value;
                this.Notify(() => LowSpeed);
            }
        }

        public int HighSpeed
        {
            get { return _highSpeed; }
            set
            {
                if (_highSpeed == value)
                    return;
                _highSpeed = value;
                this.Notify(() => HighSpeed);
            }
        }

        /// <summary>
        /// Enables the high-frequency option with a base frequency of 50 and a high frequency of
        /// 44. Tone settings not assigned here keep whatever values the output already had.
        /// </summary>
        public override void SetAudioDefaults(ToneOutput output)
        {
            output.UseHighFrequency = true;

            output.Frequency = 50;
            output.HighFrequency = 44;
        }
    }
}
