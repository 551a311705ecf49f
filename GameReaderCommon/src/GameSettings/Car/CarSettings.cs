/*
 * Holds one car's RPM, redline, fuel and per-gear settings, persisted as a JSON file named after
 * the car. Each public setter raises PropertyChanged only when the value really changes, and the
 * class listens to its own event to mark itself modified and to keep MaxRpm and Redline
 * consistent. The gear list is lazily padded or trimmed to 19 entries by Ensure_GearSettings, and
 * edits to any gear entry also mark the car modified. Save writes the file only when something
 * changed, while GetRedline and SetAutoGearRedline map a gear string onto that list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using Newtonsoft.Json;
using static SimHub.Logging;
using TaltaZa;

namespace GameReaderCommon.GameSettings.Car
{
    public class CarSettings : IComparable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Guards the one-time gear list normalisation; it is checked both outside and inside the
        /// lock.
        /// </summary>
        private bool _GearSettingsLoaded = false;

        [JsonProperty("GearSettings")]
        private List<GearSetting> _GearSettings { get; } = new List<GearSetting>();

        public CarSettings()
        {
            // Routes every property change through modification tracking and RPM clamping.
            PropertyChanged += CarSettings_PropertyChanged;
        }

        public void Ensure_GearSettings()
        {
            if (!_GearSettingsLoaded)
            {
                lock (this)
                {
                    // Index 0 stands for neutral/reverse and 1–18 for forward gears; a file
                    // holding 6 entries gets 13 new ones, one holding 25 loses the last 6.
                    // Unsubscribing before subscribing keeps each entry wired to exactly one
                    // handler.
                    if(!_GearSettingsLoaded)
                    {
                        while (_GearSettings.Count < 19) { _GearSettings.Add(new GearSetting()); }
                        while (_GearSettings.Count > 19) { _GearSettings.RemoveAt(_GearSettings.Count - 1); }
                        for (int i = 0; i < _GearSettings.Count; i++) 
                        {
                            _GearSettings[i].GearNumber = i == 0 ? "N/R" : i.ToString();
                            _GearSettings[i].PropertyChanged -= CarSettings_PropertyChanged1;
                            _GearSettings[i].PropertyChanged += CarSettings_PropertyChanged1;
                        }
                        _GearSettingsLoaded = true;
                    }
                }
            }
        }

        /// <summary>
        /// Any change inside a gear entry counts as an unsaved change to the whole car.
        /// </summary>
        private void CarSettings_PropertyChanged1(object sender, PropertyChangedEventArgs e)
        {
            this.isModified = true;
        }

        public bool EnablePerGearRedline { get => _EnablePerGearRedline; set { if (_EnablePerGearRedline == value) return; _EnablePerGearRedline = value; OnPropertyChanged(nameof(EnablePerGearRedline)); } }
        [JsonIgnore()]
        public List<GearSetting> GearSettings { get { Ensure_GearSettings(); return _GearSettings; } }
        public string CarId { get => _CarId; set { if (string.Equals(_CarId, value, StringComparison.Ordinal)) return; _CarId = value; OnPropertyChanged(nameof(CarId)); } }
        public string CarModel { get => _CarModel; set { if (string.Equals(_CarModel, value, StringComparison.Ordinal)) return; _CarModel = value; OnPropertyChanged(nameof(CarModel)); } }
        public double GameRedline { get => _GameRedline; set { if (_GameRedline == value) return; _GameRedline = value; OnPropertyChanged(nameof(GameRedline)); } }
        [JsonIgnore()]
        public bool IsActive { get => _IsActive; set { if (_IsActive == value) return; _IsActive = value; OnPropertyChanged(nameof(IsActive)); } }
        public double MaxFuel { get => _MaxFuel; set { if (_MaxFuel == value) return; _MaxFuel = value; OnPropertyChanged(nameof(MaxFuel)); } }
        public double MaxGears { get => _MaxGears; set { if (_MaxGears == value) return; _MaxGears = value; OnPropertyChanged(nameof(MaxGears)); } }
        public double MaxRpm { get => _MaxRpm; set { if (_MaxRpm == value) return; _MaxRpm = value; OnPropertyChanged(nameof(MaxRpm)); } }
        public bool OverrideMaxFuel { get => _OverrideMaxFuel; set { if (_OverrideMaxFuel == value) return; _OverrideMaxFuel = value; OnPropertyChanged(nameof(OverrideMaxFuel)); } }
        public bool OverrideMaxRpm { get => _OverrideMaxRpm; set { if (_OverrideMaxRpm == value) return; _OverrideMaxRpm = value; OnPropertyChanged(nameof(OverrideMaxRpm)); } }
        public bool OverrideRedline { get => _OverrideRedline; set { if (_OverrideRedline == value) return; _OverrideRedline = value; OnPropertyChanged(nameof(OverrideRedline)); } }
        public double Redline { get => _Redline; set { if (_Redline == value) return; _Redline = value; OnPropertyChanged(nameof(Redline)); } }

        private bool _isModified = false;

        /// <summary>
        /// Raises a notification too, which the own handler excludes so setting it cannot mark
        /// itself again.
        /// </summary>
        private bool isModified
        {
            get => _isModified;
            set
            {
                if (_isModified == value) { return; }
                _isModified = value;
                OnPropertyChanged(nameof(isModified));
            }
        }
        bool _EnablePerGearRedline;
        string _CarId;
        string _CarModel;
        double _GameRedline;
        bool _IsActive;
        double _MaxFuel;
        double _MaxGears;
        double _MaxRpm;
        bool _OverrideMaxFuel;
        bool _OverrideMaxRpm;
        bool _OverrideRedline;
        double _Redline;
        
        public int CompareTo(object obj)
        {
            // Sorts by "CarModel|CarId"; a non-CarSettings argument compares as the string "|".
            return (this.CarModel + "|" + this.CarId).CompareTo((obj as CarSettings)?.CarModel+"|" + (obj as CarSettings)?.CarId);
        }

        internal void DeleteFile(string settingsPath)
        {
            // Falls back to CarModel so the deleted path matches the one Save writes; delete
            // failures are logged, not thrown.
            CarId = CarId ?? CarModel;
            var carSettingTested = GetFilePath(settingsPath);
            if (System.IO.File.Exists(carSettingTested))
            {
                try
                {
                    System.IO.File.Delete(carSettingTested);
                }
                catch (Exception ex)
                {
                    Current.Error("Error while deliting car settings file  " + carSettingTested + " :" + ex.ToString());
                }
            }
        }

        internal string GetFilePath(string settingsPath)
        {
            return System.IO.Path.Combine(settingsPath, CarFileName(CarId, CarModel));
        }

        static public string CarFileName(string CarId, string CarModel)
        {
            // For example a null CarId with CarModel "X" gives the cleaned form of "X" plus
            // ".shcarsettings".
            CarId = CarId ?? CarModel;
            return FileOP.CleanFileName(CarId) + ".shcarsettings";
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // Setters run during loading and mark the car modified, so the flag is cleared after
            // the gear list is normalised.
            Ensure_GearSettings();
            isModified = false;
        }

        internal void Save(string settingsPath, bool force = false)
        {
            if (isModified)
            {
                try
                {
                    // Filling CarId here can itself set isModified, which the reset below clears.
                    CarId = CarId ?? CarModel;
                    this.ToJsonFileWithVersionning(GetFilePath(settingsPath));
                }
                catch (Exception ex)
                {
                    Current.Error("Could not save car " + CarId + " " + ex.ToString());
                }
            }
            // Cleared even after a logged failure, so the write is not repeated until another
            // change.
            isModified = false;
        }

        private void CarSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IsActive is runtime state and not persisted, so toggling it does not cause a save.
            if (e.PropertyName != nameof(isModified) &&  e.PropertyName != nameof(IsActive))
            {
                isModified = true;
            }
            if (e.PropertyName == nameof(MaxRpm) && MaxRpm <= 0)
            {
                // Assigning 1 re-enters this handler with the MaxRpm name, which then applies the
                // redline clamp below.
                MaxRpm = 1;
            }
            // With MaxRpm 7000, setting Redline to 7500 brings it back to 7000; lowering MaxRpm to
            // 6000 with Redline 7000 likewise sets Redline to 6000.
            if (e.PropertyName == nameof(Redline) && Redline >MaxRpm && MaxRpm > 0)
            {
                Redline = MaxRpm;
            }
            if (e.PropertyName == nameof(MaxRpm) && Redline > MaxRpm && MaxRpm > 0)
            {
                Redline = MaxRpm;
            }

        }
        internal string lastUsedGear = "N";
        /// <summary>
        /// TryParse leaves 0 on failure, so "N" or "R" read entry 0, "3" reads entry 3, and
        /// negative or above-18 numbers give null.
        /// </summary>
        internal double? GetRedline(string currentGear)
        {
            lastUsedGear = currentGear;
            var gear = 0;
            int.TryParse(currentGear, out gear);
            if (gear >= 0 && gear <= 18)
            {
                return GearSettings[gear].UpshiftRpm;
            }
            return null;
        }

        internal void SetAutoGearRedline(string currentGear, double redlineRpm)
        {
            var gear = 0;
            int.TryParse(currentGear, out gear);
            // Negative gears such as "-1" are folded onto entry 0, and the RPM is rounded to a
            // whole number; gears above 18 are ignored.
            gear = Math.Max(gear, 0);
            if (gear >= 0 && gear <= 18)
            {
                GearSettings[gear].UpshiftRpm = Math.Round(redlineRpm);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
