/*
 * Defines one vibration effect container for flight sims that drives a tone output, with
 * registration details given by its metadata attribute. The container offers a single effect,
 * applies a gamma filter, and keeps a sensitivity setting that notifies listeners when it changes.
 * It also sets the audio defaults for its output and builds an edit control bound to this
 * instance.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects;
using System.Collections.Generic;
using System.Windows.Controls;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    [ShakeItContainerMetadata(14, "Flight sims : Wings load", "Vibrations when changing direction", "Flight sims", OutputMode.Any, false, DeviceTarget.Generic, DeviceTarget.None)]
    public partial class FlightsWingsLoadContainer : EffectsContainerBase<ToneOutput>
    {
        [JsonIgnore]
        public override FeedbackCapabilities FeedbackCapabilities
        {
            get
            {
                return base.FeedbackCapabilities;
            }
        }

        /// <summary>
        /// Does nothing, so calling it does not reset Sensitivity.
        /// </summary>
        public override void LoadDefaultSettings()
        {
        }

        /// <summary>
        /// The Filter property returns this same instance on every read.
        /// </summary>
        private readonly GammaFilter filter = new GammaFilter { GammaValue = 1.0 };

        [JsonIgnore]
        public EffectBase All { get; } =  new FlightsWingsLoadEffect("All", FFBPlacement.None);

        private double sensitivity = 50;

        public FlightsWingsLoadContainer() 
        {
        }

        protected override IEnumerable<EffectBase> AvailableEffects
        {
            get
            {
                // Only this one effect is yielded, and it is the instance created once per
                // container.
                yield return All;
            }
        }

        public override FilterBase Filter => filter;

        public override void SetAudioDefaults(ToneOutput output)
        {
            // After these assignments, high frequency is on at 30, the base frequency is 50, and
            // white noise is on at 10.
            output.UseHighFrequency = false;
            output.Frequency = 50;
            output.UseHighFrequency = true;
            output.HighFrequency = 30;
            output.WhiteNoise = 10;
            output.UseWhiteNoise = true;
        }

        public double Sensitivity
        {
            get => sensitivity;
            set
            {
                // Skips the change event when the value is unchanged, so setting 50 on a new
                // container raises nothing.
                if (sensitivity == value) return;
                sensitivity = value;
                OnPropertyChanged(nameof(Sensitivity));
            }
        }

        /// <summary>
        /// A new control is built on each call and is handed this container.
        /// </summary>
        protected override UserControl GetEditControl() => new FlightsWingsLoad { FlightsWingsLoadContainer = this };
    }
}
