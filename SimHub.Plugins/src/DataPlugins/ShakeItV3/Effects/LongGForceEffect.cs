/*
 * Longitudinal g-force effect built on GForceEffectBase: it reads GlobalAccelerationG as its force
 * and is offered whenever the game reports speed.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    public class LongGForceEffect : GForceEffectBase
    {
        public LongGForceEffect(bool acceleration, string name) : base(acceleration, name, GameReaderCommon.Enums.FFBPlacement.Chassis)
        {
            this.Acceleration = acceleration;
        }

        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps)
        {
            return caps.Speed;
        }

        protected override double GetForce(GameData data)
        {
            return data.NewData.GlobalAccelerationG;
        }

        public bool Acceleration { get; }

        /// <summary>
        /// Overrides the Chassis placement given to the base: Acceleration true gives Rear, false
        /// gives Front.
        /// </summary>
        public override GameReaderCommon.Enums.FFBPlacement Placement => this.Acceleration ? GameReaderCommon.Enums.FFBPlacement.Rear : GameReaderCommon.Enums.FFBPlacement.Front;
    }
}
