/*
 * Holds one gain percentage, starting at 100, and raises PropertyChanged only when a set actually
 * changes it. Each real change also calls RaiseGainValuesChanged on the attached ProfileSettings,
 * if there is one. Increment and Decrement round the shifted value and pass it through the Clamp
 * extension with bounds 0 and 100.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using TaltaZa.Extensions;

namespace Simhub.Plugins.Motion.Settings
{
    public class CategoryGain : INotifyPropertyChanged
    {
        private double _gain = 100;
        private ProfileSettings _profileSettings;

        public event PropertyChangedEventHandler PropertyChanged;

        public double Gain { get => _gain; set 
            {
                if (_gain == value) return;
                _gain = value;
                OnGainChanged();
                OnPropertyChanged(nameof(Gain)); 
            } 
        }

        public void OnGainChanged()
        {
            ProfileSettings?.RaiseGainValuesChanged();
        }

        /// <summary>
        /// The owner link is not written to or read from JSON. While it is null, gain changes reach
        /// only PropertyChanged subscribers.
        /// </summary>
        [JsonIgnore]
        internal ProfileSettings ProfileSettings { get => _profileSettings; set {
                if (Equals(_profileSettings, value))
                    return;
                _profileSettings = value;
                OnPropertyChanged(nameof(ProfileSettings));
            }
        }

        public void Decrement(double steps)
        {
            // Rounding comes before the clamp, so a fractional step still lands on a whole number;
            // for example 50 minus 0.4 rounds back to 50, and the set does nothing.
            Gain = (Math.Round((Gain - steps))).Clamp(0, 100);
        }

        public void Increment(double steps)
        {
            Gain = (Math.Round((Gain + steps))).Clamp(0, 100);
        } 

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
