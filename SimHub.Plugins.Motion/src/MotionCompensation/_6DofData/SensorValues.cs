/*
 * Holds optional yaw, roll and pitch readings, where null means no reading.
 */
namespace SimHub.Plugins.Motion.MotionCompensation._6DofData
{
    public class SensorValues
    {
        public double? Yaw;
        public double? Roll;
        public double? Pitch;

        public SensorValues()
        {
        }
    }
}
