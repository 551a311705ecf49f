using System;
using Simhub.Plugins.Motion.Settings;

namespace SimHub.Plugins.Motion.Core
{
    /// <summary>
    /// Tracks an angle continuously across the ±180° boundary and smoothly recovers the accumulated revolutions.
    /// </summary>
    internal class ContinuousAngleTracker
    {
        /// <summary>
        /// The follower works in revolutions, not degrees; MaxVelocity is converted by dividing by
        /// 360.
        /// </summary>
        private SignalFollower SmoothFollow = new SignalFollower(0, 0);
        private double previousAngle = 0d;
        /// <summary>
        /// The count goes up on a jump of -180° or more, for example 170 to -170. It goes down on a
        /// jump of +180° or more.
        /// </summary>
        private int fullRevolutions;

        public void Reset()
        {
            // previousAngle is not cleared, so the first call after a reset compares against the
            // last angle seen.
            fullRevolutions = 0;
            SmoothFollow = new SignalFollower(0, 0);
        }

        // Method to simulate smooth return through the opposite direction
        public double GetContinuousAngle(double deltaT, double currentAngle, double maxAngle, ProfileSettings profile)
        {
            SmoothFollow.MaxVelocity = (float)(profile.ContinuousAngleSettings.RecoverySpeed / 360.0);

            // Normalize angle to [-180, 180]
            double normalizedAngle = NormalizeAngle(currentAngle);

            // Calculate angular difference
            double angleDiff = normalizedAngle - previousAngle;

            // Detect crossing of the ±180° boundary
            if (angleDiff >= 180.0)
            {
                // Crossed from +180 to -180 (counterclockwise)
                fullRevolutions -= 1;
            }
            else if (angleDiff <= -180.0)
            {
                // Crossed from -180 to +180 (clockwise)
                fullRevolutions += 1;
            }

            // Save angle for next call
            previousAngle = normalizedAngle;
            // The follower eases toward the revolution count at limited speed. Their difference
            // times 360 is an offset that shrinks to zero, so the output drifts back to the
            // normalised angle. Example: going from 170 to -170 sets the count to 1; with the
            // follower near 0 the output is 190, which is continuous with 170. As the follower
            // reaches 1, the output returns to -170.
            SmoothFollow.Update(fullRevolutions, (float)deltaT);

            // Calculate virtual position
            float reactiveRevolutions = SmoothFollow.GetPosition();
            double virtualPosition = (fullRevolutions - reactiveRevolutions) * 360.0f + normalizedAngle;
            // The excess, in revolutions, is added to the follower, so the recomputed position
            // lands exactly on maxAngle. Example: maxAngle 180 and virtual 190 add 10/360.
            // Velocity is reset as well.
            if (virtualPosition > maxAngle)
            {
                var newPosition = (virtualPosition - maxAngle) / 360.0;
                SmoothFollow.SetPosition(SmoothFollow.GetPosition() + newPosition);
            }
            if (virtualPosition < -maxAngle)
            {
                var newPosition = (virtualPosition + maxAngle) / 360.0;
                SmoothFollow.SetPosition(SmoothFollow.GetPosition() + newPosition);
            }
            reactiveRevolutions = SmoothFollow.GetPosition();
            virtualPosition = (fullRevolutions - reactiveRevolutions) * 360.0f + normalizedAngle;

            return virtualPosition;
        }

        // Angle normalization function
        public double NormalizeAngle(double angle)
        {
            // Ensure bounds: -180 <= angle <= 180
            while (angle > 180.0) angle -= 360.0;
            while (angle < -180.0) angle += 360.0;
            // Both 180 and -180 are kept as they are; each loop pass removes one turn.
            return angle;
        }

        /// <summary>
        /// Second-order follower: it eases its position toward a target, with the step capped by
        /// MaxVelocity. With MaxVelocity at 0 it never moves.
        /// </summary>
        internal class SignalFollower
        {
            private float position;
            private float velocity;

            public static float SmoothDamp(float current, float target, ref float currentVelocity,
                float smoothTime, float maxSpeed, float deltaTime)
            {
                // Safeguard against invalid smoothTime
                smoothTime = Math.Max(0.0001f, smoothTime);

                // Calculate spring constants
                float omega = 2f / smoothTime;
                float x = omega * deltaTime;
                // Polynomial approximation of e^-x. Example: x = 0.2 (deltaTime 0.01, smoothTime
                // 0.1) gives 0.8189, against e^-0.2 = 0.8187.
                float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);

                // Calculate change
                float change = current - target;
                float originalTo = target;

                // Clamp maximum speed
                float maxChange = maxSpeed * smoothTime;
                // The distance is capped at maxSpeed * smoothTime; a maxSpeed of 0 keeps the
                // position where it is.
                change = TaltaZa.Extensions.MathExtensions.Clamp(change, -maxChange, maxChange);
                target = current - change;

                // Calculate temporary velocity
                float temp = (currentVelocity + omega * change) * deltaTime;

                // Update velocity (WITHOUT clamping!)
                currentVelocity = (currentVelocity - omega * temp) * exp;

                // Calculate next position
                float output = target + (change + temp) * exp;

                // Ensure overshoot is corrected
                if ((originalTo - current > 0.0f) == (output > originalTo))
                {
                    // If the step passed the original target, it snaps onto the target.
                    output = originalTo;
                    currentVelocity = (output - originalTo) / deltaTime;
                }

                return output;
            }

            public float MaxVelocity { get; set; }

            public SignalFollower(float acceleration, float maxVelocity)
            {
                MaxVelocity = maxVelocity;
            }

            // Core update logic (2nd-order smoothstep + RPS limit/inertia)
            public void Update(float targetPosition, float deltaTime, float smoothTime = 0.1f)
            {
                // 1) Calculate smoothstep step (volatile/natural)
                float newPosition = SmoothDamp(
                    position,
                    targetPosition,
                    ref velocity,
                    smoothTime,
                    MaxVelocity,
                    deltaTime);

                position = newPosition;
            }

            // Accessor for external use
            public float GetPosition() => position;
            public void SetPosition(double value, bool resetVelocity = true)
            {
                SetPosition((float)value, resetVelocity);
            }
            public void SetPosition(float value, bool resetVelocity = true)
            {
                // Velocity is zeroed by default, so a clamp does not keep the motion left over
                // from before.
                if (resetVelocity) velocity = 0;
                position = value;
            }
            public float GetVelocity() => velocity;
        }
    }
}
