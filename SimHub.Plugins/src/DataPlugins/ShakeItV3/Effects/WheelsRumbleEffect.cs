/*
 * Per-wheel rumble strip and grass effect. It reads the game's rumble level and grass/gravel flag
 * at the wheel's index. For each placement it keeps the time the wheel went onto grass, so output
 * can fade while the wheel stays there. The random source is static and shared by all instances.
 */
using System;
using System.Collections.Generic;
using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects.Helpers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    public class WheelsRumbleEffect : EffectBase, IPulseEffect
    {
        static Random random = new Random();
        /// <summary>
        /// Keyed by placement; null means the wheel is not on grass or gravel.
        /// </summary>
        private Dictionary<FFBPlacement, DateTime?> onGrassSince = new Dictionary<FFBPlacement, DateTime?>();

        public WheelsRumbleEffect(string name, FFBPlacement location) : base(name, location)
        {
        }

        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps)
        {
            return caps.WheelsRumble;
        }

        /// <summary>
        /// Full output while the wheel is on a rumble strip (the game's rumble level, 0 to 1, as a
        /// percentage). On grass or gravel the output is uneven, half to full level with random
        /// full pulses, and fades by the container's ramp-down while the wheel stays there.
        /// </summary>
        public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainer)
        {
            if (data?.GameRunning != true || data.OldData == null || calibratedFeedback == null)
                return 0;
            var c = effectsContainer as IWheelsRumbleContainer;
            var index = EffectHelper.PlacementToIndex(Placement);
            var rumble = calibratedFeedback.Data.WheelRumble[index];
            // Grass counts only while there is rumble, so the grass flag alone gives no output.
            var inGrass = calibratedFeedback.Data.WheelInGrassOrGravel[index] && rumble > 0;
            // The ramp is computed before the zero-rumble return, so the grass timer is cleared on
            // those frames too; otherwise a later grass spell would fade from a stale start time.
            // Without a rumble container the factor is 1 and the timer is not touched.
            var rampDown = c != null ? GetGrassRampownFactor(c, Placement, inGrass) : 1;
            if (rumble <= 0)
                return 0;
            if (inGrass)
                return 100 * rumble * rampDown * Math.Max(GetGrassRandomizer(), IsAddGrassPulse());
            return 100 * rumble;
        }

        private double GetGrassRampownFactor(IWheelsRumbleContainer c, FFBPlacement placement, bool IsOnAnythingElseThanRumbleStrip)
        {
            //Ramping
            if (IsOnAnythingElseThanRumbleStrip)
            {
                // Keeps the first entry time while the wheel stays on grass; GetValueOrDefault
                // gives null for a placement not seen before.
                onGrassSince[placement] = onGrassSince.GetValueOrDefault(placement) ?? DateTime.UtcNow;
            }
            else
            {
                onGrassSince[placement] = null;
            }

            if (c.UseVibrationRampDown)
            {
                // Offset gets elapsed grass time plus 500 ms against a span from 0 to
                // RampDownDelay + 500, and the result is subtracted from 1.
                double RampDownFactor = onGrassSince[placement] != null
                        ? (1d - ((0d).Offset(c.RampDownDelay + 500, 500 + (DateTime.UtcNow - onGrassSince[placement].Value).TotalMilliseconds)))
                        : 0;
                // Blends between RampDownTo percent and full level. Example: RampDownTo 30 gives 1
                // at factor 1 and 0.3 at factor 0.
                return (RampDownFactor * (1 - c.RampDownTo / 100)) + (c.RampDownTo / 100);
            }
            // With ramp-down off, grass output never fades.
            return 1;
        }

        private static double GetGrassRandomizer()
        {
            // Uniform in [0.5, 1).
            return ((random.NextDouble() * 0.5) + 0.5);
        }

        private static double IsAddGrassPulse()
        {
            // 1 when NextDouble exceeds 0.8, which is about 20% of frames.
            return random.NextDouble() > 0.8 ? 1 : 0;
        }

        private int GetPlacementMismatch(FFBPlacement i)
        {
            return !(i == Placement) ? 1 : 0;
        }
    }
}
