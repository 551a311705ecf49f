/*
 * Combines several effects into one effect and builds named speaker layouts from a set of placed
 * effects. An EffectAggregator holds a fixed list of child effects: its value is the largest child
 * value, it counts as supported if any child is, and its pulse readers merge the children's pulse
 * counters. GetEffectsAggregators looks at which placements are present and returns layout names
 * mapped to lists of effects, which are either the input effects themselves or new aggregators
 * built from them. Reading pulse data through an aggregator clears the children's counters, so
 * each frame should read it once.
 */
using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using System;
using System.Collections.Generic;
using System.Linq;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    public class EffectAggregator : EffectBase
    {
        /// <summary>
        /// True when every child is a pulse effect; LINQ All also gives true for an empty list.
        /// </summary>
        public bool HasPulses => AggregatedEffects.All(i => i is IPulseEffect);
        public bool HasForcedPulses => AggregatedEffects.All(i => i is IForcedPulseEffect);
        /// <summary>
        /// Sums the children's pending pulse counts, with 0 for non-pulse children; each child's
        /// count is reset by the read.
        /// </summary>
        public int GetPulses() => AggregatedEffects.Sum(i => (i as IPulseEffect)?.GetPulses() ?? 0);
        /// <summary>
        /// Takes the strongest pending gain across the pulse children, and clears each child's gain
        /// as it reads it.
        /// </summary>
        public double GetPulsesGain() => AggregatedEffects.Max(i => (i as IPulseEffect)?.GetPulsesGain() ?? 0);
        /// <summary>
        /// Returns the first non-null sync key among the pulse children; reading a key does not
        /// clear it.
        /// </summary>
        public Guid? GetPulseSyncKey() => AggregatedEffects.OfType<IPulseEffect>().FirstOrDefault(i => i?.GetPulseSyncKey() != null)?.GetPulseSyncKey();
        /// <summary>
        /// As with gain, the highest pending frequency wins and each child's stored frequency is
        /// cleared by the read.
        /// </summary>
        public double GetPulsesFrequency() => AggregatedEffects.Max(i => (i as IPulseEffect)?.GetPulsesFrequency() ?? 0);
        public double GetPulsesBackgroundFrequency() => AggregatedEffects.Max(i => (i as IPulseEffect)?.GetPulsesBackgroundFrequency() ?? 0);
        public double GetPulsesBackgroundGain() => AggregatedEffects.Max(i => (i as IPulseEffect)?.GetPulsesBackgroundGain() ?? 0);

        public EffectAggregator(IEnumerable<EffectBase> effects, FFBPlacement placement) : base("dummy", placement)
        {
            AggregatedEffects = effects.ToList();;
        }

        public EffectAggregator(FFBPlacement placement, params EffectBase[] effects) : base("dummy", placement)
        {
            AggregatedEffects = effects.ToList();
        }
        /// <summary>
        /// The display name comes only from Placement; the "dummy" name passed to the base
        /// constructor is not used here.
        /// </summary>
        public override string Name => Placement switch
        {
            FFBPlacement.All => "All",
            FFBPlacement.Front => "Front",
            FFBPlacement.Rear => "Rear",
            FFBPlacement.Left => "Left",
            FFBPlacement.Right => "Right",
            FFBPlacement.FrontLeft => "Front left",
            FFBPlacement.FrontRight => "Front right",
            FFBPlacement.RearLeft => "Rear left",
            FFBPlacement.RearRight => "Rear right",
            _ => "Unknown"
        };

        public IEnumerable<EffectBase> AggregatedEffects { get; }

        /// <summary>
        /// The children are evaluated in list order, and the aggregate is the largest of their
        /// values.
        /// </summary>
        public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainers.EffectsContainerBase effectsContainer)
        {
            return AggregatedEffects.Max(i => i.GetEffectValue(data, calibratedFeedback, effectsContainer));
        }

        /// <summary>
        /// One supported child is enough for the whole group to be offered.
        /// </summary>
        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps)
        {
            return AggregatedEffects.Any(i => i.GetIsSupportedOnCurrentGame(caps));
        }

        /// <summary>
        /// Example: with FrontLeft, FrontRight, RearLeft and RearRight effects, the result holds
        /// "Corners" with the four effects unchanged, "Left/Right" with FL+RL and FR+RR
        /// aggregators, "Front/Rear" with FL+FR and RL+RR aggregators, and "Mono" with one All
        /// aggregator.
        /// </summary>
        public static Dictionary<string, List<EffectBase>> GetEffectsAggregators(IEnumerable<EffectBase> availableEffects)
        {
            List<EffectBase> effectsList = availableEffects.ToList();
            Dictionary<string, List<EffectBase>> effectAggregators = new Dictionary<string, List<EffectBase>>();
            if (effectsList.Any(i => i.Placement == FFBPlacement.Front))
            {
                if (effectsList.Any(i => i.Placement == FFBPlacement.Rear))
                {
                    // When Front and Rear effects both exist, the input effects are used as they
                    // are for this layout.
                    effectAggregators.Add("Front/Rear", availableEffects.ToList());
                    // If the input also holds Left and Right effects, the Left/Right branch sets
                    // "Mono" again with the same content.
                    effectAggregators.Add("Mono", new List<EffectBase>() { new EffectAggregator(effectsList, FFBPlacement.All) });
                }
            }
            // Left and Right effects give a "Left/Right" layout made from the input effects;
            // "Mono" is set by index so it replaces any earlier entry.
            if (effectsList.Any(i => i.Placement == FFBPlacement.Left))
            {
                if (effectsList.Any(i => i.Placement == FFBPlacement.Right))
                {
                    effectAggregators.Add("Left/Right", availableEffects.ToList());
                    effectAggregators["Mono"] = new List<EffectBase>() { new EffectAggregator(effectsList, FFBPlacement.All) };
                }
            }
            // Only FrontLeft and RearRight are checked here, but FrontRight and RearLeft are also
            // looked up with First below.
            if (effectsList.Any(i => i.Placement == FFBPlacement.FrontLeft))
            {
                if (effectsList.Any(i => i.Placement == FFBPlacement.RearRight))
                {
                    effectAggregators.Add("Corners", availableEffects.ToList());
                    effectAggregators.Add("Left/Right", new List<EffectBase>()
                    {
                        new EffectAggregator(
                            FFBPlacement.Left,
                            effectsList.First(i => i.Placement == FFBPlacement.FrontLeft),
                            effectsList.First(i => i.Placement == FFBPlacement.RearLeft)),
                        new EffectAggregator(
                            FFBPlacement.Right,
                            effectsList.First(i => i.Placement == FFBPlacement.FrontRight),
                            effectsList.First(i => i.Placement == FFBPlacement.RearRight))
                    });
                    effectAggregators.Add("Front/Rear", new List<EffectBase>()
                    {
                        new EffectAggregator(
                            FFBPlacement.Front,
                            effectsList.First(i => i.Placement == FFBPlacement.FrontLeft),
                            effectsList.First(i => i.Placement == FFBPlacement.FrontRight)),
                        new EffectAggregator(
                            FFBPlacement.Rear,
                            effectsList.First(i => i.Placement == FFBPlacement.RearLeft),
                            effectsList.First(i => i.Placement == FFBPlacement.RearRight))
                    });
                    effectAggregators.Add("Mono", new List<EffectBase>() { new EffectAggregator(effectsList, FFBPlacement.All) });
                }
            }
            return effectAggregators;
        }
    }
}
