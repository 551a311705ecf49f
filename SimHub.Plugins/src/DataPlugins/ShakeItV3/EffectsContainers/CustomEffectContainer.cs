using System.Collections.Generic;
using System.Windows.Controls;
using GameReaderCommon.Enums;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    /// <summary>
    /// An effect whose value (in percent) and, optionally, frequency come from the user's formulas.
    /// </summary>
    [ShakeItContainerMetadata(90, "Custom effect", "Provides feedback computed from a formula", "Special")]
    public class CustomEffectContainer : EffectsContainerBase<ToneOutput>
    {
        private SimpleGammaFilter filter = new SimpleGammaFilter();
        private bool alwaysExecute;
        private bool forceFrequencies;

        public CustomEffectContainer()
        {
            // The formulas are passed as getters, so a ValueFormula or FrequencyFormula replaced
            // later still reaches the effect.
            Custom = new CustomEffect(this, "Custom", FFBPlacement.All, () => ValueFormula, () => FrequencyFormula);
        }

        [JsonIgnore]
        public EffectBase Custom { get; }

        protected override IEnumerable<EffectBase> AvailableEffects
        {
            get
            {
                // This container holds a single effect.
                yield return Custom;
            }
        }

        /// <summary>
        /// The effect value formula, in percent.
        /// </summary>
        public ExpressionValue ValueFormula { get; set; } = new ExpressionValue();

        /// <summary>
        /// The frequency formula, used when ForceFrequencies is on.
        /// </summary>
        public ExpressionValue FrequencyFormula { get; set; } = new ExpressionValue();

        /// <summary>
        /// Runs the formula also out of a game.
        /// </summary>
        public bool AlwaysExecute
        {
            get => alwaysExecute;
            set { if (alwaysExecute == value) return; alwaysExecute = value; OnPropertyChanged(nameof(AlwaysExecute)); }
        }

        public bool ForceFrequencies
        {
            get => forceFrequencies;
            set { if (forceFrequencies == value) return; forceFrequencies = value; OnPropertyChanged(nameof(ForceFrequencies)); }
        }

        /// <summary>
        /// Out of a game, this effect runs only while AlwaysExecute is on.
        /// </summary>
        public override bool IsAllowedOutOfGame => AlwaysExecute;

        /// <summary>
        /// Frequencies are forced only while ForceFrequencies is on, and that is when
        /// FrequencyFormula applies.
        /// </summary>
        public override bool AreFrequenciesForced => ForceFrequencies;

        public override FilterBase Filter => filter;

        /// <summary>
        /// New audio outputs start at 40.
        /// </summary>
        public override void SetAudioDefaults(ToneOutput output) => output.Frequency = 40;

        protected override UserControl GetEditControl() => new UI.Effects.Custom { DataContext = this };
    }
}
