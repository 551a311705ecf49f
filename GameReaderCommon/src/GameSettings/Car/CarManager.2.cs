/*
 * Lets a user step the low-fuel lap alert and the shift redline up and down, and reports the
 * current redline. With no last car, redline changes go to a global percentage in GameSettings.
 * With a last car, they go to that car's settings in rpm, either for the whole car or for its last
 * used gear, and each change raises RedlineValueChanged. The constructor loads GameSettings from
 * PluginsData/<game>, and an index by CarId is rebuilt whenever the car list changes.
 * LastCarSettings picks which car the commands act on and raises change notifications for binding.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using TaltaZa.Extensions;

namespace GameReaderCommon.GameSettings.Car
{
    public class CarManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised with null event args after every increment or decrement of the redline, whichever
        /// target was changed.
        /// </summary>
        public event EventHandler RedlineValueChanged;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Adds LowfuelChangeStepLaps to the global low-fuel lap level and passes the sum through
        /// Clamp(1, 100), so level 3 with step 1 gives 4. LowFuelAlertValueChanged is raised
        /// afterwards.
        /// </summary>
        public void IncrementLowFuelAlert()
        {
            GameSettings.LowFuelLapsLevel = (GameSettings.LowFuelLapsLevel + GameSettings.LowfuelChangeStepLaps).Clamp(1, 100);
            LowFuelAlertValueChanged?.Invoke(this, null);
        }
        public event EventHandler LowFuelAlertValueChanged;

        public delegate void PerGearRedlineModeChangedDelegate(object source, string carName, bool state);
        public event PerGearRedlineModeChangedDelegate PerGearRedlineModeChanged;

        /// <summary>
        /// Same as IncrementLowFuelAlert, but subtracts the step before Clamp(1, 100).
        /// </summary>
        public void DecrementLowFuelAlert()
        {
            GameSettings.LowFuelLapsLevel = (GameSettings.LowFuelLapsLevel - GameSettings.LowfuelChangeStepLaps).Clamp(1, 100);
            LowFuelAlertValueChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Flips per-gear mode only for a real car. With no last car, the shared defaultSettings is
        /// left untouched and no event is raised.
        /// </summary>
        public void TogglePerGearRedlineMode()
        {
            CarSettings cS = LastCarSettings ?? defaultSettings;

            if (cS != defaultSettings)
            {
                cS.EnablePerGearRedline = !cS.EnablePerGearRedline;
                PerGearRedlineModeChanged?.Invoke(this, cS.CarModel, cS.EnablePerGearRedline);
            }
        }

        /// <summary>
        /// Lowest redline as a percentage: 60 % of MaxRpm for a car, or 60 as the floor of the
        /// global percentage.
        /// </summary>
        private int redlineMini = 60;

        /// <summary>
        /// With no last car, the global percentage wraps: 90 + 10 gives 100, while 95 + 10 exceeds
        /// 100 and restarts at 60. With a car it works in rpm, either on Redline or, in per-gear
        /// mode, on the redline of lastUsedGear. The red/setred closures let one body serve both
        /// cases.
        /// </summary>
        public void IncrementRedLine()
        {
            CarSettings tmpcurrentCarSettings = LastCarSettings ?? defaultSettings;
            if (tmpcurrentCarSettings == defaultSettings)
            {
                if (GameSettings.RedLinePercent + GameSettings.RedlineChangeStepPercent > 100)
                {
                    GameSettings.RedLinePercent = redlineMini;
                }
                else
                {
                    GameSettings.RedLinePercent = GameSettings.RedLinePercent + GameSettings.RedlineChangeStepPercent;
                }
            }
            else
            {

                Func<double> red = ()=>tmpcurrentCarSettings.Redline;
                Action<double> setred = (double val)=> tmpcurrentCarSettings.Redline = val;
                if (tmpcurrentCarSettings.EnablePerGearRedline)
                {
                    var gear = tmpcurrentCarSettings.lastUsedGear;
                    red = () => tmpcurrentCarSettings.GetRedline(gear).GetValueOrDefault();
                    setred = (val) => tmpcurrentCarSettings.SetAutoGearRedline(gear, val);
                }
                // Every manual step marks the car as overriding, so GetCurrentRedline reports this
                // car's Redline instead of the global percentage.
                tmpcurrentCarSettings.OverrideRedline = true;
                // A value below the floor is raised to it first; with MaxRpm 8000 the floor is
                // 8000 * 60 / 100 = 4800.
                if (red() < (tmpcurrentCarSettings.MaxRpm * redlineMini / 100))
                {
                    setred(tmpcurrentCarSettings.MaxRpm * redlineMini / 100);

                }
                // At or above MaxRpm the value wraps to the floor, rounded down to a multiple of
                // RedlineChangeStepRPM, so 4800 with a step of 250 becomes 4750.
                if (red() >= tmpcurrentCarSettings.MaxRpm)
                {
                    setred(tmpcurrentCarSettings.MaxRpm * redlineMini / 100);
                    setred(red() - red() % GameSettings.RedlineChangeStepRPM);
                    
                }
                else if (red() + GameSettings.RedlineChangeStepRPM > tmpcurrentCarSettings.MaxRpm)
                {
                    // A step that would pass MaxRpm stops exactly at MaxRpm, e.g. 7900 + 250 >
                    // 8000 gives 8000, so the next increment wraps.
                    setred(tmpcurrentCarSettings.MaxRpm);
                }
                else
                {
                    // Otherwise adds one step, then snaps down to the step grid by reading the
                    // value back through red(): 5010 + 250 = 5260, snapped to 5250.
                    setred(red() + GameSettings.RedlineChangeStepRPM);
                    setred(red() - red() % GameSettings.RedlineChangeStepRPM);
                }
            }
            RedlineValueChanged?.Invoke(this, null);
        }


        /// <summary>
        /// Waits until GameSettings.RemoveCar has run on the WPF dispatcher thread. Then it drops
        /// LastCarSettings if that was the removed car, so later commands no longer target it.
        /// </summary>
        public void RemoveCar(CarSettings car)
        {
            Application.Current.Dispatcher.InvokeAsync(() => GameSettings.RemoveCar(car)).Wait();

            if (LastCarSettings == car)
            {
                LastCarSettings = null;
            }

        }

        /// <summary>
        /// Mirror of IncrementRedLine. The global percentage wraps the other way: 70 - 10 = 60 is
        /// kept, while 65 - 10 = 55 falls below 60 and restarts at 100.
        /// </summary>
        public void DecrementRedLine()
        {
            CarSettings tmpcurrentCarSettings = LastCarSettings ?? defaultSettings;
            if (tmpcurrentCarSettings == defaultSettings)
            {
                if (GameSettings.RedLinePercent - GameSettings.RedlineChangeStepPercent < redlineMini)
                {
                    GameSettings.RedLinePercent = 100;
                }
                else
                {
                    GameSettings.RedLinePercent = GameSettings.RedLinePercent - GameSettings.RedlineChangeStepPercent;
                }
            }
            else 
            {
                Func<double> red = () => tmpcurrentCarSettings.Redline;
                Action<double> setred = (double val) => tmpcurrentCarSettings.Redline = val;
                if (tmpcurrentCarSettings.EnablePerGearRedline)
                {
                    var gear = tmpcurrentCarSettings.lastUsedGear;
                    red = () => tmpcurrentCarSettings.GetRedline(gear).GetValueOrDefault();
                    setred = (val) => tmpcurrentCarSettings.SetAutoGearRedline(gear, val);
                }

                // Floor snapped down to the step grid: MaxRpm 8000 with a step of 250 gives 4800 -
                // 50 = 4750.
                var minRed = ((double)(tmpcurrentCarSettings.MaxRpm * redlineMini / 100) - ((tmpcurrentCarSettings.MaxRpm * redlineMini / 100) % GameSettings.RedlineChangeStepRPM));
                tmpcurrentCarSettings.OverrideRedline = true;
                // A value at or above MaxRpm is first pulled back to MaxRpm before the checks
                // below.
                if (red() >= tmpcurrentCarSettings.MaxRpm)
                {
                    setred(tmpcurrentCarSettings.MaxRpm);
                }
                // At or below the snapped floor, the value wraps up to MaxRpm.
                if (red() <= minRed)
                {
                    setred(tmpcurrentCarSettings.MaxRpm);
                }
                else if (red() - GameSettings.RedlineChangeStepRPM < redlineMini)
                {
                    // This branch compares against redlineMini itself, 60, and sets exactly that
                    // value.
                    setred(redlineMini);
                }
                else
                {
                    // Otherwise snaps down to the grid and then takes one step down: 5260 becomes
                    // 5250, then 5000.
                    setred(red() - red() % GameSettings.RedlineChangeStepRPM);
                    setred(red() - GameSettings.RedlineChangeStepRPM);
                    
                }
            }
            RedlineValueChanged?.Invoke(this, null);
        }

        /// <summary>
        /// The unit of the result depends on the mode: rpm for lastUsedGear in per-gear mode, the
        /// global percentage when the car does not override, else the car's Redline in rpm. A null
        /// LastCarSettings is replaced by defaultSettings, which raises the change notifications;
        /// the redline commands still treat that object as no car.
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
            if (LastCarSettings.OverrideRedline == false)
            {
                return GameSettings.RedLinePercent;
            }
            return LastCarSettings.Redline;
        }
        /// <summary>
        /// Same branches as GetCurrentRedline, formatted for display, e.g. "Gear 3 : 7500 / 8000",
        /// "85%" or "7500 / 8000".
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
            if (LastCarSettings.OverrideRedline == false)
            {
                return GameSettings.RedLinePercent.ToString() + "%";
            }
            return LastCarSettings.Redline.ToString() + " / " + LastCarSettings.MaxRpm.ToString();

        }

        private GameSettings gameSettings;
        public GameSettings GameSettings
        {
            get { return gameSettings; }
            set
            {
                if (object.Equals(gameSettings, value)) return;
                gameSettings = value;
                OnPropertyChanged(nameof(GameSettings));
            }
        }

        /// <summary>
        /// CarSettings keyed by CarId, rebuilt from scratch on every change to
        /// GameSettings.CarSettings.
        /// </summary>
        private Dictionary<string, CarSettings> carIndex;

        /// <summary>
        /// GameSettings must be loaded before subscribing, because both the handler and
        /// RebuildCarIndex read GameSettings.CarSettings. The data folder is a relative path,
        /// PluginsData\&lt;gameName&gt;.
        /// </summary>
        public CarManager(string gameName)
        {
            string dataFolder = System.IO.Path.Combine("PluginsData", gameName);
            GameSettings = GameReaderCommon.GameSettings.Car.GameSettings.LoadGameSettings(dataFolder);

            GameSettings.CarSettings.CollectionChanged += CarSettings_CollectionChanged;

            RebuildCarIndex();
        }

        void CarSettings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RebuildCarIndex();
        }


        /// <summary>
        /// Applies the global percentage to the car's MaxRpm and truncates, e.g. 8000 * 85 / 100 =
        /// 6800.
        /// </summary>
        int GetEstimatedRedline(CarSettings cs)
        {
            return (int)(cs.MaxRpm * GameSettings.RedLinePercent / 100);
        }



        /// <summary>
        /// ToDictionary throws on a duplicate or null CarId, so each car in the list needs its own
        /// non-null id.
        /// </summary>
        void RebuildCarIndex()
        {
            carIndex = GameSettings.CarSettings.ToDictionary(i => i.CarId);
        }

        private CarSettings lastCarSettings;

        /// <summary>
        /// The setter also notifies LastCarSettingsAvailable, because that property is derived from
        /// this one.
        /// </summary>
        [JsonIgnore]
        public CarSettings LastCarSettings
        {
            get { return lastCarSettings; }
            set
            {
                if (object.Equals(lastCarSettings, value)) return;
                lastCarSettings = value;
                OnPropertyChanged(nameof(LastCarSettingsAvailable));
                OnPropertyChanged(nameof(LastCarSettings));

            }
        }

        /// <summary>
        /// Static, so all CarManager instances share it; comparing against it marks the no-car
        /// case.
        /// </summary>
        static CarSettings defaultSettings = new CarSettings();

        /// <summary>
        /// False when there is no last car or its IsActive is not true.
        /// </summary>
        [JsonIgnore]
        public bool LastCarSettingsAvailable => LastCarSettings?.IsActive == true;

        public void Save()
        {
            GameSettings.Save();
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
