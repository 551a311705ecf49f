/*
 * Origin modes with explicit values 0, 7 and 8, which stay fixed even if members are reordered.
 */
using WelraLix;

namespace SimHub.Plugins.Motion.Outputs.SCN
{
    public enum OriginMode
    {
        SetCurrentPositionAsOrigin = 0,
        GoToClockwiseBound_7 = 7,
        GoToCounterClockwiseBound_8 = 8
    }
}
