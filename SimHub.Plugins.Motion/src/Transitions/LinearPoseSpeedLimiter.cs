/*
 * Limits the combined speed of heave, sway and surge, and records each limited frame on the hits
 * counter when one is given.
 */
namespace SimHub.Plugins.Motion.Transitions
{
    public class LinearPoseSpeedLimiter : PoseSpeedLimiterBase
    {
        public LinearPoseSpeedLimiter() : base(new Models.MotionAxis[] { Models.MotionAxis.HeaveMm, Models.MotionAxis.SwayMm, Models.MotionAxis.SurgeMm })
        {
            this.OnHitEvent += (timeData, geometryLimitHitsCounter) =>
            {
                geometryLimitHitsCounter?.AddAngularLimiterHit(timeData);
            };
        }
    }
}
