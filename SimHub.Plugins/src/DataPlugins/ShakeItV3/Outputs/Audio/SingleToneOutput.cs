/*
 * Settings for a single-tone audio output: the frequency, an optional delay and the preemptive
 * mode. Each setting raises change notifications for binding, and Newtonsoft.Json attributes
 * decide what is stored. The class builds the editor and title controls and a SingleToneRenderer
 * for each effect. That renderer reads these settings and sets PrehemptiveActive during its
 * Update.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio.Renderers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Outputs.Audio.Title;
using System.Windows.Controls;
using Loc = WelraLix.Localization;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio
{
    [Loc.Translate]
    public class SingleToneOutput : AudioOutputBase
    {
        /// <summary>
        /// The default tone of 44 is shown by FrequencyLabel as "44hz".
        /// </summary>
        private int frequency = 44;
        private bool usePrehemptiveMode;

        private int delay;
        private bool delayEnabled;
        private bool prehemptiveActive;

        protected override UserControl GetEditControl()
        {
            return new UI.Outputs.Audio.SingleToneOutput() { DataContext = this };
        }

        protected override UserControl GetTitleControl()
        {
            return new TitleToneOutput() { ToneOutput = this };
        }

        public override IAudioRenderer GetRenderer(EffectBase effect, EffectsContainerBase container)
        {
            return new SingleToneRenderer(container, effect, this);
        }

        public bool UsePrehemptiveMode
        {
            get { return usePrehemptiveMode; }
            set
            {
                if (usePrehemptiveMode == value) return;
                usePrehemptiveMode = value;
                OnPropertyChanged(nameof(UsePrehemptiveMode));
            }
        }

        public int Frequency
        {
            get { return frequency; }
            set
            {
                if (frequency == value) return;
                frequency = value;
                // FrequencyLabel is computed from Frequency, so it is notified as well. Subclasses
                // that override the label still get this notification.
                OnPropertyChanged(nameof(FrequencyLabel));
                OnPropertyChanged(nameof(Frequency));
            }
        }
        /// <summary>
        /// Derived text that is excluded from JSON. It is virtual so that ToneOutput can show a
        /// range.
        /// </summary>
        [JsonIgnore()]
        public virtual string FrequencyLabel
        {
            get { return $"{Frequency}hz"; }
        }

        public int Delay
        {
            get { return delay; }
            set
            {
                if (delay == value) return;
                delay = value;
                OnPropertyChanged(nameof(Delay));
            }
        }

        /// <summary>
        /// Populate fills in false when the stored settings leave out this key.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [System.ComponentModel.DefaultValue(false)]
        public bool DelayEnabled
        {
            get { return delayEnabled; }
            set
            {
                if (delayEnabled == value) return;
                delayEnabled = value;
                OnPropertyChanged(nameof(DelayEnabled));
            }
        }

        /// <summary>
        /// Runtime state only. It is not serialized, and its setter is internal so that renderers
        /// in this assembly can set it during Update.
        /// </summary>
        [JsonIgnore()]
        public bool PrehemptiveActive
        {
            get { return prehemptiveActive; }
            internal set
            {
                if (prehemptiveActive == value) return;
                prehemptiveActive = value;
                OnPropertyChanged(nameof(PrehemptiveActive));
            }
        }

        /// <summary>
        /// Newtonsoft.Json calls ShouldSerializeDelay by name, so a Delay of 0 is left out of the
        /// saved settings and reads back as the field default.
        /// </summary>
        public bool ShouldSerializeDelay()
        {
            return Delay > 0;
        }
    }
}
