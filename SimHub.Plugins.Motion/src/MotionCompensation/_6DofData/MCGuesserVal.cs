/*
 * Chooses among None, OpenXR and OpenVR; None is the default value.
 */
using SimHub.Plugins.Motion.MotionCompensation.OpenXR.CorEstimator;

namespace SimHub.Plugins.Motion.MotionCompensation._6DofData
{
    public enum MCGuesserVal
    {
        None,
        OpenXR,
        OpenVR
    };
}
