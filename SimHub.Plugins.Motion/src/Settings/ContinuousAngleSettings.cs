/*
 * Holds one adjustable recovery speed, defaulting to 100, and raises PropertyChanged for it so
 * bound views update.
 */
using System.ComponentModel;

namespace Simhub.Plugins.Motion.Settings
{
    public class ContinuousAngleSettings : INotifyPropertyChanged
    {
        public double RecoverySpeed
        {
            get => recoverySpeed;
            set
            {
                // The comparison is exact double equality, so writing back the current value
                // notifies no one.
                if (recoverySpeed == value) return;
                recoverySpeed = value;
                OnPropertyChanged(nameof(RecoverySpeed));
            }
        }

        double recoverySpeed = 100;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
