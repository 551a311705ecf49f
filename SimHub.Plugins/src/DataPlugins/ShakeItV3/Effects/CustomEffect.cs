using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using System;
using System.Linq;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    /// <summary>
    /// Represents a custom effect whose value and frequency are computed from user formulas.
    /// </summary>
    public class CustomEffect : EffectBase
    {
        /// <summary>
        /// Null when frequencies are not forced; -1 when the frequency formula gives no value.
        /// </summary>
        private double? targetFrequency;

        /// <summary>
        /// Gets the target frequency.
        /// </summary>
        [JsonIgnore]
        public double? TargetFrequency
        {
            get => targetFrequency;
            set
            {
                // Change events fire only on real changes, including changes to or from null.
                if (Nullable.Equals(targetFrequency, value))
                    return;

                targetFrequency = value;
                NotifyPropertyChanged(nameof(TargetFrequency));
            }
        }

        [JsonIgnore]
        public CustomEffectContainer CustomEffectContainer { get; }

        [JsonIgnore]
        public Func<ExpressionValue> ValueAccessor { get; }

        [JsonIgnore]
        public Func<ExpressionValue> FrequencyAccessor { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Effect" /> class.
        /// </summary>
        /// <param name="customEffectContainer">The effect container using this effect</param>
        /// <param name="name">The friendly name of the effect.</param>
        /// <param name="location">The location.</param>
        /// <param name="accessor">The value formula accessor.</param>
        /// <param name="frequencyAccessor">The frequency formula accessor.</param>
        public CustomEffect(CustomEffectContainer customEffectContainer, string name, FFBPlacement location, Func<ExpressionValue> accessor, Func<ExpressionValue> frequencyAccessor)
            : base(name, location)
        {
            this.CustomEffectContainer = customEffectContainer;
            this.ValueAccessor = accessor;
            this.FrequencyAccessor = frequencyAccessor;
        }

        /// <summary>
        /// Gets if the effect is supported on the current game.
        /// </summary>
        /// <param name="caps">The feedback capabilities of the game.</param>
        /// <returns></returns>
        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps) => true;

        /// <summary>
        /// Gets the effect value from the specified deltas.
        /// </summary>
        /// <param name="data">The current game data.</param>
        /// <param name="calibratedFeedback">The calibrated feedback data.</param>
        /// <param name="effectsContainerBase">The effects container.</param>
        public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainerBase)
        {
            // check conditions
            if ((data?.GameRunning == true &&
                data?.OldData is not null &&
                calibratedFeedback != null) || (CustomEffectContainer.AlwaysExecute && CustomEffectContainer.IsAllowedOutOfGame))
            {
                try
                {
                    NCalcEngineBase engine = effectsContainerBase.ParentProfile.Engine;
                    if (engine == null)
                    {
                        // A missing engine is logged every frame it occurs and gives no output.
                        Logging.Current.Error($"Shakeit formula error : engine is null");
                        return 0;
                    }

                    if (CustomEffectContainer.ForceFrequencies)
                    {
                        // Frequency is evaluated before the value, so the frequency is set even if
                        // value parsing fails afterward.
                        TargetFrequency = engine.ParseValueOrDefault(FrequencyAccessor(), -1);
                    }
                    else
                    {
                        TargetFrequency = null;
                    }

                    // The label built here names the container and profile.
                    var value = engine.ParseValueOrDefault(ValueAccessor(), 0, () => $"{CustomEffectContainer.ContainerName} {CustomEffectContainer.ParentProfile.Name}");
                    // Formulas work in percent: 75 gives 0.75, and negative results become 0;
                    // there is no upper clamp.
                    return Math.Max(0, value / 100);
                }
                catch (Exception ex)
                {
                    // Any formula exception is logged and gives 0 for that frame, so one bad
                    // formula cannot stop the effect loop.
                    Logging.Current.Error($"Shakeit formula error : {ex.ToString()}");
                    return 0;
                }
            }
            else
                return 0;
        }
    }
}
