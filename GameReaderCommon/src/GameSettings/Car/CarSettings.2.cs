/*
 * Stores per-car settings that are saved as one JSON file per car. The gear list is lazily
 * normalized to exactly 19 entries, both on first access and after deserialization. Property
 * changes on the car or on any gear entry set a private modified flag, and Save writes the file
 * only when that flag is set. The change handler also keeps MaxRpm positive and Redline no higher
 * than MaxRpm. Gear strings are mapped to list indexes, and text that does not parse falls back to
 * index 0.
 */
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using TaltaZa;

namespace GameReaderCommon.GameSettings.Car
{
    /// <summary>
    /// Settings for one car
    /// </summary>
    [ImplementPropertyChanged]
    public class CarSettings : IComparable, INotifyPropertyChanged
    {
        /// <summary>
        /// Guards the double-checked normalization in Ensure_GearSettings. It is set once and never
        /// reset.
        /// </summary>
        private bool _GearSettingsLoaded;

        /// <summary>
        /// The JSON key "GearSettings" binds to this private list, while the public property is
        /// ignored. Deserialization therefore fills the raw list, which is normalized afterwards.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("GearSettings")]
        private List<GearSetting> _GearSettings { get; } = new List<GearSetting>();
        /// <summary>
        /// Holds the gear text last passed to GetRedline.
        /// </summary>
        internal string lastUsedGear = "N";

        public CarSettings()
        {
            // Routes this object's own change notifications to the handler that tracks edits and
            // clamps rpm values.
            this.PropertyChanged += CarSettings_PropertyChanged;
        }

        /// <summary>
        /// Pads the list with default entries or trims its tail to reach 19 entries. Entry 0 is
        /// labelled "N/R" and entries 1 to 18 carry their index as text. For example, a loaded list
        /// of 7 gets 12 new entries with UpshiftRpm 20000.
        /// </summary>
        public void Ensure_GearSettings()
        {
            if (_GearSettingsLoaded == false)
            {
                lock (this)
                {
                    if (_GearSettingsLoaded == false)
                    {
                        while (_GearSettings.Count < 19)
                        {
                            _GearSettings.Add(new GearSetting());
                        }
                        while (_GearSettings.Count > 19)
                        {
                            _GearSettings.RemoveAt(_GearSettings.Count - 1);
                        }

                        for (int i = 0; i < _GearSettings.Count; i++)
                        {
                            _GearSettings[i].GearNumber = i == 0 ? "N/R" : i.ToString();
                            // Removing the handler before adding it leaves each entry with at most
                            // one subscription.
                            _GearSettings[i].PropertyChanged -= CarSettings_PropertyChanged1;
                            _GearSettings[i].PropertyChanged += CarSettings_PropertyChanged1;
                        }

                        // The flag is set only after the list is complete, so callers that see
                        // true skip the lock.
                        _GearSettingsLoaded = true;
                    }
                }
            }
        }

        private void CarSettings_PropertyChanged1(object sender, PropertyChangedEventArgs e)
        {
            isModified = true;
        }

