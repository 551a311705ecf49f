/*
 * Produces a value from engine RPM only while the game reports gear grinding, and 0 in every other
 * case.
 */
using GameReaderCommon;
using System.Linq;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    public class GearGrindingEffect : EffectBase
    {
        public GearGrindingEffect(string name) : base(name, GameReaderCommon.Enums.FFBPlacement.All) {}

        public override bool GetIsSupportedOnCurrentGame(GameReaderCommon.Feedback.FeedbackCapabilities caps)
        {
            return caps.GearGrinding;
        }


        public override double GetEffectValue(GameData data, Calibration.CalibratedFeedbackData calibratedFeedback, EffectsContainers.EffectsContainerBase effectsContainerBase)
        {
            // Both the capabilities passed here and those carried by calibratedFeedback must
            // report gear grinding.
            if (data?.GameRunning == true && data.OldData != null && calibratedFeedback != null && calibratedFeedback.FeedbackCapabilities.GearGrinding)
            {
                if (calibratedFeedback.Data.GearGrinding > 0)
                {
                    // The RPM percent goes to Offset with 0 and 0.8 as its other arguments.
                    return MathExtensions.Offset(0, 0.8, calibratedFeedback.Data.RPMPercent);
                }
                else
                {
                    return 0;
                }
            }
            return 0;
        }
    }
}
