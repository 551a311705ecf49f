using System;
using System.ComponentModel;

namespace SerialDash
{
    /// <summary>
    /// Single tachometer calibration mark
    /// </summary>
    public class TachCalibrationPoint : INotifyPropertyChanged
    {
        /// <summary>
        /// One point pairing a raw delta with the RPM it stands for.
        /// </summary>
        private int delta;
        private int rpm;

        /// <summary>
        /// Applies to the event's backing field, so subscribers are not serialized with the point.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Get or set the delta corresponding to the RPM
        /// </summary>
        public int Delta
        {
            get { return delta; }
            set
            {
                // Setting the same value raises no event, so bindings refresh only on real
                // changes.
                if (delta == value)
                    return;
                delta = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Delta)));
            }
        }

        /// <summary>
        /// Get or set the RPM value corresponding to the delta
        /// </summary>
        public int RPM
        {
            get { return rpm; }
            set
            {
                if (rpm == value)
                    return;
                rpm = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RPM)));
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // With no subscribers, nothing is raised.
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
