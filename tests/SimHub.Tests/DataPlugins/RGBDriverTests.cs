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
using Xunit;

namespace SimHub.Tests.DataPlugins
{
    /// <summary>
    /// An RGB LED profile as a device output holds it (RGBLedsDriver), fed game frames by the manager.
    /// </summary>
    public class RGBDriverTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "RGBDriverTests" + Guid.NewGuid().ToString("N"));
        private readonly PluginManager manager;
        private readonly RGBLedsDriver driver;

        public RGBDriverTests()
        {
            manager = new PluginManager(root);
            // The lap tracker publishes the live deltas that the LED game data reads.
            manager.EnablePlugin(typeof(PersistantTrackerPlugin));
            driver = new RGBLedsDriver(Path.Combine(root, "leds.json"));
        }

        public void Dispose()
        {
            driver.Dispose();
            Directory.Delete(root, true);
        }

        private void Feed(string gear, int tcLevel)
        {
            var data = new GameData { OldData = new GameFrame(), NewData = new GameFrame(), GameName = "TestGame" };
            GameFrame.Set(data, nameof(GameData.GameRunning), true);
            GameFrame.Set(data.NewData, nameof(StatusDataBase.Gear), gear);
            GameFrame.Set(data.NewData, nameof(StatusDataBase.TCLevel), tcLevel);
            manager.OnDataUpdated(data);
        }

        [Fact]
        public void GearAndTractionControlEffectsLightTheirLeds()
        {
            var group = new GameRunningGroupContainer();
            group.LedContainers.Add(new GearContainer { Gear = "3", Color = Color.Green, LedCount = 2 });
            group.LedContainers.Add(new TCOnContainer { Color = Color.Blue, LedCount = 1, StartPosition = 3 });
            driver.Settings.CurrentProfile.LedContainers.Add(group);

            // Read as a device reads its LEDs (GetResult(null): blended over black, an unlit LED is off); over
            // Color.Transparent, as SimuLight layers it, an unlit LED stays transparent.
            Feed("3", 0);
            var leds = driver.GetResult(null);
            Assert.Equal(new[] { Color.Green.ToArgb(), Color.Green.ToArgb(), Color.Black.ToArgb() }, Array.ConvertAll(leds, c => c.ToArgb()));

            Feed("4", 2);
            leds = driver.GetResult(null);
            Assert.Equal(new[] { Color.Black.ToArgb(), Color.Black.ToArgb(), Color.Blue.ToArgb() }, Array.ConvertAll(leds, c => c.ToArgb()));
        }

        // The LED test data editor's data, as the driver uses it while test mode is on.
        [Fact]
        public void InTestModeTheEffectsShowTheTestDataInsteadOfTheGame()
        {
            driver.Settings.CurrentProfile.LedContainers.Add(new GearContainer { Gear = "3", Color = Color.Green, LedCount = 1 });
            driver.Settings.TestData.GameRunning = true;
            driver.Settings.TestData.GearEx = 3;

            // Read as a device reads its LEDs: blended over black, so an unlit LED is off.
            Feed("4", 0);
            Assert.Equal(Color.Black.ToArgb(), driver.GetResult(null)[0].ToArgb());

            driver.Settings.TestModeEnabled = true;
            Feed("4", 0);
            Assert.Equal(Color.Green.ToArgb(), driver.GetResult(null)[0].ToArgb());

            driver.Settings.TestModeEnabled = false;
            Feed("4", 0);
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
