/*
 * Concrete motion state that starts empty or copies another IMotionState through the base class,
 * and can wrap its yaw into the 180-degree range.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry.Common;

namespace SimHub.Plugins.Motion.Models
{
    public class MotionState : MotionStateBase
    {
        public MotionState()
        {
        }

        public MotionState(IMotionState state):base(state)
        {
        }

        internal void NormalizeYaw()
        {
            this.YawDegrees = GeometryHelpers.NormalizeAngleTo180(this.YawDegrees);
        }
    }
}
