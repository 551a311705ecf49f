using GameReaderCommon;

namespace SimHub.Plugins.Motion.Core
{
    public static partial class PitchHelper
    {
        /// <summary>
        /// Converts cylinder elevation (positional difference between front/rear or left/right cylinders)
        /// and actuator spacing into a pitch angle in degrees.
        /// </summary>
        public static double GetPitchFromElevation(double cornerElevation, double actuatorSpacing)
        {
            // Elevation and spacing must use the same length unit, since only their relation
            // affects the angle.
            var pitchRadians = GetPitchRadians(cornerElevation, actuatorSpacing);
            // Returned in degrees; a radian value of pi/6 becomes 30.
            return GeometryUtilities.RadianToDegree(pitchRadians);
        }
    }
}
