/*
 * Holds one brightness value of type T that follows the global day/night mode: the value in use is
 * in brightness, and values for inactive modes are kept in BrightnessSettings. Each preset
 * subscribes to the shared BrightnessConfiguration, and on a mode change settingsChanged stores
 * the outgoing value and loads the incoming one. Changes made through Brightness run the owner's
 * callback and raise notifications, except during JSON deserialization, after which the preset
 * resyncs with the global mode.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using System.Collections.Generic;
using System;

using Newtonsoft.Json;

using TaltaZa.Extensions;


namespace SimHub.Plugins.BrightnessControl
{
    public abstract class BrightnessPreset<T> : INotifyPropertyChanged
    {
        #region Properties
        private T brightness;
        [JsonIgnore]
        public abstract double BrightnessPercent { get; set; }

        private bool deserializing;

        public BrightnessMode CurrentMode
        {
            get => currentMode;
            set
            {
                if (currentMode == value)
                {
                    return;
                }
                currentMode = value;
                OnPropertyChanged(nameof(CurrentMode));
            }
        }

        #endregion

        #region Event handlers
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
        public Dictionary<BrightnessMode, T> BrightnessSettings { get; } = new Dictionary<BrightnessMode, T>();
        public virtual T Brightness
        {
            get => brightness;
            set
            {
                if (Equals(brightness, value))
                {
                    return;
                }

                brightness = value;
                OnBrightnessChanged();
                OnPropertyChanged(nameof(Brightness));
            }
        }

        protected BrightnessPreset(T defaultBrightness, Action onChange)
        {
            // OnChange is still unassigned at this point, so the default value never runs the
            // callback.
            Brightness = defaultBrightness;
            OnChange = onChange;
            // A weak subscription stops the static configuration singleton from keeping presets
            // alive.
            WeakEventManager<BrightnessConfiguration, System.ComponentModel.PropertyChangedEventArgs>.AddHandler(BrightnessConfiguration.Configuration, nameof(BrightnessConfiguration.PropertyChanged), (s, e) => { settingsChanged(); });
            CurrentMode = BrightnessConfiguration.CurrentMode;
        }

        private void OnBrightnessChanged()
        {
            // This flag is set while JSON fills the object, so loaded values don't trigger the
            // owner's callback.
            if (deserializing)
            {
                return;
            }

            OnChange?.Invoke();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BrightnessPercent))); 
        }

        private void settingsChanged()
        {
            if (CurrentMode != BrightnessConfiguration.CurrentMode)
            {
                // For example, in Day at 80 with no Night entry, switching to Night stores Day=80
                // and keeps 80; after setting 20 and switching back, Night=20 is stored and 80 is
                // loaded. The field is written directly, so OnChange is not invoked.
                BrightnessSettings[CurrentMode] = Brightness;
                CurrentMode = BrightnessConfiguration.CurrentMode;
                brightness = BrightnessSettings.GetValueOrDefault(CurrentMode, brightness);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Brightness)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BrightnessPercent)));
            }
        }

        #region Json
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            deserializing = true;
        }
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            deserializing = false;
            // This resyncs a loaded preset whose saved CurrentMode differs from the current global
            // mode.
            settingsChanged();
        }

        #endregion

        private readonly Action OnChange;
        private BrightnessMode currentMode;

        /// <summary>
        /// Replaces the value without raising any notification or calling OnChange.
        /// </summary>
        public void SetWithNoChanges(T value)
        {
            brightness = value;
        }


    }
}
