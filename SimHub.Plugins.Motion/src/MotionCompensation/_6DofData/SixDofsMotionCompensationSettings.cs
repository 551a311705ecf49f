/*
 * Motion-compensation settings that raise PropertyChanged whenever a value actually changes. The
 * seat-to-pivot height is saved with the JSON settings, but the override flag is not. Each setter
 * returns early when the new value equals the stored one, so assigning the same value again raises
 * no event.
 */
namespace SimHub.Plugins.Motion.MotionCompensation._6DofData
{
    using System;
    using System.ComponentModel;
    using Newtonsoft.Json;

    public class SixDofsMotionCompensationSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// The backing field is marked NonSerialized so that subscriber delegates are kept out of
        /// serialization.
        /// </summary>
        [NonSerialized]
        private PropertyChangedEventHandler _propertyChanged;

        /// <summary>
        /// The explicit add and remove accessors route subscriptions through that marked field.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add => _propertyChanged += value;
            remove => _propertyChanged -= value;
        }

        private double _seatToPivotHeightMm;
        public double SeatToPivotHeightMm
        {
            get => _seatToPivotHeightMm;
            set
            {
                // An exact double comparison means only a value that really changed raises a
                // notification.
                if (_seatToPivotHeightMm == value)
                {
                    return;
                }
                _seatToPivotHeightMm = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SeatToPivotHeightMm)));
            }
        }

        private bool _overridemc;
        /// <summary>
        /// JsonIgnore keeps this flag out of saved settings, so after loading it starts as false.
        /// </summary>
        [JsonIgnore]
        public bool OverrideMc
        {
            get => _overridemc;
            set
            {
                if (_overridemc == value)
                {
                    return;
                }
                _overridemc = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OverrideMc)));
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The null-conditional call makes raising the event a no-op when nothing is
            // subscribed.
            _propertyChanged?.Invoke(this, eventArgs);
        }
    }
}
