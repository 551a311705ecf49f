using System;
using System.Linq;
using System.Threading;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry.AxisLimiting;
using SimHub.Plugins.Motion.Geometry.FourDofs;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.Booster;
using SimHub.Tests.WelraLix;
using Xunit;

namespace SimHub.Tests.Motion
{
    /// <summary>
    /// The corner geometries (3 DOFs on 4 corners, and its 3-actuator forms) solve their legs with
    /// Geometry3Dof4LinearHelper, as Geometry3Dof4Linear.Update calls it; the geometry object itself
    /// needs a MotionDevice (a WPF profile holder Mono cannot load), so the solver is run directly.
    /// </summary>
    public class GeometryTests
    {
        private static double[] Solve(MotionState state)
        {
            // A 1000 x 800 mm rig on 100 mm actuators, no stroke limit, 10 % safety range.
            return new Geometry3Dof4LinearHelper()
                .GetDisplacementsPercent(1000, 800, 100, 100, state, new TimeWatcher().GetDtMs(), 10, 0)
                .displacements;
        }

        [Fact]
        public void PureHeaveMovesEveryActuatorAlike()
        {
            var legs = Solve(new MotionState { HeaveMm = 10 });

            Assert.Equal(4, legs.Length);
            // 10 mm of a 100 mm stroke from mid-stroke is a fifth of the half stroke.
            Assert.All(legs, leg => Assert.Equal(0.2, leg, 3));
        }

        [Fact]
        public void PitchMovesFrontAndRearApart()
        {
            var legs = Solve(new MotionState { PitchDegrees = 3 });

            // front left/right move together, rear left/right together, front and rear opposite
            Assert.Equal(legs[0], legs[1], 6);
            Assert.Equal(legs[2], legs[3], 6);
            Assert.True(Math.Abs(legs[0]) > 0.1 && Math.Abs(legs[2]) > 0.1);
            Assert.Equal(-Math.Sign(legs[2]), Math.Sign(legs[0]));
            Assert.True(legs.All(leg => Math.Abs(leg) <= 1));
        }

        [Fact]
        public void RollLimitClampsAsItsSettingsSay()
        {
            var settings = new AxisLimitingSettings();
            settings.RollLimit.Enabled = true;
            settings.RollLimit.Limit = 10;

            var limited = settings.Limit(new MotionState { RollDegrees = 30 }, new TimeWatcher().GetDtMs());
            // 30 degrees against a 10 degree limit comes down to the limit (less its 4 % margin)
            Assert.InRange(limited.RollDegrees, 9.5, 10);

            var within = new AxisLimitingSettings();
            within.RollLimit.Enabled = true;
            within.RollLimit.Limit = 10;
            Assert.Equal(5, within.Limit(new MotionState { RollDegrees = 5 }, new TimeWatcher().GetDtMs()).RollDegrees, 6);

            var off = new AxisLimitingSettings();
            off.RollLimit.Limit = 10;
            Assert.Equal(30, off.Limit(new MotionState { RollDegrees = 30 }, new TimeWatcher().GetDtMs()).RollDegrees, 6);
        }

        /// <summary>
        /// A 4-DOF platform's update hands its actuators to the output with the boost flag by which the output's
        /// fine motion booster, when it is on, boosts them. Its settings name WPF's 3D types (not under Mono).
        /// </summary>
        [WpfFact]
        public void FourDofActuatorsAreHandedToTheFineMotionBooster()
        {
            var geometry = new GeometryFourDofsLinear();

            var result = geometry.Update(new TimeData(10, 10), new MotionState { HeaveMm = 10 }, geometry.Settings, null, null);

            Assert.Equal(4, result.Axis.Count);
            Assert.All(result.Axis.Values, actuator => Assert.True(actuator.CanBeBoosted));
        }

        /// <summary>
        /// The fine motion booster with its small movement boost at 1 (no boost) hands on the moving target.
        /// </summary>
        [Fact]
        public void ABoostOfOneFollowsTheTarget()
        {
            var booster = new FineMotionAssist { SmallMovementBoost = 1 };

            double output = 0;
            for (int i = 0; i <= 5; i++)
            {
                output = booster.Update(i);
                Thread.Sleep(10);
            }

            Assert.Equal(5, output, 6);
        }
    }
}
