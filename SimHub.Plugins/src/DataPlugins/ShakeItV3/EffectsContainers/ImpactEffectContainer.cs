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
    /// Impacts container: one impact effect mapping the car's velocity change between the low and
    /// high accelerations.
    /// </summary>
    [ShakeItContainerMetadata(3, "Impacts", "Provides feedback on car impacts", "Road")]
    public class ImpactEffectContainer : EffectsContainerBase<ToneOutput>
    {
        private SimpleGammaFilter filter = new SimpleGammaFilter();
        /// <summary>
        /// Defaults give a range from 0.5 to 5; the setters do not check one value against the
        /// other.
        /// </summary>
        private double lowAcceleration = 0.5;
        private double highAcceleration = 5;

        [JsonIgnore]
        public EffectBase Impact { get; } = new ImpactEffect("Impact");

        protected override IEnumerable<EffectBase> AvailableEffects
        {
            get
            {
                // The container holds only this one impact effect.
                yield return Impact;
            }
        }

        public override FilterBase Filter => filter;

        /// <summary>
        /// New audio outputs start at 40.
        /// </summary>
        public override void SetAudioDefaults(ToneOutput output) => output.Frequency = 40;

        protected override UserControl GetEditControl() => new UI.Effects.ImpactEffect { DataContext = this };

        /// <summary>
        /// Lower end of the mapped acceleration range, 0.5 by default.
        /// </summary>
        public double LowAcceleration
        {
            get => lowAcceleration;
            set
            {
                if (lowAcceleration == value)
                    return;
                lowAcceleration = value;
                OnPropertyChanged(nameof(LowAcceleration));
            }
        }

        /// <summary>
        /// Upper end of the mapped acceleration range, 5 by default.
        /// </summary>
        public double HighAcceleration
        {
            get => highAcceleration;
            set
            {
                if (highAcceleration == value)
                    return;
                highAcceleration = value;
                OnPropertyChanged(nameof(HighAcceleration));
            }
        }
    }
}
