using System;
using System.Collections.Generic;
using System.Linq;
using GameReaderCommon;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Settings;
using Xunit;

namespace SimHub.Tests.Motion
{
    /// <summary>
    /// The motion effects as a device's profile gets them (created, enabled, given the defaults of the profile's
    /// game family) and fed frame by frame, as the effects processor does.
    /// </summary>
    public class MotionEffectsTests
    {
        private readonly AxisCapabilities capabilities = new AxisCapabilities(new Dictionary<MotionAxis, double>());
        private double timeMs;

        private static SurgeEffect Surge(GameFamily family)
        {
            var effect = new SurgeEffect();
            effect.SettingsBase.IsEnabled = true;
            effect.LoadDefaultSettings(family);
            return effect;
        }

        private double Pitch(SurgeEffect effect, float surge)
        {
            var data = new MotionInputData { GameConnected = true, InCar = true, AccelerationSurge = surge, TimeData = new TimeData(10, timeMs) };
            return effect.GetMotionState(null, data, capabilities, 1).Single(c => c.MotionAxis == MotionAxis.PitchDegrees).OutputValue;
        }

        [Fact]
        public void SurgeFollowsLongitudinalAccelerationThroughItsAccelerationFilter()
        {
            // The racing defaults keep the acceleration filter; the flight defaults turn it off and change
            // nothing else.
            var filtered = Surge(GameFamily.Racing);
            var direct = Surge(GameFamily.Flight);
            Assert.True(filtered.Settings.AccelerationFilter.IsFilterActive);
            Assert.False(direct.Settings.AccelerationFilter.IsFilterActive);

            for (int i = 0; i < 20; i++, timeMs += 10)
            {
                Assert.Equal(0, Pitch(filtered, 0), 6);
                Assert.Equal(0, Pitch(direct, 0), 6);
            }

            // A step of acceleration: the filter lets the platform start moving more slowly.
            timeMs += 10;
            var firstFiltered = Pitch(filtered, 8);
            var firstDirect = Pitch(direct, 8);
            Assert.NotEqual(0, firstDirect);
            Assert.True(Math.Abs(firstFiltered) < Math.Abs(firstDirect));

            double accelerating = 0, braking = 0;
            for (int i = 0; i < 300; i++, timeMs += 10)
                accelerating = Pitch(direct, 8);
            for (int i = 0; i < 300; i++, timeMs += 10)
                braking = Pitch(direct, -8);
            Assert.NotEqual(0, accelerating);
            Assert.Equal(-Math.Sign(accelerating), Math.Sign(braking));
        }

        [Fact]
        public void RollGivenFrom0To360KeepsItsSide()
        {
            // A roll of 350 is a roll of -10; its continuous angle stays there instead of a turn away.
            var tracker = new ContinuousAngleTracker();
            var profile = new ProfileSettings();

            Assert.Equal(-10, tracker.GetContinuousAngle(0.01, 350, 180, profile), 3);
            Assert.Equal(10, tracker.GetContinuousAngle(0.01, 10, 180, profile), 3);
        }

        [Fact]
        public void AnEffectWhoseParentLeavesTheProfileIsUnlinkedAndRelinksWhenItComesBack()
        {
            // The linker hands the child null when its parent's type is not in the profile.
            var parent = new SurgeEffect();
            var child = new Surge6DofsEffect();
            ChildEffectLinker.LinkAll(new IMotionEffect[] { parent, child });
            ChildEffectLinker.LinkAll(new IMotionEffect[] { child });
            Assert.Null(child.ParentEffect);

            ChildEffectLinker.LinkAll(new IMotionEffect[] { parent, child });
            Assert.Same(parent, child.ParentEffect);
            Assert.Contains(child, parent.ChildEffects);
        }

        [Fact]
        public void RangeCompressionKeepsAOneSidedRange()
        {
            // Bounds with no negative range: frame after frame the range stays a number and the effect keeps running.
            var helper = new DynamicRangeCompressionHelper();
            var settings = new RollEffectSettings { EnableDynamicRangeCompression = true };
            var bounds = new EffectBounds { MaxInputRangePositive = 10, MaxOutputRangePositive = 10 };

            for (int i = 0; i < 5; i++, timeMs += 10)
                Assert.Equal(10, helper.Compute(settings, 5, new TimeData(10, timeMs), bounds).MaxInputRangePositive, 6);
        }
    }
}
