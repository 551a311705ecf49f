using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.ShakeItV3;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations;
using SimHub.Plugins.ProfilesCommon;
using SimHub.Tests.WelraLix;
using TaltaZa;
using Xunit;

namespace SimHub.Tests.ShakeIt
{
    /// <summary>
    /// The motors side: the effects a profile computes from the game data go through a motor
    /// device's channel maps to its vibration output, which sets each motor's level.
    /// </summary>
    public class ShakeItMotorsTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "ShakeItMotorsTests" + Guid.NewGuid().ToString("N"));

        public ShakeItMotorsTests()
        {
            ShakeItV3EffectsTests.StartManager(root);
        }

        public void Dispose()
        {
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        private class CarFrame : StatusDataBase
        {
            public CarFrame() : base(true, new GameUnitSettings())
            {
            }

            public override object GetRawDataObject() => null;
        }

        private static GameData Frame(double speedKmh)
        {
            var data = new GameData { OldData = new CarFrame(), NewData = new CarFrame() };
            typeof(GameData).GetProperty(nameof(GameData.GameRunning)).SetValue(data, true);
            typeof(StatusDataBase).GetProperty(nameof(StatusDataBase.SpeedKmh), BindingFlags.Public | BindingFlags.Instance).SetValue(data.NewData, speedKmh);
            return data;
        }

        private static SpeedContainer SpeedEffect(int highSpeed)
        {
            var container = new SpeedContainer { IsEnabled = true, AutoMaxSpeed = false, LowSpeed = 0, HighSpeed = highSpeed, Gain = 100 };
            container.SetFeedbackCapabilities(new FeedbackCapabilities { Speed = true }, "TestGame");
            return container;
        }

        /// <summary>
        /// One frame as the motors plugin runs it: the profile's containers get the motors output
        /// type, compute, their effective effects are collected, and the device's output gets each
        /// effect with its channel map; returns the motors' levels.
        /// </summary>
        private static double[] Run(VibrationChannelSettings device, GameData data, params EffectsContainerBase[] containers)
        {
            var profile = new GroupContainer { IsEnabled = true, Gain = 100 };
            foreach (var container in containers) profile.EffectsContainers.Add(container);
            profile.SetDefaults(OutputMode.Motors);
            var calibrated = new CalibratedFeedbackData(data.NewData.FeedbackData, new CalibrationDataProvider("ShakeItMotorsTestGame"), new FeedbackCapabilities { Speed = true });
            profile.ProcessEffects(data, calibrated, true);
            var effects = new List<EffectOutput>();
            profile.CollectEffectiveEffects(effects);
            var mappings = effects.Select(e => new KeyValuePair<EffectOutput, EffectToChannelsMap>(e, device.GetMap(e, e.Container))).ToList();
            new VibrationOutput(device).UpdateOutput(true, 100, mappings);
            return device.ChannelStatus.Select(s => s.Value).ToArray();
        }

        private static VibrationChannelSettings Motors(int minimumForce = 0) =>
            new StandardVibrationChannelSettings("3DRap", 2, DeviceType.ThreeDRap, 0, minimumForce);

        [Fact]
        public void EffectOutputFollowsTheSpeedAndReachesTheMotorsLevel()
        {
            var device = Motors();
            var speed = SpeedEffect(200);

            Assert.Equal(new[] { 25d, 25d }, Run(device, Frame(50), speed));
            Assert.Equal(new[] { 75d, 75d }, Run(device, Frame(150), speed));
        }

        [Fact]
        public void MinimumForceLiftsOnlyRunningMotors()
        {
            var device = Motors(minimumForce: 20);
            var speed = SpeedEffect(200);

            Assert.Equal(60, Run(device, Frame(100), speed)[0], 6);
            Assert.Equal(0, Run(device, Frame(0), speed)[0], 6);
        }

        [Fact]
        public void GroupEffectsOnOneMotorTakeTheStrongestScaledByTheGroupGain()
        {
            var device = Motors();
            var group = new GroupContainer { IsEnabled = true, Gain = 50 };
            var slow = SpeedEffect(400);
            var fast = SpeedEffect(100);
            group.EffectsContainers.Add(slow);
            group.EffectsContainers.Add(fast);

            // At 80 km/h the two effects give 20 and 80: the motor takes 80, halved by the group.
            Assert.Equal(new[] { 40d, 40d }, Run(device, Frame(80), group));
        }

        /// <summary>
        /// The 12 motors of the Arduino board: an effect's own map (as the custom map screen edits it) sends it to
        /// motor 5 alone, and the motors settings saved and read as the plugin does keep that map.
        /// </summary>
        [Fact]
        public void AnEffectMappedToMotorFiveDrivesItAndKeepsItsMapWhenSavedAndRead()
        {
            var settings = new ShakeItSettings<VibrationOutputManager>();
            var speed = SpeedEffect(200);
            Run(settings.OutputManager.ArduinoSettings, Frame(100), speed);
            foreach (var motor in settings.OutputManager.ArduinoSettings.EffectToChannelsMapStore.Values.Single().Maps)
                motor.Value.IsEnabled = motor.Key == 5;

            var expected = new double[12];
            expected[4] = 50;
            Assert.Equal(expected, Run(settings.OutputManager.ArduinoSettings, Frame(100), speed));

            var file = Path.Combine(root, "ShakeITMotorsSettings.json");
            Directory.CreateDirectory(root);
            settings.ToJsonFileWithVersionning(file);
            var read = file.FromJsonFileWithVersionning<ShakeItSettings<VibrationOutputManager>>();
            Assert.Equal(expected, Run(read.OutputManager.ArduinoSettings, Frame(100), speed));
        }
    }

    /// <summary>
    /// A ShakeIt profile kept for one car, saved by the plugin and read back by a new start.
    /// </summary>
    public class ShakeItProfilesTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "ShakeItProfiles" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        private ShakeITBSV3Plugin Start()
        {
            var manager = new PluginManager(root);
            manager.EnablePlugin(typeof(ShakeITBSV3Plugin));
            return manager.GetPlugin<ShakeITBSV3Plugin>();
        }

        // A ShakeIt profile makes its timer through WPF's Application.Current.Dispatcher.Invoke(Action), an overload
        // that Mono's WindowsBase lacks (and no Application runs here): runs where WPF is.
        [WpfFact]
        public void ProfileSavedForOneCarIsReadBackForThatCarOnly()
        {
            var plugin = Start();
            var profile = new ShakeItProfile { Name = "Car A", GameCode = "AssettoCorsa" };
            profile.CarChoices.Add(new CarChoice { CarId = "car_a" });
            plugin.Settings.AddProfile(profile);
            plugin.SaveSettings();

            var read = Start().Settings.Profiles;
            var carProfile = Assert.Single(read, p => p.Name == "Car A");
            Assert.True(carProfile.IsMatch("AssettoCorsa", "car_a"));
            Assert.False(carProfile.IsMatch("AssettoCorsa", "car_b"));
        }
    }
}
