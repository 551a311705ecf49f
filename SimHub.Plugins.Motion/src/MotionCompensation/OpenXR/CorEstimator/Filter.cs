using System.Collections.Concurrent;
using System.Numerics;

namespace SimHub.Plugins.Motion.MotionCompensation.OpenXR.CorEstimator
{
}
