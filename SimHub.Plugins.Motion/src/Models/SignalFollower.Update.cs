using System;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Models
{
    public partial class SignalFollower
    {
        /// <summary>
        /// Moves the value toward the target within the configured speed and acceleration, slowing
        /// (at the deceleration limit) so that it stops on the target; it snaps onto the target
        /// once both the distance and the speed are within the epsilons.
        /// </summary>
        public virtual void Update(double targetValue, double deltaTime)
        {
            var cfg = Config;
            double error = targetValue - _currentValue;
            if (Math.Abs(error) < cfg.PositionEpsilon && Math.Abs(_velocity) < cfg.VelocityEpsilon)
            {
                _currentValue = targetValue;
                _velocity = 0.0;
                return;
            }

            double decelLimit = cfg.MaxAccelPerSec2 * cfg.DecelMultiplier;
            double stoppingSpeed = Math.Sqrt(2 * decelLimit * Math.Abs(error));
            double wanted = Math.Sign(error) * Math.Min(cfg.MaxSpeedPerSec, stoppingSpeed);
            double change = wanted - _velocity;
            bool speedingUp = Math.Sign(change) == Math.Sign(_velocity) || _velocity == 0;
            double maxChange = (speedingUp ? cfg.MaxAccelPerSec2 : decelLimit) * deltaTime;
            _velocity += change.Clamp(-maxChange, maxChange);

            double step = _velocity * deltaTime;
            if (Math.Sign(step) == Math.Sign(error) && Math.Abs(step) >= Math.Abs(error))
            {
                _currentValue = targetValue;
                _velocity = 0.0;
            }
            else
            {
                _currentValue += step;
            }
        }
    }
}
