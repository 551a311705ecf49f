/*
 * One selectable LED color set: a color array, the LED result derived from it, a persisted Id, and
 * an IsActive flag set by its manager. Assigning CurrentColor rebuilds CurrentLedResult, then
 * raises CurrentColorChanged, then a property change. A new preset gets a fresh Id at
 * construction.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.RGBDriver;
using System;
using System.ComponentModel;
using System.Drawing;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
    public class DefaultColorManagerPreset: INotifyPropertyChanged
    {
        private bool _isActive;
        private LedResult _currentLedResult;
        private Color[] _currentColor;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [JsonIgnore]
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value)
                {
                    return;
                }

                _isActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        [JsonProperty]
        public Guid Id
        {
            get => _id;
            // Private, yet JSON can still assign it because of the JsonProperty attribute.
            private set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                OnIdChanged();
                OnPropertyChanged(nameof(Id));
            }
        }

        private Guid _id = Guid.NewGuid();

        private void OnIdChanged()
        {
            // A stored empty Id is replaced, so each preset keeps a distinct Id to match against
            // ActivePresetId. The nested set runs only once, since a new Guid is not empty.
            if (Id == Guid.Empty)
            {
                Id = Guid.NewGuid();
            }
        }

        [JsonIgnore]
        public LedResult CurrentLedResult
        {
            get => _currentLedResult;
            set
            {
                if (Equals(_currentLedResult, value))
                {
                    return;
                }

                _currentLedResult = value;
                OnPropertyChanged(nameof(CurrentLedResult));
            }
        }

        public event EventHandler CurrentColorChanged;

        private void OnCurrentColorChanged()
        {
            // The LED result is rebuilt before the event fires, so handlers already read the new
            // result.
            CurrentLedResult = LedResult.ToLedResult(null, CurrentColor);
            CurrentColorChanged?.Invoke(this, new EventArgs());
        }

        public Color[] CurrentColor
        {
            get => _currentColor;
            set
            {
                // This is a reference comparison, so only assigning a different array triggers the
                // rebuild; editing elements in place does not.
                if (Equals(_currentColor, value))
                {
                    return;
                }

                _currentColor = value;
                OnCurrentColorChanged();
                OnPropertyChanged(nameof(CurrentColor));
            }
        }
    }
}