        /// <summary>
        /// Indicates if the perGearRedline value is used or if the game Redline is used.
        /// </summary>
        public bool EnablePerGearRedline { get; set; }
        /// <summary>
        /// Setting per gear
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<GearSetting> GearSettings
        {
            get
            {
                // Normalizes before returning, so callers can index 0 to 18 directly.
                Ensure_GearSettings();
                return this._GearSettings;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Car ID
        /// </summary>
        public string CarId { get; set; }
        /// <summary>
        /// Car Model name
        /// </summary>
        public string CarModel { get; set; }
        /// <summary>
        /// Game reported redline (not used)
        /// </summary>
        public double GameRedline { get; set; }
        /// <summary>
        /// Used to mark a car to be deleted
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsActive { get; set; }
        /// <summary>
        /// Maximum fuel the car can hold
        /// </summary>
        public double MaxFuel { get; set; }
        /// <summary>
        /// Number of gears the car has. No really used except info, 
        /// then the RPMPieChartMaximumIndex will be based on this.
        /// </summary>
        public double MaxGears { get; set; } = 0;
        /// <summary>
        /// RPM value for the 100%. 
        /// </summary>
        public double MaxRpm { get; set; }
        /// <summary>
        /// Override game maximum fuel.
        /// 
        /// </summary>
        public bool OverrideMaxFuel { get; set; }
        /// <summary>
        /// Override game maximum rpm.
        /// 
        /// </summary>
        public bool OverrideMaxRpm { get; set; }
        /// <summary>
        /// Override game reported redline
        /// </summary>
        public bool OverrideRedline { get; set; }
        /// <summary>
        /// Redline value for the current car.
        /// </summary>
        public double Redline { get; set; }

        private bool isModified { get; set; }

        public int CompareTo(object obj)
        {
            // Orders by the concatenated text of model and id, so "A"+"1" sorts before "A"+"2".
            return (CarModel + CarId).CompareTo((obj as CarSettings)?.CarModel + (obj as CarSettings)?.CarId);
        }

        internal void DeleteFile(string settingsPath)
        {
            // CarId falls back to CarModel so the file name has a value.
            CarId = CarId ?? CarModel;
            string filePath = GetFilePath(settingsPath);
            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception e)
                {
                    // A failed delete is logged and not rethrown.
                    SimHub.Logging.Current.Error("Error while deliting car settings file  " + filePath + " :" + e.ToString());
                }
            }
        }

        internal string GetFilePath(string settingsPath)
        {
            CarId = CarId ?? CarModel;
            // The path is the cleaned CarId plus ".shcarsettings" inside settingsPath.
            return Path.Combine(settingsPath, CarId.CleanFileName() + ".shcarsettings");
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // Loading sets properties, which fires the change handler. Clearing the flag here
            // keeps a freshly loaded car from being rewritten.
            this.Ensure_GearSettings();
            this.isModified = false;
        }

        internal void Save(String settingsPath)
        {
            if (isModified)
            {
                this.CarId = this.CarId ?? this.CarModel;

                this.ToJsonFileWithVersionning(GetFilePath(settingsPath), 2);
            }
            // The flag is cleared whether or not a write happened.
            isModified = false;
        }

        private void CarSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to isModified and IsActive do not count as edits.
            if (e.PropertyName != nameof(isModified) && e.PropertyName != nameof(IsActive))
            {
                this.isModified = true;
            }

            // A MaxRpm of zero or below becomes 1. That set re-enters this handler, and the
            // Redline check below then caps any Redline above 1.
            if (e.PropertyName == nameof(this.MaxRpm) && this.MaxRpm <= 0)
            {
                this.MaxRpm = 1;
            }

            // Caps Redline at MaxRpm, so with MaxRpm 8000 a Redline of 8500 becomes 8000.
            if (e.PropertyName == nameof(this.Redline) && this.Redline > this.MaxRpm && this.MaxRpm > 0)
            {
                this.Redline = this.MaxRpm;
            }

            if (e.PropertyName == nameof(this.MaxRpm) && this.Redline > this.MaxRpm && this.MaxRpm > 0)
            {
                this.Redline = this.MaxRpm;
            }
        }

        internal double? GetRedline(string currentGear)
        {
            lastUsedGear = currentGear;
            int gear = 0;
            // Text that does not parse, such as "N", leaves gear at 0 and reads the "N/R" entry.
            // Negative values or values above 18 return null.
            int.TryParse(currentGear, out gear);
            if (gear >= 0 && gear <= 18)
            {
                return this.GearSettings[gear].UpshiftRpm;
            }
            return null;
        }

        internal void SetAutoGearRedline(string currentGear, double redlineRpm)
        {
            int gear = 0;
            int.TryParse(currentGear, out gear);
            // Negative gears are clamped into entry 0 and gears above 18 are ignored. The rpm is
            // rounded, so 7349.6 is stored as 7350.
            gear = Math.Max(gear, 0);
            if (gear >= 0 && gear <= 18)
            {
                this.GearSettings[gear].UpshiftRpm = Math.Round(redlineRpm);
            }
        }
    }
}
