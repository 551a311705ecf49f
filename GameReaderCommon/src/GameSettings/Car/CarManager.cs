/*
 * Loads per-game settings from a PluginsData folder and manages the redline and low-fuel alert
 * thresholds for the currently selected car, raising an event after each change. Redline presses
 * act on the global percentage when no real car is selected, meaning LastCarSettings is null or
 * the shared default instance. Otherwise they act on the car's RPM redline or, in per-gear mode,
 * on the redline of the last used gear. A lowercase car-id index is rebuilt from the settings' car
 * collection whenever that collection changes.
 */
using GameReaderCommon.Replays;
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using TaltaZa.Extensions;


namespace GameReaderCommon.GameSettings.Car
{
    [AddINotifyPropertyChangedInterface]
    public partial class CarManager
    {
        /// <summary>
        /// Raised with null event args at the end of every IncrementRedLine and DecrementRedLine
        /// call, whichever branch ran; LowFuelAlertValueChanged is raised the same way after each
        /// low-fuel step.
        /// </summary>
        public event EventHandler RedlineValueChanged;
        public event EventHandler LowFuelAlertValueChanged;
        /// <summary>
        /// Subscribers receive the car model and the new per-gear flag; only
        /// TogglePerGearRedlineMode raises it.
        /// </summary>
        public delegate void PerGearRedlineModeChangedDelegate(object source, string carName, bool state);
        public event PerGearRedlineModeChangedDelegate PerGearRedlineModeChanged;

        public void IncrementLowFuelAlert()
        {
            // Adds the configured lap step and passes the sum through Clamp(1, 100) before storing
            // it back.
            GameSettings.LowFuelLapsLevel = (GameSettings.LowFuelLapsLevel + GameSettings.LowfuelChangeStepLaps).Clamp(1, 100);
            LowFuelAlertValueChanged?.Invoke(this, null);
        }

        public void DecrementLowFuelAlert()
        {
            GameSettings.LowFuelLapsLevel = (GameSettings.LowFuelLapsLevel - GameSettings.LowfuelChangeStepLaps).Clamp(1, 100);
            LowFuelAlertValueChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Shared sentinel meaning "no car selected": GetCurrentRedline assigns it when
        /// LastCarSettings is null, and the toggle and redline methods compare against it so that
        /// presses change the global percentage instead of any car's data.
        /// </summary>
        private static CarSettings defaultSettings = new CarSettings();

        public void TogglePerGearRedlineMode()
        {
            var settings = LastCarSettings;
            // Skipped when no real car is selected, so the shared default instance never has
            // per-gear mode switched.
            if (settings != null && settings != defaultSettings)
            {
                settings.EnablePerGearRedline = !settings.EnablePerGearRedline;
                PerGearRedlineModeChanged?.Invoke(this, settings.CarModel, settings.EnablePerGearRedline);
            }
        }

        public GameSettings GameSettings { get; set; }

        //immute value
        private int redlineMini = 60;

        public void IncrementRedLine()
        {
            var carSetting = LastCarSettings;
            //<= 100
            if (carSetting == null || carSetting == defaultSettings)
            {
                // Global mode wraps: with a step of 10, 95 goes to 60 because 105 exceeds 100,
                // while 90 goes to exactly 100.
                if (GameSettings.RedLinePercent + GameSettings.RedlineChangeStepPercent > 100)
                {
                    GameSettings.RedLinePercent = redlineMini;
                }
                else
                {
                    GameSettings.RedLinePercent += GameSettings.RedlineChangeStepPercent;
                }
            }
            //>100
            else
            {
                // The getter/setter pair lets one stepping routine target either the car-wide
                // Redline or, in per-gear mode, the redline of the gear captured now from
                // lastUsedGear; a gear with no stored redline reads as 0 and is lifted to the
                // floor below.
                Func<double> getValue = new Func<double>(() => carSetting.Redline);
                Action<double> setValue = new Action<double>(val => carSetting.Redline = val);
                if (carSetting.EnablePerGearRedline)
                {
                    var gear = carSetting.lastUsedGear;
                    getValue = new Func<double>(() => carSetting.GetRedline(gear).GetValueOrDefault());
                    setValue = new Action<double>(val => carSetting.SetAutoGearRedline(gear, val));
                }
                // Marks the car as using its own RPM redline, which makes GetCurrentRedline and
                // GetCurrentRedlineText report RPM instead of the global percentage.
                carSetting.OverrideRedline = true;
                //minimum
                if (getValue() < carSetting.MaxRpm * redlineMini / 100)
                {
                    setValue(carSetting.MaxRpm * redlineMini / 100);
                }
                //if >=100
                if (getValue() >= carSetting.MaxRpm)
                {
                    // At or above MaxRpm the value wraps back to the 60 percent floor, then is
                    // rounded down to a multiple of the RPM step.
                    setValue(carSetting.MaxRpm * redlineMini / 100);
                    setValue(getValue() - (getValue() % GameSettings.RedlineChangeStepRPM));
                }
                //if >=100
                else if ((getValue() + GameSettings.RedlineChangeStepRPM) > carSetting.MaxRpm)
                {
                    // When one more step would pass MaxRpm, the value stops exactly at MaxRpm so
                    // the next press takes the wrap branch above.
                    setValue(carSetting.MaxRpm);
                }
                else
                {
                    // With MaxRpm 8000 and step 250, 5100 becomes 5350 and is then rounded down to
                    // 5250, so later presses land on step multiples.
                    setValue(getValue() + GameSettings.RedlineChangeStepRPM);
                    //reset to multipe value 
                    setValue(getValue() - (getValue() % GameSettings.RedlineChangeStepRPM));
                }
            }
            RedlineValueChanged?.Invoke(this, null);
        }

        public void RemoveCar(CarSettings car)
        {
            //Needed otherwise controle will complain
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // The removal runs on the WPF application's dispatcher and Wait blocks the caller
                // until it has run, so LastCarSettings is cleared only afterwards.
                GameSettings.RemoveCar(car);
            }).Wait();
            if (LastCarSettings == car)
            {
                LastCarSettings = null;
            }
        }

