/*
 * Sends a pulse when the gear changes. The last gear seen is kept across frames, and -99 marks
 * that no gear has been seen yet. On the first valid frame, and after any frame without valid
 * data, the gear is only recorded. The container's GearMode decides which changes count. When one
 * counts, the effect calls AddPulse and returns the gain from GetGain for that frame; otherwise it
 * returns 0.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using System;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    public class GearShiftEffect : EffectBase, IForcedPulseEffect, IPulseEffect
    {
        /// <summary>
        /// Sentinel -99: no gear recorded yet, so the next frame cannot count as a change.
        /// </summary>
        private int lastgear = -99;
        /// <summary>
        /// Used only in GearMode.Always to debounce the step out of neutral (gear 0).
        /// </summary>
        private DateTime lastGearchange;

        public GearShiftEffect(string name) : base(name, GameReaderCommon.Enums.FFBPlacement.Chassis)
        {
        }

        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps)
        {
            return caps.Gear;
        }

        public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainerBase)
        {
            GearEffectContainer container = effectsContainerBase as GearEffectContainer;

            if (data?.GameRunning == true && data.OldData != null && calibratedFeedback != null)
            {
                try
                {
                    // Gear 0 is treated as neutral. Example: 3→0 fires in WhenDesengagingGear
                    // only; 0→4 fires in WhenEngagingGear only; 3→4 fires in both.
                    if (lastgear != -99 && calibratedFeedback.Data.Gear != lastgear)
                    {
                        switch (container.GearMode)
                        {
                            case GearMode.WhenDesengagingGear:
                                if (lastgear != 0)
                                {
                                    this.AddPulse();
                                    return GetGain(data, container);
                                }
                                break;
                            case GearMode.WhenEngagingGear:
                                if (calibratedFeedback.Data.Gear != 0)
                                {
                                    this.AddPulse();
                                    return GetGain(data, container);
                                }
                                break;
                            case GearMode.Always:
                                // In Always mode, leaving a real gear always fires, but leaving
                                // neutral fires only after EngagingDebouningTime ms since the last
                                // pulse. Example: 3→0 at t and 0→4 at t+50 ms with a 100 ms
                                // debounce gives one pulse for the whole shift.
                                if (lastgear != 0 || (DateTime.UtcNow - lastGearchange).TotalMilliseconds > container.EngagingDebouningTime)
                                {
                                    this.AddPulse();
                                    lastGearchange = DateTime.UtcNow;
                                    return GetGain(data, container);
                                }
                                break;
                        }
                    }
                }
                finally
                {
                    // The finally block also runs after the returns above, so the new gear is
                    // stored and each change fires at most once.
                    if (calibratedFeedback.Data.Gear != lastgear)
                    {
                        lastgear = calibratedFeedback.Data.Gear;
                    }
                }
            }
            else
            {
                // Invalid data clears the remembered gear, so the first valid frame afterwards
                // does not fire a pulse.
                lastgear = -99;
            }

            return 0;
        }

        /// <summary>
        /// Returns 0.5 when RPM modulation is on and the min/max RPM percent range is valid (min
        /// &lt; max), otherwise 1.
        /// </summary>
        private static double GetGain(GameData data, GearEffectContainer c)
        {
            if (c.ModulateGainUsingRpms && c.MinFeedbackRpmPercent < c.MaxFeedbackRpmPercent)
            {
                double rpmRatio = data.NewData.Rpms / (data.NewData.MaxRpm + 2); // 2 is for messed up games that spikes the rpm above max sometimes
                (c.MinFeedbackRpmPercent / 100d).Offset(c.MaxFeedbackRpmPercent / 100d, rpmRatio);
                return 0.5;
            }
            else
            {
                return 1;
            }

        }
    }
}
