/*
 * Road texture vibration: intensity follows absolute speed between the container's LowSpeed and
 * HighSpeed and is clamped to 0..100. After filtering, a random share of the value, scaled by
 * Grain, is removed on each frame to make the output uneven.
 */
using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using System;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    public class RoadTextureEffect : EffectBase
    {
        Random Random = new Random();

        public RoadTextureEffect(string name) : base(name, GameReaderCommon.Enums.FFBPlacement.Chassis) { }

        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps)
        {
            // Excluded for the F1Codemasters family even when speed is available.
            return caps.Speed && caps.GameFamily != GameFamily.F1Codemasters;
        }
        public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainer)
        {
            RoadTextureContainer container = effectsContainer as RoadTextureContainer;
            // Math.Abs makes reversing count the same as driving forward.
            return MathExtensions.Offset(container.LowSpeed, container.HighSpeed, Math.Abs(data.NewData.SpeedKmh)).Clamp(0, 100);
        }

        public override double GetEffectPostProcess(double filteredValue, GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainer)
        {
            RoadTextureContainer container = effectsContainer as RoadTextureContainer;
            // NextDouble is in [0, 1), so the result stays within (1 − Grain/100)·value and value.
            // Example: filtered 80 with Grain 25 loses up to 20, giving a value in (60, 80]; Grain
            // 0 leaves it unchanged.
            return filteredValue - (Random.NextDouble() * container.Grain / 100 * filteredValue);
        }
    }
}
