/*
 * Motion limits for one signal follower: a top speed, an acceleration limit equal to speed times
 * ratio, and a deceleration multiplier.
 */
namespace SimHub.Plugins.Motion.Models
{
    public class FollowConfig
    {
        public double AccelRatio { get; set; } = 1.5;
        public double MaxSpeedPerSec { get; set; }
        public double MaxAccelPerSec2 => MaxSpeedPerSec * AccelRatio;
        public double DecelMultiplier { get; set; } = 1.2;

        public double PositionEpsilon = 1e-6;
        public double VelocityEpsilon = 1e-6;
    }
}
