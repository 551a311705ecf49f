using GameReaderCommon;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry.Common;
using System.Linq;
using System.Numerics;
using Vector3 = System.Numerics.Vector3;

namespace SimHub.Plugins.Motion.Geometry.Common
{
    /// <summary>
    /// Holds the inferred state of the platform
    /// from the Corners
    /// </summary>
    public class HapticsPose
    {
        /// <summary>
        /// Plain values with no computation or change notification; they hold whatever a caller
        /// last assigned.
        /// </summary>
        public double Pitch { get; set; }
        public double Roll { get; set; }
        public double Heave { get; set; }
    }
}
