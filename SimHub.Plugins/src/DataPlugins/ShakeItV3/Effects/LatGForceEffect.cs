using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using System.Linq;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    public class LatGForceEffect : GForceEffectBase
    {
        /// <summary>
        /// Gets if the effect is supported on the current game.
        /// </summary>
        /// <param name="caps">The feedback capabilities of the game.</param>
        /// <returns></returns>
        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps) => caps.Sway;

        /// <summary>
        /// Gets the value from the game data.
        /// </summary>
        /// <param name="data">The current game data.</param>
        protected override double GetForce(GameData data)
        {
            // A game that gives no sway reading yields zero force rather than failing.
            return data.NewData.AccelerationSway ?? 0;
        }

        /// <summary>
        /// The base always receives the left placement; the real side comes from the Placement
        /// override, which reads Right.
        /// </summary>
        public LatGForceEffect(bool right, string name) : base(right, name, FFBPlacement.Left)
        {
            Right = right;
        }

        /// <summary>
        /// Gets the placement for the wheel
        /// </summary>
        public override FFBPlacement Placement
        {
            get
            {
                // Steering-wheel lateral placements are used here, not the seat or chassis sides.
                if (this.Right)
                {
                    return FFBPlacement.SteeringWheelRightLateral;
                }
                else
                {
                    return FFBPlacement.SteeringWheelLeftLateral;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether [right].
        /// </summary>
        public bool Right { get; }
    }
}
