/*
 * Turns sudden velocity changes into a short held peak and a pulse, for rFactor 2 titles that
 * report local velocity. Each frame maps the velocity change into a 0–1 value, records it with a
 * timestamp, and returns the largest value still held in the history. SetPostFilterValue adds a
 * pulse whenever the value after filtering reaches 1.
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
    public class ImpactEffect : EffectBase, IPulseEffect
    {
        /// <summary>
        /// Recent impact values with the UTC time each was recorded.
        /// </summary>
        private List<KeyValuePair<double, DateTime>> history = new List<KeyValuePair<double, DateTime>>();
        public ImpactEffect(string name) : base(name, GameReaderCommon.Enums.FFBPlacement.All)
        {
        }

        public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainers.EffectsContainerBase effectsContainerBase)
        {
            var container = effectsContainerBase as EffectsContainers.ImpactEffectContainer;

            if (data?.GameRunning == true && data.OldData != null && calibratedFeedback != null)
            {
                // The absolute VelocityDistance is mapped from the container's
                // LowAcceleration–HighAcceleration range onto 0–1, and negative results are raised
                // to 0.
                var value = Math.Max(0, Math.Abs(data.NewData.FeedbackData.VelocityDistance).Map(container.LowAcceleration, container.HighAcceleration, 0, 1, false));
                history.Add(new KeyValuePair<double, DateTime>(value, DateTime.UtcNow));

                // Stronger entries are kept longer: a value of 1 stays for 80 ms, 0.5 for 45 ms
                // and 0 for 10 ms.
                history.RemoveAll(i => (DateTime.UtcNow - i.Value).TotalMilliseconds > (i.Key.Clamp(0, 1) * 70 + 10));

                value = history.MaxOrDefault(i => i.Key, 0);

                return value;
            }

            return 0;
        }

        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps)
        {
            return caps.LocalVelocity && caps.GameFamily == GameFamily.RF2;
        }

        public override void SetPostFilterValue(double value)
        {
            if (value >= 1)
                this.AddPulse();
        }
    }

}
