/*
 * Holds one axis signal's current value and velocity plus the FollowConfig that limits them;
 * subclasses advance both by overriding Update.
 */
using SimHub.Plugins.Motion.Transitions;
using System.Numerics;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Models
{
    public partial class SignalFollower
    {
        const double POSITION_EPS = 1e-7;
        const double VELOCITY_EPS = 1e-7;


        public double Current => _currentValue;
        public double Velocity => _velocity;

        public FollowConfig Config { get; set; }
        protected double _currentValue = 0.0;
        protected double _velocity = 0.0;

        /// <summary>
        /// Overwrites velocity as given, with no clamp to the config's speed limit.
        /// </summary>
        public void SetVelocity(double velocity)
        {
            _velocity = velocity;
        }

        public SignalFollower() { }
        public void SetConfig(FollowConfig config)
        {
            Config = config;
        }

        /// <summary>
        /// Jumps straight to the value and stops any motion, so the next Update starts from rest.
        /// </summary>
        public void Reset(double value)
        {
            _currentValue = value;
            _velocity = 0.0;
        }
    }
}
