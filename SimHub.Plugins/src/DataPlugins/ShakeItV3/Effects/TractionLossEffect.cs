/*
 * Measures sideways sliding as the ratio of lateral speed to forward speed and scales it with
 * ground speed. It returns 0 while the car is airborne and for negative ratios on this channel.
 * The Left placement negates the ratio, so each side reacts to sliding in opposite directions.
 */
using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using System;
using System.Collections.Generic;
using System.Linq;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    public class TractionLossEffect : EffectBase
    {
        public TractionLossEffect(string name, FFBPlacement location) : base(name, location) { }

        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps)
        {
            return caps.LocalVelocity;
        }

        public override double GetEffectValue(GameData data, Calibration.CalibratedFeedbackData calibratedFeedback, EffectsContainers.EffectsContainerBase effectsContainerBase)
        {
            if (data?.GameRunning == true && data.NewData != null && data.OldData != null && calibratedFeedback != null)
            {
                var caps = calibratedFeedback.FeedbackCapabilities;
                var feedbackData = data.NewData.FeedbackData;

                if (caps.LocalVelocity)
                { 
                    if (feedbackData.IsFlying > 0)
                        return 0;

                    // Forward speed has a floor of 0.1: lateral 2 and forward 20 give 0.1, while
                    // lateral 1 with forward 0 or reversing gives 10.
                    var slipRatio = feedbackData.LocalVelocity.Lateral / Math.Max(0.1, feedbackData.LocalVelocity.Forward);

                    if(this.Placement == FFBPlacement.Left)
                        slipRatio = -slipRatio;

                    // The signed ratio is recorded with four decimals under "ratio" for this
                    // placement.
                    AddOrUpdateMetric(this.Placement, "ratio", slipRatio.ToString("0.0000"));
                    // A null ground speed becomes 0 before Offset(0, 5) is applied, and that
                    // result scales the positive part of the ratio.
                    return Math.Max(0, slipRatio) * feedbackData.GroundSpeed.GetValueOrDefault().Offset(0, 5);
                    
                }
            }
            return 0;
        }
    }
}
