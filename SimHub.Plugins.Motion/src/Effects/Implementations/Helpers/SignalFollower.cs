/*
 * Moves a position toward a target that may change on every call, with the velocity limited by an
 * acceleration rate and a top speed. Position and velocity persist between calls, and each Update
 * first adjusts the velocity for one time step and then advances the position by it.
 */
using System;

namespace SimHub.Plugins.Motion.Effects.Implementations.Helpers {
    class SignalFollower {
        private double position;

        private double velocity { get; set; }

        public double Acceleration { get; set; }
        public double Deceleration { get; set; }
        public double MaxVelocity { get; set; }


        public SignalFollower(double acceleration, double maxVelocity) {
            this.Acceleration = acceleration;
            this.MaxVelocity = maxVelocity;
        }


        public void Update(double targetPosition, double deltaTime) {
            double targetDiff = targetPosition - position;
            double targetDir = Math.Sign(targetDiff);
            double targetVel = targetDir * MaxVelocity;

            // deceleration if heading the wrong direction
            if(Math.Sign(velocity) != targetDir && velocity != 0) {
                velocity += targetDir * Deceleration * deltaTime;
                if(Math.Abs(velocity) < 0.01f)
                    velocity = 0;
            }
            // acceleration
            else {
                velocity += targetDir * Acceleration * deltaTime;
                if(Math.Abs(velocity) > MaxVelocity)
                    velocity = targetVel;
            }

            // if you can skip over, just make it sit on it
            if(Math.Abs(targetDiff) < Math.Abs(velocity * deltaTime))
                velocity = targetDiff / deltaTime;

            this.position += velocity * deltaTime;
        }


        public double GetPosition() {
            return this.position;
        }

        public double GetVelocity() {
            return this.velocity;
        }
    }
}
