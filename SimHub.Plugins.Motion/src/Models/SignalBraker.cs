/*
 * Coasts a signal to a stop from its current velocity, whatever the target value, slowing at the
 * config's acceleration limit times its deceleration multiplier.
 */
using SimHub.Plugins.Motion.Transitions;
using System;
using System.Numerics;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Models
{
    public class SignalBraker: SignalFollower
    {
        public SignalBraker() { }
        public override void Update(double targetValue, double deltaTime)
        {
            var cfg = Config;

            _velocity = _velocity.Clamp(-cfg.MaxSpeedPerSec, cfg.MaxSpeedPerSec);

            double decelLimit = cfg.MaxAccelPerSec2 * cfg.DecelMultiplier;
            double brake = -_velocity;
            // Example: finite degrees give 18 × 1.2 = 21.6 deg/s²; with deltaTime 0.01, g is
            // 0.216, so velocity 12 drops to 11.784.
            double g = decelLimit * deltaTime;

            // If one step would overshoot zero, velocity snaps to zero instead of reversing sign.
            if (Math.Abs(brake) > g)
                _velocity += Math.Sign(brake) * g;
            else
                _velocity = 0.0;

            _currentValue += _velocity * deltaTime;

        }
    }
}
