using System;

namespace SimHub.Plugins.Motion.Core
{
    public static partial class PitchHelper
    {
        /// <summary>
        /// The angle, in radians, of the line joining two actuators that stand actuatorSpacing apart
        /// when one is raised cornerElevation above the other.
        /// </summary>
        public static double GetPitchRadians(double cornerElevation, double actuatorSpacing)
        {
            return Math.Atan2(cornerElevation, actuatorSpacing);
        }
    }
}
