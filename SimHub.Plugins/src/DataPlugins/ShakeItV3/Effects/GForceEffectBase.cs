/*
 * Base for effects driven by a g-force that the subclass supplies through GetForce. Each call
 * while driving flips the force to the chosen sign, raises a remembered peak by at most 0.1 per
 * call, and writes that peak to the container. It then sends the force to Offset with the
 * container's LowForce and either HighForce or an automatic upper bound based on the peak.
 * ResetData clears the peak.
 */
using GameReaderCommon;
using System;
using System.Linq;
using TaltaZa.Extensions;
using GameReaderCommon.Enums;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    public abstract class GForceEffectBase : EffectBase
    {
        public GForceEffectBase(bool sign, string name, FFBPlacement placement) : base(name, placement)
        {
            this.sign = sign;
        }

        /// <summary>
        /// When sign is false the force is negated, so the effect responds to forces in the
        /// opposite direction.
        /// </summary>
        public bool sign { get; }
        /// <summary>
        /// The highest force seen so far; it only goes down when ResetData runs.
        /// </summary>
        double MaxG = 0;


        public override void ResetData()
        {
            MaxG = 0d;
        }


        public override double GetEffectValue(GameData data, Calibration.CalibratedFeedbackData calibratedFeedback, EffectsContainers.EffectsContainerBase effectsContainer)
        {
            // Nothing happens unless the game is running, not paused, not in a menu, and the car
            // is moving faster than 1 km/h in either direction.
            if (data.GameRunning && !data.GamePaused && !data.GameInMenu && Math.Abs(data.NewData.SpeedKmh) > 1)
            {
                var force = this.GetForce(data) * (this.sign ? 1 : -1);

                if (force > MaxG)
                {
                    // Because force is above MaxG here, this is min(MaxG + 0.1, force): from 0, a
                    // steady 1.5 g takes 15 calls to reach 1.5.
                    MaxG = Math.Min(MaxG + 0.1, Math.Max(force, MaxG));
                }

                var container = (effectsContainer as EffectsContainers.GForceContainerBase);

                container.CurrentAutoMaxG = MaxG;
                double autoMaxG = container.HighForce;

                if (container.AutoMaxG == true)
                {
                    // Example: LowForce 0.5, MaxG 3 and MaxGPercent 120 give max(2.5, 3.6) = 3.6;
                    // with MaxG 1 the result stays at the 2.5 floor.
                    autoMaxG = Math.Max((effectsContainer as EffectsContainers.GForceContainerBase).LowForce + 2, MaxG * container.MaxGPercent / 100.0); // Lowest setting is start + 2G
                }

                return MathExtensions.Offset((effectsContainer as EffectsContainers.GForceContainerBase).LowForce, autoMaxG, force);
            }
            return 0;
        }

        protected abstract double GetForce(GameData data);
    }
}
