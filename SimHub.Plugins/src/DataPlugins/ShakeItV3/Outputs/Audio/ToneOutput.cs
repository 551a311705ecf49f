/*
 * Extends the single-tone settings with a second, higher frequency that the tone can slide toward.
 * It adds optional white-noise jitter and a choice of which effect value drives the slide. It
 * returns a ToneRenderer, which reads these settings on each Update, and it overrides the label to
 * show the frequency range.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio.Renderers;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using Loc = WelraLix.Localization;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio
{
    [Loc.Translate]
    public class ToneOutput : SingleToneOutput
    {
        /// <summary>
        /// Backs UseHighFrequency. The field name differs from the property, and the property name
        /// is the one that is serialized.
        /// </summary>
        private bool useSecondFrequency;
        /// <summary>
        /// With the defaults, switching UseHighFrequency on gives a range from 44 to 50.
        /// </summary>
        private int highFrequency = 50;
        /// <summary>
        /// A noise amount of 10 gives up to ±10 Hz of jitter once UseWhiteNoise is enabled.
        /// </summary>
        private int whiteNoise = 10;
        private bool useWhiteNoise;
        private bool frequencyBasedOnPreFilter;

        protected override UserControl GetEditControl()
        {
            return new UI.Outputs.Audio.ToneOutput() { DataContext = this };
        }

        public override IAudioRenderer GetRenderer(EffectBase effect, EffectsContainerBase container)
        {
            return new ToneRenderer(container, effect, this);
        }

        public bool UseHighFrequency
        {
            get { return useSecondFrequency; }
            set
            {
                if (useSecondFrequency == value) return;
                useSecondFrequency = value;
                // The label text depends on this flag, so the label is notified as well.
                OnPropertyChanged(nameof(FrequencyLabel));
                OnPropertyChanged(nameof(UseHighFrequency));
            }
        }

        /// <summary>
        /// Second frequency that represents the maximum frequency to vary the note
        /// </summary>
        public int HighFrequency
        {
            get { return highFrequency; }
            set
            {
                if (highFrequency == value) return;
                highFrequency = value;
                OnPropertyChanged(nameof(FrequencyLabel));
                OnPropertyChanged(nameof(HighFrequency));
            }
        }

        public int WhiteNoise
        {
            get { return whiteNoise; }
            set
            {
                if (whiteNoise == value) return;
                whiteNoise = value;
                // HasWhiteNoise depends on both WhiteNoise and UseWhiteNoise, so either setter
                // notifies it.
                OnPropertyChanged(nameof(HasWhiteNoise));
                OnPropertyChanged(nameof(WhiteNoise));
            }
        }

        public bool UseWhiteNoise
        {
            get { return useWhiteNoise; }
            set
            {
                if (useWhiteNoise == value) return;
                useWhiteNoise = value;
                OnPropertyChanged(nameof(HasWhiteNoise));
                OnPropertyChanged(nameof(UseWhiteNoise));
            }
        }


        /// <summary>
        /// When set, the renderer maps the effect's input value, rather than its output, onto the
        /// frequency range.
        /// </summary>
        public bool FrequencyBasedOnPreFilter
        {
            get { return frequencyBasedOnPreFilter; }
            set
            {
                if (frequencyBasedOnPreFilter == value) return;
                frequencyBasedOnPreFilter = value;
                OnPropertyChanged(nameof(FrequencyBasedOnPreFilter));
            }
        }

        [JsonIgnore()]
        public override string FrequencyLabel
        {
            get
            {
                if (!UseHighFrequency) return base.FrequencyLabel;
                // For example, a Frequency of 44 and a HighFrequency of 50 read "44 🡒 50hz".
                return $"{Frequency} 🡒 {HighFrequency}hz";
            }
        }
        [JsonIgnore()]
        public bool HasWhiteNoise
        {
            // True only when noise is enabled and its amount is positive; enabled with an amount
            // of 0 gives false.
            get { return UseWhiteNoise && WhiteNoise > 0; }
        }
    }
}
