/*
 * Defines a motor-mode container that offers a single wind effect, uses no filter and is allowed
 * to run out of a game. Its two settings raise a property change only when the value really
 * changes. Its edit control binds to the container itself.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    /// <summary>
    /// A fan at a fixed power, also out of a game unless OnlyWhenInRace.
    /// </summary>
    [ShakeItContainerMetadata(43, "Static wind", "Provides a constant wind", "Speed/Wind", OutputMode.Motors)]
    public class StaticWindContainer : EffectsContainerBase<ToneOutput>
    {
        private int windPower = 50;
        private bool onlyWhenInRace = true;

        /// <summary>
        /// Created once per container and excluded from JSON, so a loaded container gets a fresh
        /// effect rather than a saved one.
        /// </summary>
        [JsonIgnore]
        public EffectBase Wind { get; } = new StaticWindEffect();

        protected override IEnumerable<EffectBase> AvailableEffects
        {
            get
            {
                // The only effect offered, and the same instance on every enumeration.
                yield return Wind;
            }
        }

        /// <summary>
        /// The effect gives the power itself, so no filter shapes it.
        /// </summary>
        public override FilterBase Filter => null;

        public override bool IsAllowedOutOfGame => true;

        /// <summary>
        /// Tone outputs of this container default to a frequency of 40.
        /// </summary>
        public override void SetAudioDefaults(ToneOutput output) => output.Frequency = 40;

        protected override UserControl GetEditControl() => new UI.Effects.StaticWind { DataContext = this };

        /// <summary>
        /// Percent of the fan power.
        /// </summary>
        public int WindPower
        {
            get => windPower;
            // Starts at 50, and the setter stores any value without clamping it.
            set { if (windPower == value) return; windPower = value; OnPropertyChanged(nameof(WindPower)); }
        }

        public bool OnlyWhenInRace
        {
            get => onlyWhenInRace;
            set { if (onlyWhenInRace == value) return; onlyWhenInRace = value; OnPropertyChanged(nameof(OnlyWhenInRace)); }
        }
    }
}
