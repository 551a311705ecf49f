/*
 * Holds the game-wide car manager settings and the per-car settings, saved as a main JSON file, a
 * separate color palette file, and one file per car in a "Cars" folder next to the main file. The
 * constructor is private, so instances come from LoadGameSettings. That method runs on the UI
 * dispatcher and blocks until it finishes. It reads the V2 file, falls back to the legacy file and
 * then to defaults, loads the palette, records the file name and then loads the cars. Save writes
 * the same three parts back. The palette and the car list are kept out of the main file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameReaderCommon.GameSettings.Car;
using Newtonsoft.Json;
using TaltaZa;
using TaltaZa.Extensions;
using TaltaZa.WPF;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GameReaderCommon.GameSettings.Car
{
    public class GameSettings : INotifyPropertyChanged
    {
        private GameSettings()
        {
        }

        /// <summary>
        /// This is static, so it is shared by all instances. Each load overwrites it, and Save
        /// writes the palette to the path from the most recent load.
        /// </summary>
        private static string colorfileName;

        internal void Save() 
        {
            this.ToJsonFileWithVersionning(this.fileName);

            // A failure while saving the palette is only logged, and the car files are still
            // saved. An exception from the main file write at the line above is not caught here
            // and stops the rest of the save.
            try
            {
                this.ColorPalette.ToJsonFileWithVersionning(GameSettings.colorfileName);
            }
            catch (Exception ex)
            {
                SimHub.Logging.Current.Error("Error while saving class ColorPalette" + ex);
            }
            foreach (var item in this.CarSettings)
            {
                item.Save(this.GetCarsPath(), false);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool LoadKnownDefaultCarSettings { get; set; } = true;

        [JsonIgnore]
        public ColorPalette ColorPalette { get; internal set; } = new ColorPalette();

        public double RedlineChangeStepPercent { get; set; } = 1;
        public double RedlineChangeStepRPM { get; set; } = 200;

        public double LowfuelChangeStepLaps { get; set; } = 0.2;
        public bool SyncPerGearRedlineFromGameWhenPossible { get; set; } = true;
        public bool DetectABSWhenMissing { get; set; } = true;
        public bool DetectTCWhenMissing { get; set; } = true;

        public double PercentOfGameReportedRedline { get; set; } = 100;
        public double RedLinePercent { get; set; } = 95;
        public double ShiftLight1 { get; set; } = 10;
        public double ShiftLight2 { get; set; } = 10;

        [Obsolete]
        public double MinimumDisplayedRPMPercent { get; set; }

        public bool EnableLowFuelAlert { get; set; } = true;
        public double LowFuelLapsLevel { get; set; } = 1.2;
        public int RepeatLowFuelAlertEvery { get; set; } = 20;


        /// <summary>
        /// Not written to the main file (see ShouldSerializeCarSettings); it is filled from the
        /// individual car files during load.
        /// </summary>
        public SortedObservableCollection<CarSettings> CarSettings { get; set; }

        private string fileName { get; set; }


        public static GameSettings LoadGameSettings(string filePath)
        {
            //Legacy: CarManagerSettings.json, new: CarManagerSettingsV2.json. Will load the old one.
            string oldFileName = System.IO.Path.Combine(filePath, "CarManagerSettings.json");
            string fileName = System.IO.Path.Combine(filePath, "CarManagerSettingsV2.json");
            GameSettings res = null;
            // The whole load runs on the application dispatcher, and Wait blocks the caller until
            // res has been assigned.
            System.Windows.Application.Current.Dispatcher.InvokeAsync(
                () =>
                {
                    try
                    {
                        // The V2 file is tried first, then the legacy file, then fresh defaults.
                        res = fileName.FromJsonFileWithVersionning<GameSettings>() ?? oldFileName.FromJsonFileWithVersionning<GameSettings>() ?? new GameSettings();
                    }
                    catch (Exception ex)
                    {
                        SimHub.Logging.Current.Error("Error while loading gamesettings, gamesettings have been resetted : " + ex);
                        res = new GameSettings();
                    }

                    try
                    {
                        colorfileName = System.IO.Path.Combine(filePath, "ColorPalette.json");
                        // A missing or unreadable palette file gives an empty palette; a failure
                        // is logged in the catch below.
                        res.ColorPalette = colorfileName.FromJsonFileWithVersionning<ColorPalette>() ?? new ColorPalette();
                    }
                    catch (Exception ex)
                    {
                        SimHub.Logging.Current.Error("Error while loading class ColorPalette, class  ColorPalette have been resetted : " + ex);
                        res.ColorPalette = new ColorPalette();
                    }

                    // This is always the V2 path, so data loaded from the legacy file is saved
                    // under the V2 name. It must be set before GetCarsPath, which derives the Cars
                    // folder from it.
                    res.fileName = fileName;

                    res.CarSettings = new SortedObservableCollection<CarSettings>();

                    LoadCarSettings(res.CarSettings, res.GetCarsPath());

                }).Wait();
            return res;

        }

        private static void LoadCarSettings(SortedObservableCollection<CarSettings> carSettings, string carsPath)
        {
            // Creates the folder if it is missing, so enumeration below does not fail on first
            // run.
            System.IO.Directory.CreateDirectory(carsPath);

            foreach (string file in TaltaZa.FileOP.GetFilesWithExtension(carsPath, ".shcarsettings"))
            {
                try
                {
                    CarSettings settings = file.FromJsonFileWithVersionning<CarSettings>();

                    if (settings != null)
                    {
                        //Rename in case car name has been changed through JSON edit
                        if (!(System.IO.Path.GetFileName(settings.GetFilePath(carsPath)).Equals(System.IO.Path.GetFileName(file))))
                        {
                            // The old file is moved aside and deleted, and the settings are then
                            // saved under the expected name.
                            System.IO.File.Move(file, file + ".bak");
                            System.IO.File.Delete(file + ".bak");
                            settings.Save(carsPath, true);
                        }

                        // CarIds are compared without regard to case. The first file loaded for an
                        // id is kept, and later ones are skipped, but their files stay on disk.
                        if (!(carSettings.Any(i => i.CarId.ToLower() == settings.CarId.ToLower())))
                        {
                            carSettings.Add(settings);
                        }
                    }
                }
                catch (Exception ex)
                {
                    SimHub.Logging.Current.Error("Error parsing file " + file + " " + ex);
                }
            }


        }

        /// <summary>
        /// Derives the Cars folder from the main settings file's directory, so it needs fileName to
        /// be set.
        /// </summary>
        private string GetCarsPath()
        {
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.fileName), "Cars");
        }

        internal void RemoveCar(CarSettings car)
        {
            this.CarSettings.Remove(car);
            // Removes the car from the collection, then deletes its file from the Cars folder.
            car.DeleteFile(GetCarsPath());
        }
        /// <summary>
        /// Json.NET calls ShouldSerialize plus the property name; returning false leaves
        /// CarSettings out of the main file.
        /// </summary>
        public bool ShouldSerializeCarSettings()
        {
            return false;
        }
    }

}
