using System;
using System.Drawing;
using System.IO;
using GameReaderCommon;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.PersistantTracker;
using SimHub.Plugins.DataPlugins.RGBDriver;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Groups;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Status;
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
    }
}
