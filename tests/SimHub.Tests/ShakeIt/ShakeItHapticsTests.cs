using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TaltaZa.Extensions;
using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.Simagic;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.Devices;
using SimHub.Tests.WelraLix;
using Xunit;

namespace SimHub.Tests.ShakeIt
{
    /// <summary>
    /// A haptic device's output manager (motors with frequency): the effects of a frame become
    /// tones, mixed per device channel, and each channel's level reaches the device side.
    /// Skipped under Mono: a ShakeIt container cannot be constructed there (WeakEventManager`2).
    /// </summary>
    public class ShakeItHapticsTests
    {
        /// <summary>
        /// The least a StatusDataBase needs here: default unit settings and no raw game object.
        /// </summary>
        private class CarFrame : StatusDataBase
        {
            public CarFrame() : base(true, new GameUnitSettings())
            {
            }

            public override object GetRawDataObject() => null;
        }

        /// <summary>
        /// The device side, two channels, recording what it is sent.
        /// </summary>
        private class TwoMotors : IShakeItChannelsInfoProvider
        {
            public Dictionary<int, ChannelValue> Sent;
            private readonly List<ChannelInformation> channels = new List<ChannelInformation> { new ChannelInformation { Name = "L" }, new ChannelInformation { Name = "R" } };
            public string DefaultSettingsKey => null;
            public bool IsConnected => true;
            /// <summary>
            /// The device reports that it can play 10 to 50 Hz.
            /// </summary>
            public FrequencyRange HardwareFrequencyRange() => new FrequencyRange(10, 50);
            public IEnumerable<DeviceSettingControl> GetSettingsControls() => Enumerable.Empty<DeviceSettingControl>();
            public void LoadDefaultPlatformSettings(EffectsContainerBase effectsContainerBase, ShakeItProfile shakeItProfile) { }
            public void SetSettings(ShakeItSettings shakeItSettings) { }
            public List<ChannelInformation> GetChannels(MotorsWithFrequencyOutputManagerBase manager) => channels;
            /// <summary>
            /// Every placement maps to an enabled channel, so the effect reaches both motors.
            /// </summary>
            public ChannelActivation CreateDefaultActivationFor(FFBPlacement placement, MotorsWithFrequencyOutputManagerBase manager) => new ChannelActivation { IsEnabled = true };
            /// <summary>
            /// Keeps only the latest frame's values, for Run to read.
            /// </summary>
            public void UpdateOutput(Dictionary<int, ChannelValue> values) => Sent = values;
            public void Stop() { }
        }

        /// <summary>
        /// Runs one frame at the given speed through the container and the manager, and returns
        /// channel 0's gain. Both channels must carry the same gain, with a missing channel
        /// counting as 0.
        /// </summary>
        private static double Run(MotorsWithFrequencyOutputManager manager, EffectsContainerBase container, double speedKmh)
        {
            var data = new GameData { OldData = new CarFrame(), NewData = new CarFrame() };
            typeof(GameData).GetProperty(nameof(GameData.GameRunning)).SetValue(data, true);
            typeof(StatusDataBase).GetProperty(nameof(StatusDataBase.SpeedKmh), BindingFlags.Public | BindingFlags.Instance).SetValue(data.NewData, speedKmh);
            // Speed is the only capability declared, matching what the container was set up with.
            var calibrated = new CalibratedFeedbackData(data.NewData.FeedbackData, new CalibrationDataProvider("ShakeItHapticsTestGame"), new FeedbackCapabilities { Speed = true });
            container.ProcessEffects(data, calibrated, true);
            var outputs = new List<EffectOutput>();
            container.CollectEffectOutputs(outputs);
            manager.EffectUpdate(true, 100, outputs);
            var sent = ((TwoMotors)manager.ShakeItChannelsInfoProvider).Sent;
            Assert.Equal(sent.GetValueOrDefault(0)?.Gain ?? 0, sent.GetValueOrDefault(1)?.Gain ?? 0);
            return sent.GetValueOrDefault(0)?.Gain ?? 0;
        }

        [Fact]
        public void EffectLevelFollowsTheSpeedOnEveryChannel()
        {
            var manager = new MotorsWithFrequencyOutputManager { ShakeItChannelsInfoProvider = new TwoMotors() };
            // With AutoMaxSpeed off, the range stays fixed at 0 to 200 km/h instead of being
            // learned.
            var speed = new SpeedContainer { IsEnabled = true, AutoMaxSpeed = false, LowSpeed = 0, HighSpeed = 200, Gain = 100 };
            speed.SetFeedbackCapabilities(new FeedbackCapabilities { Speed = true }, "TestGame");
            speed.SetDefaults(OutputMode.MotorsWithFrequency);

            // The same manager and container are reused, so each run starts from the state the
            // previous one left.
            double low = Run(manager, speed, 50), high = Run(manager, speed, 150);

            Assert.True(low > 0);
            Assert.True(high > low);
            // Standing still gives no output.
            Assert.Equal(0, Run(manager, speed, 0));
        }

        /// <summary>
        /// A device with no internal axis, which leaves external blocking as the only source.
        /// </summary>
        private class ExternalAxisOnly : MotorsWithFrequencyChannelsSettingsProvider<SimagicHapticSettings>
        {
            public override bool CanBlockWithInternalAxis => false;
        }

        [Fact]
        public void PedalBlockingIsForcedToTheOnlySourceTheDeviceHas()
        {
            var settings = new SimagicHapticSettings();
            // Taken before SetProvider, so this checks that the same pedal settings object is
            // updated in place.
            var pedal = settings.GetPedalsSettings(0);

            settings.SetProvider(new MotorsWithFrequencyChannelsSettingsProvider<SimagicHapticSettings>());
            Assert.Equal(BlockingMode.Native, pedal.BlockingMode);

            settings.SetProvider(new ExternalAxisOnly());
            Assert.Equal(BlockingMode.External, pedal.BlockingMode);
        }
    }
}