        public void DecrementRedLine()
        {
            //<=100
            var carSetting = LastCarSettings;
            if (carSetting == null || carSetting == defaultSettings)
            {
                // Global mode wraps the other way: with a step of 10, 65 goes to 100 because 55 is
                // under the 60 percent floor.
                if (GameSettings.RedLinePercent - GameSettings.RedlineChangeStepPercent < redlineMini)
                {
                    GameSettings.RedLinePercent = 100;
                }
                else
                {
                    GameSettings.RedLinePercent -= GameSettings.RedlineChangeStepPercent;
                }
            } //>100
            else
            {
                var getValue = new Func<double>(() => carSetting.Redline);
                var setValue = new Action<double>(val => carSetting.Redline = val);
                if (carSetting.EnablePerGearRedline)
                {
                    var gear = carSetting.lastUsedGear;
                    getValue = () => carSetting.GetRedline(gear).GetValueOrDefault();
                    setValue = val => carSetting.SetAutoGearRedline(gear, val);
                }
                // Because % binds like * and / from left to right, this is 60 percent of MaxRpm
                // rounded down to a step multiple: MaxRpm 8000 and step 250 give 4800 - 50 = 4750.
                var minRpm = carSetting.MaxRpm * redlineMini / 100 - carSetting.MaxRpm * redlineMini / 100 % GameSettings.RedlineChangeStepRPM;
                carSetting.OverrideRedline = true;
                //if >=100
                if (getValue() >= carSetting.MaxRpm)
                {
                    // A value above MaxRpm is first pulled back to MaxRpm, so the stepping below
                    // starts from the top.
                    setValue(carSetting.MaxRpm);
                }
                if (getValue() <= minRpm)
                {
                    // At or below the floor the value wraps up to MaxRpm; with the numbers above,
                    // 4750 becomes 8000.
                    setValue(carSetting.MaxRpm);
                }
                else if ((getValue() - GameSettings.RedlineChangeStepRPM) < redlineMini)
                {
                    setValue(redlineMini);
                }
                else
                {
                    //reset to multipe value
                    setValue(getValue() - (getValue() % GameSettings.RedlineChangeStepRPM));
                    // Rounding down first and then subtracting keeps values on step multiples:
                    // 5300 becomes 5250 and then 5000.
                    setValue(getValue() - GameSettings.RedlineChangeStepRPM);
                }
            }
            RedlineValueChanged?.Invoke(this, null);
        }

