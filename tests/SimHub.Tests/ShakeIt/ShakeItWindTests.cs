using System;
using System.IO;
using System.Reflection;
using GameReaderCommon;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.ShakeItWind;
using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;
using SimHub.Plugins.ProfilesCommon;
using Xunit;

namespace SimHub.Tests.ShakeIt
{
    /// <summary>
    /// Game frames as a reader hands them over: the status setters are internal to GameReaderCommon.
    /// </summary>
    internal class Frame : StatusDataBase
    {
        public Frame() : base(true, new GameUnitSettings())
        {
        }

        public override object GetRawDataObject() => null;

        public static GameData Running(double speedKmh)
        {
            var data = new GameData { OldData = new Frame(), NewData = new Frame() };
            Set(data.NewData, nameof(StatusDataBase.SpeedKmh), speedKmh);
            Set(data, nameof(GameData.GameRunning), true);
            return data;
        }

        /// <summary>
        /// The property must be public on the target's runtime type, or GetProperty returns null
        /// and SetValue throws.
        /// </summary>
        public static void Set(object target, string property, object value)
        {
            target.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance)
                .SetValue(target, value);
        }
    }

    /// <summary>
    /// The speed wind curve on its own.
    /// </summary>
    public class DynamicWindCurveTests
    {
        /// <summary>
        /// Gain band 20–80, with the top of the speed scale at 200 km/h.
        /// </summary>
        private readonly DynamicWindSettings wind = new DynamicWindSettings { MinGain = 20, MaxGain = 80, MaximumSpeed = 200 };

        private double CenterAt(double speedKmh)
        {
            wind.Update(Frame.Running(speedKmh), new CorrectionSettings());
            return wind.OutputStatus.Center;
        }

        [Fact]
        public void SpeedMapsIntoTheGainBand()
        {
            // 100 of 200 km/h is halfway through the band: 20 + 0.5 × 60 = 50. 400 km/h clamps to
            // 80, and 1 km/h gives 0.
            Assert.Equal(50, CenterAt(100), 6);
            Assert.Equal(80, CenterAt(400), 6);
            Assert.Equal(0, CenterAt(1), 6);
        }

        [Fact]
        public void CurvingWithoutFeedbackDataBlowsTheSpeedLevelOnBothSides()
        {
            var data = Frame.Running(100);
            // With no feedback data there is no curve to read, so left and right both take the
            // center level.
            Frame.Set(data.NewData, nameof(StatusDataBase.FeedbackData), null);
            wind.Update(data, new CorrectionSettings());
            Assert.Equal(50, wind.OutputStatus.Left, 6);
            Assert.Equal(50, wind.OutputStatus.Right, 6);
        }
    }

    public class ShakeItWindTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "ShakeItWindTests" + Guid.NewGuid().ToString("N"));
        private readonly PluginManager manager;
        private readonly ShakeItWindPlugin plugin;

        public ShakeItWindTests()
        {
            manager = new PluginManager(root);
            manager.EnablePlugin(typeof(ShakeItWindPlugin));
            plugin = manager.GetPlugin<ShakeItWindPlugin>();
            var dynamicWind = plugin.Settings.CurrentProfile.DynamicWindSettings;
            // A 0–100 band makes the fan level simply speed / 200 × 100.
            dynamicWind.MinGain = 0;
            dynamicWind.MaxGain = 100;
            dynamicWind.MaximumSpeed = 200;
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private double CenterAt(double speedKmh)
        {
            var data = Frame.Running(speedKmh);
            manager.OnDataUpdated(data);
            // Plugin properties are read under the plugin's name as a prefix.
            return (double)manager.GetPropertyValue("ShakeItWindPlugin.OutputCenter");
        }

        [Fact]
        public void FanLevelFollowsSpeedAlongTheTopSpeedScale()
        {
            Assert.Equal(50, CenterAt(100), 6);
            Assert.Equal(100, CenterAt(200), 6);
            // 50 / 200 × 100 = 25.
            Assert.Equal(25, CenterAt(50), 6);
        }

        [Fact]
        public void BelowTwoKmhTheFansStayOff()
        {
            // A frame at speed comes first, so the 0 is due to the cutoff and not to the fans
            // never having started.
            CenterAt(100);
            Assert.Equal(0, CenterAt(1.5), 6);
        }

        [Fact]
        public void LearnedTopSpeedRisesByTwoKmhPerFrame()
        {
            var dynamicWind = plugin.Settings.CurrentProfile.DynamicWindSettings;
            // With a top speed of 0, the top speed is learned from the car. It rises by 2 km/h per
            // frame, so 300 km/h is above the scale after one frame and the level clamps at 100.
            dynamicWind.MaximumSpeed = 0;
            CenterAt(300);
            Assert.Equal(2, dynamicWind.CurrentCarMaxSpeed);
            Assert.Equal(100, CenterAt(300), 6);
            Assert.Equal(4, dynamicWind.CurrentCarMaxSpeed);
        }

        [Fact]
        public void GainStepsWorkOnAProfileCopiedFromAnother()
        {
            var profile = plugin.Settings.CurrentProfile;
            // Steps of 5 apply to both the static and the dynamic gain after the copy: 50 becomes
            // 55 and 45.
            profile.CopyProfilePropertiesFrom(new WindProfile { Name = "Other" });
            profile.StaticWindSettings.Gain = 50;
            profile.StaticWindSettings.IncreaseGain();
            Assert.Equal(55, profile.StaticWindSettings.Gain);
            profile.DynamicWindSettings.MaxGain = 50;
            profile.DynamicWindSettings.DecreaseGain();
            Assert.Equal(45d, profile.DynamicWindSettings.MaxGain);
        }

        [Fact]
        public void ModePropertiesFollowAProfileSwitch()
        {
            var other = new WindProfile { Name = "Other" };
            plugin.Settings.AddProfile(other);
            other.DynamicWindSettings.MaxGain = 40;
            // The mode property is read from the profile that was just made current, not from the
            // one active when the plugin started.
            plugin.Settings.CurrentProfile = other;
            Assert.Equal(40d, (double)manager.GetPropertyValue("ShakeItWindPlugin.DynamicGain"));
        }

        [Fact]
        public void ProfileSavedForOneCarIsReadBackForThatCarOnly()
        {
            var profile = new WindProfile { Name = "Car A", GameCode = "AssettoCorsa" };
            profile.CarChoices.Add(new CarChoice { CarId = "car_a" });
            plugin.Settings.AddProfile(profile);
            plugin.SaveSettings();

            // A second manager on the same root reads back what the first saved.
            var other = new PluginManager(root);
            other.EnablePlugin(typeof(ShakeItWindPlugin));
            var read = other.GetPlugin<ShakeItWindPlugin>().Settings.Profiles;
            var carProfile = Assert.Single(read, p => p.Name == "Car A");
            Assert.True(carProfile.IsMatch("AssettoCorsa", "car_a"));
            Assert.False(carProfile.IsMatch("AssettoCorsa", "car_b"));
            // The default profile is present too, and it does not match the car bound to the other
            // profile.
            Assert.False(Assert.Single(read, p => p.Name == "Default profile").IsMatch("AssettoCorsa", "car_a"));
        }
    }
}
