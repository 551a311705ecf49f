/*
 * Holds a channel's display name and raises PropertyChanged only when the new value differs by
 * ordinal comparison, so a change that only alters letter case, such as a to A, still notifies.
 */
using System;
using System.ComponentModel;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency
{
    public class ChannelInformation : INotifyPropertyChanged
    {
        string _name;

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal)) { return; }
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
