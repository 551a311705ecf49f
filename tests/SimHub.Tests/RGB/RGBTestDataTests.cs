using System;
using System.Drawing;
using System.IO;
using System.Linq;
using GameReaderCommon;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.PersistantTracker;
using SimHub.Plugins.DataPlugins.RGBDriver;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Groups;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Status;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using SimHub.Tests.DataPlugins;
using Xunit;

namespace SimHub.Tests.RGB
{
    /// <summary>
    /// The LED test data editor's data, as the driver of a LED profile uses it while test mode is on.
    /// </summary>
    public class RGBTestDataTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "RGBTestDataTests" + Guid.NewGuid().ToString("N"));
        private readonly PluginManager manager;
        private readonly RGBLedsDriver driver;

        public RGBTestDataTests()
        {
            manager = new PluginManager(root);
            manager.EnablePlugin(typeof(PersistantTrackerPlugin));
            driver = new RGBLedsDriver(Path.Combine(root, "leds.json"));
        }

        public void Dispose()
        {
            driver.Dispose();
            Directory.Delete(root, true);
        }

        private void FeedGear(string gear)
        {
            var data = new GameData { OldData = new GameFrame(), NewData = new GameFrame(), GameName = "TestGame" };
            GameFrame.Set(data, nameof(GameData.GameRunning), true);
            GameFrame.Set(data.NewData, nameof(StatusDataBase.Gear), gear);
            manager.OnDataUpdated(data);
        }

        [Fact]
        public void InTestModeTheEffectsShowTheTestDataInsteadOfTheGame()
        {
            driver.Settings.CurrentProfile.LedContainers.Add(new GearContainer { Gear = "3", Color = Color.Green, LedCount = 1 });
            driver.Settings.TestData.GameRunning = true;
            driver.Settings.TestData.GearEx = 3;

            // Read as a device reads its LEDs: blended over black, so an unlit LED is off.
            FeedGear("4");
            Assert.Equal(Color.Black.ToArgb(), driver.GetResult(null)[0].ToArgb());

            driver.Settings.TestModeEnabled = true;
            FeedGear("4");
            Assert.Equal(Color.Green.ToArgb(), driver.GetResult(null)[0].ToArgb());

            driver.Settings.TestModeEnabled = false;
            FeedGear("4");
            Assert.Equal(Color.Black.ToArgb(), driver.GetResult(null)[0].ToArgb());
        }

        [Fact]
        public void TestCarChoicesAreTheCarsNamedByEveryProfilesEffects()
        {
            var other = new Profile { Name = "Other" };
            driver.Settings.AddProfile(other, false);
            var group = new GameRunningGroupContainer();
            group.LedContainers.Add(new GameCarModelGroupContainer { CarModel = "Car A" });
            driver.Settings.CurrentProfile.LedContainers.Add(group);
            other.LedContainers.Add(new GameCarModelGroupContainer { CarModel = "Car B" });
            other.LedContainers.Add(new GameCarModelGroupContainer());

            var cars = driver.Settings.TestData.Provider.GetAllCarChoices().Select(c => c.CarModel).OrderBy(c => c).ToArray();
            Assert.Equal(new[] { "Car A", "Car B" }, cars);
        }
    }
}