        /// <summary>
        /// The unit depends on the mode: per-gear RPM when per-gear mode is on, the global
        /// percentage when the car does not override its redline, and the car-wide RPM otherwise. A
        /// null LastCarSettings is replaced with the shared default instance as a side effect.
        /// </summary>
        public double GetCurrentRedline()
        {
            if (LastCarSettings == null)
            {
                LastCarSettings = defaultSettings;
            }
            if (LastCarSettings.EnablePerGearRedline)
            {
                return LastCarSettings.GetRedline(LastCarSettings.lastUsedGear).GetValueOrDefault();
            }
            if (!LastCarSettings.OverrideRedline)
            {
                return GameSettings.RedLinePercent;
            }
            return LastCarSettings.Redline;
        }

        /// <summary>
        /// Formats the same three cases as GetCurrentRedline, e.g. "Gear 3 : 7200 / 8000", "90%" or
        /// "7200 / 8000", and makes the same null substitution.
        /// </summary>
        public string GetCurrentRedlineText()
        {
            if (LastCarSettings == null)
            {
                LastCarSettings = defaultSettings;
            }
            if (LastCarSettings.EnablePerGearRedline)
            {
                return "Gear " + LastCarSettings.lastUsedGear + " : " + LastCarSettings.GetRedline(LastCarSettings.lastUsedGear).GetValueOrDefault().ToString() + " / " + LastCarSettings.MaxRpm.ToString();
            }
            if (!LastCarSettings.OverrideRedline)
            {
                return GameSettings.RedLinePercent.ToString() + "%";
            }
            return LastCarSettings.Redline.ToString() + " / " + LastCarSettings.MaxRpm.ToString();
        }

        /// <summary>
        /// Keyed by lowercased CarId and rebuilt in full from GameSettings.CarSettings on every
        /// collection change.
        /// </summary>
        private Dictionary<string, CarSettings> carIndex;

        public CarManager(string gameName)
        {
            // A relative path, so it resolves against the process's current directory.
            var gameDataFile = System.IO.Path.Combine("PluginsData", gameName);

            GameSettings = GameSettings.LoadGameSettings(gameDataFile);
            // Subscribing before the first build keeps carIndex in step with every later addition
            // or removal.
            GameSettings.CarSettings.CollectionChanged += CarSettings_CollectionChanged;
            RebuildCarIndex();
            GameName = gameName;
        }

        private void CarSettings_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RebuildCarIndex();
        }

        private int GetEstimatedRedline(CarSettings cs)
        {
            // Scales MaxRpm by the global percentage and truncates to int, e.g. 8000 at 90 percent
            // gives 7200.
            return (int)(cs.MaxRpm * GameSettings.RedLinePercent / 100);
        }

        private void RebuildCarIndex()
        {
            // Grouping by the lowercased id keeps the first car of any case-insensitive duplicate,
            // so ToDictionary never meets a repeated key.
            carIndex = GameSettings.CarSettings.GroupBy(i => i.CarId.ToLower()).ToDictionary(i => i.Key, i => i.First());
        }

        [JsonIgnore]
        public CarSettings LastCarSettings { get; set; }

        [JsonIgnore]
        public bool LastCarSettingsAvailable
        {
            get
            {
                // True only when a car is selected and reports itself active.
                return LastCarSettings != null && LastCarSettings.IsActive;
            }
        }

        public string GameName { get; }

        public void Save()
        {
            GameSettings.Save();
        }
    }
}
