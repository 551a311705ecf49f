using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PropertyChanged;
using TaltaZa.WPF;
using TaltaZa;
using System.Windows;

#pragma warning disable 1591

namespace GameReaderCommon.GameSettings.Car
{
    /// <summary>
    /// Gameplay setting for different cars.
    /// </summary>
    [ImplementPropertyChanged, Serializable]
    public class GameSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// The increase/decrease step of the RedlinePercent setting when the corresponding plugin Action is fired.
        /// </summary>
        public double RedlineChangeStepPercent { get; set; } = 1;

        /// <summary>
        /// The increase/decrease step of the RedlineRPM setting when the corresponding plugin Action is fired.
        /// </summary>
        public double RedlineChangeStepRPM { get; set; } = 200;

        /// <summary>
        /// The increase/decrease step of the LowFuelLaps setting when the corresponding plugin Action is fired.
        /// </summary>
        public double LowfuelChangeStepLaps { get; set; } = 0.2d;

        /// <summary>
        /// Sync the per gear rpm setting with game car profile rpm shiftpoint.
        /// </summary>
        public bool SyncPerGearRedlineFromGameWhenPossible { get; set; } = true;

        /// <summary>
        /// Percentage to apply to game redline to get RPM pie chart / bar maximum value.
        /// </summary>
        public double PercentOfGameReportedRedline { get; set; } = 100;

        /// <summary>
        /// Percentage of the RPM pie chart / bar maximum value to trigger Redline action.
        /// </summary>
        public double RedLinePercent { get; set; } = 95;

        /// <summary>
        /// Percentage of the RPM bar counted into First ShiftLight.
        /// </summary>
        public double ShiftLight1 { get; set; } = 10;

        /// <summary>
        /// Percentage of the RPM bar counted into Second ShiftLight.
        /// </summary>
        public double ShiftLight2 { get; set; } = 10;

        /// <summary>
        /// DEPRECATED
        /// </summary>
        [Obsolete]
        public double MinimumDisplayedRPMPercent { get; set; }

        /// <summary>
        /// Defines if the low fuel alert is enabled.
        /// </summary>
        public bool EnableLowFuelAlert { get; set; } = true;

        /// <summary>
        /// Remaining lap of fuel under which the LowFuel plugin action is fired.
        /// </summary>
        public double LowFuelLapsLevel { get; set; } = 1.2;

        /// <summary>
        /// Repeat the Low Fuel alert every % set laps
        /// </summary>
        public int RepeatLowFuelAlertEvery { get; set; } = 20;

        /// <summary>
        /// Gameplay settings per car model.
        /// </summary>
        public SortedObservableCollection<CarSettings> CarSettings { get; set; }

        /// <summary>
        /// Cars are kept in their own per-car files under the Cars folder, never in the main
        /// settings JSON.
        /// </summary>
        public bool ShouldSerializeCarSettings()
        {
            return false;
        }

        private string fileName { get; set; }

        /// <summary>
        /// Load game settings from a file
        /// </summary>
        /// <returns></returns>
        public static GameSettings LoadGameSettings(string filePath)
        {
            string oldFileName = Path.Combine(filePath, "CarManagerSettings.json");
            string fileName = Path.Combine(filePath, "CarManagerSettingsV2.json");
            GameSettings res = null;
            // Runs on the WPF UI thread and blocks until finished, because CarSettings is an
            // observable collection that the UI binds to.
            var wait = Application.Current.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    // Tries the V2 file first, then the older file name, then falls back to
                    // defaults.
                    res = ((fileName.FromJsonFileWithVersionning<GameSettings>(5)
                    ?? oldFileName.FromJsonFileWithVersionning<GameSettings>(5)) ?? new GameSettings());

                }
                catch (Exception e)
                {
                    SimHub.Logging.Current.Error("Error while loading gamesettings, gamesettings have been resetted : " + e);
                    res = new GameSettings();
                }
                // Always the V2 name, so settings read from the old file are saved back as V2.
                res.fileName = fileName;
                res.CarSettings = new SortedObservableCollection<CarSettings>();
                LoadCarSettings(res.CarSettings, res.GetCarsPath());

            });
            wait.Wait();
            return res;
        }


        /// <summary>
        /// Load car settings
        /// </summary>
        /// <param name="carSettings"></param>
        /// <param name="carsPath"></param>
        private static void LoadCarSettings(SortedObservableCollection<CarSettings> carSettings, String carsPath)
        {
            Directory.CreateDirectory(carsPath);
            foreach (string file in Directory.GetFiles(carsPath, "*.shcarsettings"))
            {
                try
                {
                    var content = file.FromJsonFileWithVersionning<CarSettings>(5);
                    if (content != null)
                    {
                        // When the stored id gives a file name different from the current one, the
                        // car is rewritten under the expected name and the old file removed. Save
                        // writes only when the car is marked modified.
                        if (!Path.GetFileName(content.GetFilePath(carsPath)).Equals(Path.GetFileName(file)))
                        {
                            content.Save(carsPath);
                            File.Delete(file);
                        }
                        // Duplicate ids keep the first file read; later duplicates are skipped.
                        if (!carSettings.Any(i => i.CarId == content.CarId)) carSettings.Add(content);
                    }
                }
                catch (Exception e)
                {
                    SimHub.Logging.Current.Error("Error parsing file " + file + " " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Private constructor, called by deserialisation
        /// </summary>
        private GameSettings()
        {
        }

        /// <summary>
        /// Save the current gamesettings (called by the plugin after closing the gamesettings window).
        /// </summary>
        internal void Save()
        {
            // Written before the cars; each car writes only if it was modified.
            this.ToJsonFileWithVersionning(fileName, 5);
            foreach (CarSettings car in CarSettings)
            {
                car.Save(GetCarsPath());
            }
        }

        /// <summary>
        /// Gets the car settings path.
        /// </summary>
        /// <returns></returns>
        private string GetCarsPath()
        {
            // Car files sit in a "Cars" folder next to the main settings file.
            return Path.Combine(Path.GetDirectoryName(fileName), "Cars");
        }

        /// <summary>
        /// Removes a car and deletes its settings file.
        /// </summary>
        internal void RemoveCar(CarSettings car)
        {
            // Removed from the collection even if deleting the file fails; DeleteFile logs the
            // error instead of throwing.
            CarSettings.Remove(car);
            car.DeleteFile(GetCarsPath());
        }
    }
}
