using System;
using System.IO;
using System.Reflection;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using Xunit;

namespace SimHub.Tests.ShakeIt
{
    /// <summary>
    /// The auto-calibration the road effects scale by: learned from live frames per car, and mixed
    /// with a game's preset once it is ready. The game presets are files under the working folder.
    /// </summary>
    public class ShakeItV3CalibrationTests : WorkingFolderTests
    {
        /// <summary>
        /// Only suspension velocity is declared, so only that calibration is fed.
        /// </summary>
        private readonly FeedbackCapabilities caps = new FeedbackCapabilities { SuspensionVelocity = true };

        private class CarFrame : StatusDataBase
        {
            public CarFrame() : base(true, new GameUnitSettings())
            {
            }

            public override object GetRawDataObject() => null;
        }

        private static GameData Frame(string car, double suspensionVelocity)
        {
            var data = new GameData { OldData = new CarFrame(), NewData = new CarFrame() };
            foreach (var frame in new[] { data.OldData, data.NewData })
            {
                Set(frame, nameof(StatusDataBase.CarModel), car);
                Set(frame, nameof(StatusDataBase.SpeedKmh), 100d);
                // Four wheels per frame, so each Update adds four points; for example, 200 frames
                // make 800.
                for (int i = 0; i < 4; i++) frame.FeedbackData.SuspensionVelocity[i] = suspensionVelocity;
            }
            return data;
        }

        private static void Set(object target, string property, object value)
        {
            target.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance).SetValue(target, value);
        }

        private void Drive(CalibrationDataProvider provider, string car, int frames, Func<int, double> velocity)
        {
            for (int i = 0; i < frames; i++) provider.Update(caps, Frame(car, velocity(i)));
        }

        [Fact]
        public void SuspensionRangeIsLearnedForTheCarDriven()
        {
            var provider = new CalibrationDataProvider("ShakeItTestGame");
            // The values run from -0.01 down to -1.00, twice over. The sign is dropped, so the top
            // percentile is 1.0 and GetBound(50, 100) is 0.5.
            Drive(provider, "CarA", 200, i => -(i % 100 + 1) / 100.0);

            var carA = provider.GetSuspensionCalibration(Frame("CarA", 0));
            Assert.Equal(1.0, carA.GetPercentile(100), 6);
            Assert.Equal(0.5, carA.GetBound(50, 100), 6);
            Assert.False(carA.IsReady);
            // 800 of the 7000 points needed.
            Assert.Equal(800 / 7000d * 100, carA.Completion, 6);

            var carB = provider.GetSuspensionCalibration(Frame("CarB", 0));
            // A car that was never driven has learned nothing.
            Assert.Equal(0, carB.GetPercentile(100));
            Assert.Equal(0, carB.Completion);
        }

        [Fact]
        public void LearningStopsAfterSevenThousandPoints()
        {
            var provider = new CalibrationDataProvider("ShakeItTestGame");
            // 1750 frames × 4 = 7000 points completes the calibration, so the 4.0 frames that
            // follow are not taken.
            Drive(provider, "CarA", 1750, i => 0.5);
            Drive(provider, "CarA", 100, i => 4.0);

            var carA = provider.GetSuspensionCalibration(Frame("CarA", 0));
            Assert.True(carA.IsReady);
            Assert.Equal(0.5, carA.GetPercentile(100), 6);
        }

        [Fact]
        public void GamePresetRulesUntilTheCarIsCalibratedThenTheRatioMixesBoth()
        {
            var preset = new PreloadedCalibrationData();
            preset.AddValue(2.0);
            var provider = new CalibrationDataProvider("ShakeItTestGame");
            provider.GetGameCalibration().PrecalibrationData["Suspension"] = preset;
            // 0.25 comes from the car's own data and 0.75 from the preset.
            provider.AutocalibrationDataRatio = 0.25;

            // Before the car is calibrated, only the preset counts.
            Assert.Equal(2.0, provider.GetSuspensionCalibration(Frame("CarA", 0)).GetBound(100, 99), 6);

            Drive(provider, "CarA", 1750, i => 1.0);
            var mixed = provider.GetSuspensionCalibration(Frame("CarA", 0));
            Assert.True(mixed.IsPreset());
            // 2.0 × 0.75 + 1.0 × 0.25 = 1.75.
            Assert.Equal(2.0 * 0.75 + 1.0 * 0.25, mixed.GetBound(100, 99), 6);
        }

        [Fact]
        public void FramesWithTheSamePacketTimeAddNoNaNRollSample()
        {
            var provider = new CalibrationDataProvider("ShakeItTestGame");
            // Frame leaves both packet times at their default, so they are equal.
            for (int i = 0; i < 7; i++) provider.Update(new FeedbackCapabilities { Roll = true }, Frame("CarA", 0));

            // Equal packet times give a zero time step, and no roll sample may come out of it as
            // NaN.
            Assert.DoesNotContain(provider.RollDeltaQueue, sample => double.IsNaN(sample.Value));
        }
    }
}
