using System;
using System.IO;
using GameReaderCommon.GameSettings.Car;
using TaltaZa;
using Xunit;

namespace SimHub.Tests.GameReaderCommon
{
    public class CarSettingsTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder under the temp path, so tests never share files;
        /// Dispose removes the folder and everything in it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "grc-cars-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        [Fact]
        public void CarSettingsAreSavedAndLoaded()
        {
            // The file name comes from the id, not from the model; the assertion below checks that
            // "gt3/evo" becomes "gt3_evo".
            var file = Path.Combine(folder, CarSettings.CarFileName("gt3/evo", "GT3 Evo"));
            var car = new CarSettings { CarId = "gt3/evo", CarModel = "GT3 Evo", MaxRpm = 9000, Redline = 8500, OverrideRedline = true, EnablePerGearRedline = true, IsActive = true };
            car.GearSettings[3].UpshiftRpm = 8200;

            car.ToJsonFileWithVersionning(file);
            var loaded = file.FromJsonFileWithVersionning<CarSettings>();

            // The slash in the id is replaced, so the file sits directly in the folder rather than
            // in a "gt3" subfolder.
            Assert.Equal("gt3_evo.shcarsettings", Path.GetFileName(file));
            Assert.Equal("GT3 Evo", loaded.CarModel);
            Assert.Equal(9000, loaded.MaxRpm);
            Assert.Equal(8500, loaded.Redline);
            Assert.True(loaded.OverrideRedline);
            Assert.Equal(8200, loaded.GearSettings[3].UpshiftRpm);
            // The gear list always reads back with 19 entries, including the gear 3 value saved
            // above.
            Assert.Equal(19, loaded.GearSettings.Count);
            // IsActive was true when saved but reads back false, so it is not kept in the file.
            Assert.False(loaded.IsActive);
        }

        [Fact]
        public void ABrokenFileFallsBackToThePreviousSave()
        {
            var file = Path.Combine(folder, "car.shcarsettings");
            new CarSettings { CarId = "car", MaxRpm = 7000 }.ToJsonFileWithVersionning(file);
            // The second save keeps the 7000 version as the previous save, so the broken current
            // file falls back to 7000 rather than 7500.
            new CarSettings { CarId = "car", MaxRpm = 7500 }.ToJsonFileWithVersionning(file);
            File.WriteAllText(file, "{ broken");

            Assert.Equal(7000, file.FromJsonFileWithVersionning<CarSettings>().MaxRpm);
        }

        [Fact]
        public void RedlineStaysWithinMaxRpm()
        {
            // Redline is capped at MaxRpm: 9000 is clamped to 8000, and lowering MaxRpm to 7000
            // pulls it down again.
            var car = new CarSettings { MaxRpm = 8000, Redline = 9000 };
            Assert.Equal(8000, car.Redline);
            car.MaxRpm = 7000;
            Assert.Equal(7000, car.Redline);
        }
    }
}
