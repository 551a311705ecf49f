/*
 * Holds a channel's on/off flag and raises PropertyChanged for IsEnabled only when the value
 * actually changes, so repeated identical assignments do not refresh bindings.
 */
using System.ComponentModel;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency
{
    public class ChannelActivation : INotifyPropertyChanged
    {
        bool _isEnabled;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value) { return; }
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
