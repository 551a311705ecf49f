/*
 * Holds the altitude and pitch range of a track profile for binding: minimum and maximum altitude,
 * an altitude difference, and minimum and maximum pitch. The setters are internal, so only code in
 * this assembly fills the values. Each setter raises PropertyChanged only when its value changes.
 * Nothing here derives AltitudeDif from MinAlt and MaxAlt, so whoever sets them must keep the
 * three consistent.
 */
using System.ComponentModel;

namespace SimHub.Plugins.Motion.TrackProfiler
{
    public class TrackProfileWindowModel : INotifyPropertyChanged
    {
        private double minAlt;
        private double maxAlt;
        private double altitudeDif;
        private double minPitch;
        private double maxPitch;

        public event PropertyChangedEventHandler PropertyChanged;

        public double MinAlt
        {
            get => minAlt;
            internal set
            {
                // Uses exact double equality. Writing 10.0 again raises nothing, while 10.0 to
                // 10.0000001 does notify. Because NaN never equals NaN, writing NaN notifies every
                // time.
                if (minAlt == value)
                {
                    return;
                }
                minAlt = value;
                OnPropertyChanged(nameof(MinAlt));
            }
        }

        public double MaxAlt
        {
            get => maxAlt;
            internal set
            {
                if (maxAlt == value)
                {
                    return;
                }
                maxAlt = value;
                OnPropertyChanged(nameof(MaxAlt));
            }
        }

        public double AltitudeDif
        {
            get => altitudeDif;
            internal set
            {
                if (altitudeDif == value)
                {
                    return;
                }
                altitudeDif = value;
                OnPropertyChanged(nameof(AltitudeDif));
            }
        }

        public double MinPitch
        {
            get => minPitch;
            internal set
            {
                if (minPitch == value)
                {
                    return;
                }
                minPitch = value;
                OnPropertyChanged(nameof(MinPitch));
            }
        }

        public double MaxPitch
        {
            get => maxPitch;
            internal set
            {
                if (maxPitch == value)
                {
                    return;
                }
                maxPitch = value;
                OnPropertyChanged(nameof(MaxPitch));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and the "?." skips the call.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
