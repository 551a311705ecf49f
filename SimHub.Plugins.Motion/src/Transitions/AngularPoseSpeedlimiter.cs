/*
 * Limits the combined speed of pitch, roll and yaw, and counts each limited frame as an angular
 * limiter hit when a counter is given.
 */
namespace SimHub.Plugins.Motion.Transitions
{
    public class AngularPoseSpeedlimiter : PoseSpeedLimiterBase
    {
        public AngularPoseSpeedlimiter() : base(new Models.MotionAxis[] { Models.MotionAxis.PitchDegrees, Models.MotionAxis.RollDegrees, Models.MotionAxis.YawDegrees })
        {
            this.OnHitEvent += (timeData, geometryLimitHitsCounter) =>
            {
                geometryLimitHitsCounter?.AddAngularLimiterHit(timeData);
            };
        }
    }
}
