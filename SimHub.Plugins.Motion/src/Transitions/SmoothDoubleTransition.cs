using SimHub.Plugins.Motion.Contracts;
using System;
using static TaltaZa.Extensions.MathExtensions;

namespace SimHub.Plugins.Motion.Transitions
{
    /// <summary>
    /// SmoothDoubleTransition computes the rate of a double value using a simple physics simulation
    /// </summary>
    internal class SmoothDoubleTransition
    {
        public double MaxVelocity { get; set; }
        public double Acceleration { get; set; }
        public double Deceleration { get; set; }

        /// <summary>
        /// The values are in value units per second and per second squared. Deceleration also sets
        /// the braking distance through sqrt(2·Deceleration·distance).
        /// </summary>
        public SmoothDoubleTransition(double maxVelocity, double acceleration, double deceleration)
        {
            MaxVelocity = maxVelocity;
            Acceleration = acceleration;
            Deceleration = deceleration;
        }

        // Current position
        double? currentValue;

        /// <summary>
        /// Current velocity
        /// </summary>
        double currentVelocity;

        /// <summary>
        /// Computes the next position
        /// </summary>
        /// <returns></returns>
        public double GetValue(ITimeData timeData, double target)
        {
            // Init
            if (!currentValue.HasValue)
            {
                // The first call snaps straight to the target with zero velocity, so there is no
                // ramp from an unknown start.
                currentValue = target;
                currentVelocity = 0.0;
                return target;
            }

            // Every call advances by the clamped frame time, so one long frame cannot push the
            // value past what the limits allow.
            var dtSeconds = timeData.ClampedDtSeconds;
            var stopDistance = target - currentValue.Value;

            // Both the distance and the velocity must be negligible: stopping on distance alone
            // would drop a value that is still moving and cause an overshoot.
            if (Math.Abs(stopDistance) < 0.000001 && Math.Abs(currentVelocity) < 0.000001)
            {
                // Ok done, no need to waste cpu
                currentValue = target;
                currentVelocity = 0.0;
                return target;
            }

            // Determine direction toward target
            var direction = Math.Sign(stopDistance);

            // Max speed we can still safely decelerate from distance = d
            var maxStopSpeed = Math.Sqrt(2 * Deceleration * Math.Abs(stopDistance));

            // Target velocity toward target, capped by maxVelocity
            var targetVelocity = direction * Math.Min(maxStopSpeed, MaxVelocity);

            // Acceleration if we need to increase speed toward targetVelocity
            var accel = Math.Sign(targetVelocity - currentVelocity) == direction ? Acceleration : Deceleration;

            // Velocity difference
            var deltaVelocity = targetVelocity - currentVelocity;

            // Apply acceleration limit for this frame
            var maxDelta = accel * dtSeconds;
            // Velocity changes by at most accel × dt per frame. For example, with accel 100 and dt
            // 0.01 s the change is capped at ±1.
            deltaVelocity = deltaVelocity.Clamp(-maxDelta, maxDelta);

            // Update velocity
            currentVelocity += deltaVelocity;

            // Update position
            currentValue += currentVelocity * dtSeconds;

            // Clamp if we crossed the target
            if ((direction > 0 && currentValue > target) || (direction < 0 && currentValue < target))
            {
                // If the step crossed the target, the value lands on it with zero velocity.
                // Without this the value would oscillate around the target.
                currentValue = target;
                currentVelocity = 0.0;
            }

            return currentValue.Value;
        }

        public double GetLastValue()
        {
            // Before the first GetValue this returns 0, not a target.
            return currentValue ?? 0;
        }

        /// <summary>
        /// The copy keeps the three limits but drops the current value and velocity, so the next
        /// call snaps to its target again.
        /// </summary>
        internal SmoothDoubleTransition Recreate()
        {
            return new SmoothDoubleTransition(this.MaxVelocity, this.Acceleration, this.Deceleration);
        }
    }
}
