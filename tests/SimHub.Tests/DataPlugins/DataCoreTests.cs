using System;
using System.IO;
using GameReaderCommon;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.DataCore;
using Xunit;

namespace SimHub.Tests.DataPlugins
{
    /// <summary>
    /// The data core plugin as the manager holds it, fed frames of a car burning 2 l a lap.
    /// </summary>
    public class DataCoreTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "DataCoreTests" + Guid.NewGuid().ToString("N"));
        private readonly PluginManager manager;

        public DataCoreTests()
        {
            manager = new PluginManager(root);
            manager.EnablePlugin(typeof(DataCorePlugin));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// lapDistance counts laps: its whole part is the completed laps and its fraction the track
        /// position. So 1.45 is one lap done and 45% into the next.
        /// </summary>
        private void Feed(double lapDistance, double fuel, bool inPit = false)
        {
            // OldData is left empty; only NewData carries the readings.
            var data = new GameData { OldData = new GameFrame(), NewData = new GameFrame() };
            GameFrame.Set(data, nameof(GameData.GameRunning), true);
            var d = data.NewData;
            GameFrame.Set(d, nameof(StatusDataBase.CompletedLaps), (int)Math.Floor(lapDistance));
            GameFrame.Set(d, nameof(StatusDataBase.TrackPositionPercent), lapDistance - Math.Floor(lapDistance));
            GameFrame.Set(d, nameof(StatusDataBase.Fuel), fuel);
            GameFrame.Set(d, nameof(StatusDataBase.IsInPit), inPit ? 1 : 0);
            GameFrame.Set(d, nameof(StatusDataBase.SpeedKmh), 180.0);
            manager.OnDataUpdated(data);
        }

        [Fact]
        public void FuelPerLapAndRemainingLapsComeFromTheDrivenLaps()
        {
            // From 0.05 to 1.45 laps at 2 l a lap, the fuel falls from 49.9 l to 47.1 l.
            for (int i = 5; i <= 145; i++)
            {
                Feed(i / 100.0, 50 - 2 * i / 100.0);
            }

            Assert.Equal(2.0, (double)manager.GetPropertyValue("DataCorePlugin.Computed.Fuel_LitersPerLap"), 3);
            // Remaining laps are the last fuel over the consumption: (50 - 2.9) / 2 = 23.55.
            Assert.Equal((50 - 2 * 1.45) / 2, (double)manager.GetPropertyValue("DataCorePlugin.Computed.Fuel_RemainingLaps"), 3);
            Assert.Equal(180.0, manager.GetPropertyValue("DataCorePlugin.GameData.SpeedKmh"));
            Assert.Equal(true, manager.GetPropertyValue("DataCorePlugin.GameData.GameRunning"));
        }

        [Fact]
        public void TheStretchSpentInThePitsIsNotCounted()
        {
            // A clean 2 l a lap up to 0.60 laps, leaving 48.8 l.
            for (int i = 5; i <= 60; i++)
            {
                Feed(i / 100.0, 50 - 2 * i / 100.0);
            }
            // Refuelled in the pits: counted, the rise would lower the consumption.
            for (int i = 61; i <= 70; i++)
            {
                // Fuel rises 3 l a frame, reaching 80 l at 0.70 laps.
                Feed(i / 100.0, 50 + 3 * (i - 60), inPit: true);
            }
            for (int i = 71; i <= 90; i++)
            {
                // From 80 l the burn is back to 2 l a lap. A 2.0 result means only the stretches
                // outside the pits were counted.
                Feed(i / 100.0, 80 - 2 * (i - 70) / 100.0);
            }

            Assert.Equal(2.0, (double)manager.GetPropertyValue("DataCorePlugin.Computed.Fuel_LitersPerLap"), 3);
        }
    }
}
