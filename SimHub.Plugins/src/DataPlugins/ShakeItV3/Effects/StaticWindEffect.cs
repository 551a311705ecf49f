/*
 * Constant fan output that ignores telemetry: it returns WindPower as a fraction and is supported
 * on every game.
 */
using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    public class StaticWindEffect : EffectBase
    {
        public StaticWindEffect() : base("Static wind", FFBPlacement.Chassis)
        {
        }

        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps)
        {
            return true;
        }

        public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainer)
        {
            StaticWindContainer container = effectsContainer as StaticWindContainer;
            // With OnlyWhenInRace off, it blows even when no game is running; muting always gives
            // 0. Example: WindPower 60 returns 0.6.
            if ((!container.OnlyWhenInRace || data.GameRunning) && !container.IsMuted)
            {
                return container.WindPower / 100d;
            }
            return 0;
        }
    }
}
