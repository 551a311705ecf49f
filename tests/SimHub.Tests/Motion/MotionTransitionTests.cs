using SimHub.Plugins.Motion.Core;
using Xunit;

namespace SimHub.Tests.Motion
{
    /// <summary>
    /// The crash protection transition, whose continuous yaw flags the device sets each frame: the main one from
    /// the primary geometry, then the extra yaw axis's one.
    /// </summary>
    public class MotionTransitionTests
    {
        [Fact]
        public void TheContinuousYawFlagFromTheGeometrySurvivesTheExtraYawWrite()
        {
            var transition = new CrashEffectResultTransition();

            transition.IsContinuousYaw = true;
            transition.IsContinuousExtraYaw = false;

            Assert.True(transition.IsContinuousYaw);
        }
    }
}
