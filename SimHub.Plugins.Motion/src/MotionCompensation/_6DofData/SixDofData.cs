/*
 * Internal value type holding one double per axis: sway, surge, heave, yaw, roll and pitch.
 */
namespace SimHub.Plugins.Motion.MotionCompensation._6DofData
{
    internal struct SixDofData
    {
        public double sway;
        public double surge;
        public double heave;
        public double yaw;
        public double roll;
        public double pitch;
    }
}
