using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using System.Linq;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    /// <summary>
    /// Represents the missed gear effect which applies when the gearbox stays in neutral after a gear was engaged
    /// </summary>
    public class MissedGearEffect : EffectBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Effect" /> class.
        /// </summary>
        public MissedGearEffect(string name) : base(name, FFBPlacement.Left)
        {
        }

        /// <summary>
        /// Gets if the effect is supported on the current game.
        /// </summary>
        /// <param name="caps">The feedback capabilities of the game.</param>
        /// <returns></returns>
        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps) => caps.RPM && caps.Gear;

        /// <summary>
        /// Gets the effect value from the specified deltas.
        /// </summary>
        /// <param name="data">The current game data.</param>
        /// <param name="calibratedFeedback">The calibrated feedback data.</param>
        /// <param name="effectsContainerBase">The effects container base.</param>
        public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainerBase)
        {
            // The cast gives null for any other container type, and reading GearEngaged would then
            // throw.
            GearMissedContainer container = effectsContainerBase as GearMissedContainer;

            // check conditions
            if (data?.GameRunning == true && data?.OldData is not null && calibratedFeedback != null && data.NewData.Gear == "N" && data.NewData.Clutch < 20 && container.GearEngaged)
                return data.NewData.Rpms / (data.NewData.MaxRpm + 1);
            else
                return 0;
        }
    }
}
