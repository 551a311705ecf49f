using System;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Transitions;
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

        /// <summary>
        /// A pitch held at rest while crash protection is triggered, then live pitch one degree away: the protected
        /// output brakes into live and goes past it by less than the axis' exit threshold (0.25 degree).
        /// </summary>
        [Fact]
        public void AProtectedAxisBrakesIntoLiveWithoutOvershootingIt()
        {
            var protection = new MotionProtectionController(isProtectable: axis => axis == MotionAxis.PitchDegrees);
            double timeMs = 0;
            for (int i = 0; i < 10; i++, timeMs += 10)
                protection.Update(new MotionState { PitchDegrees = 0 }, new TimeData(10, timeMs));
            protection.TriggerProtection(new TimeData(10, timeMs));

            double highest = 0;
            for (int i = 0; i < 300; i++, timeMs += 10)
                highest = Math.Max(highest, protection.Update(new MotionState { PitchDegrees = 1 }, new TimeData(10, timeMs)).GetAxis(MotionAxis.PitchDegrees));

            Assert.InRange(highest, 1, 1.25);
        }
    }
}
