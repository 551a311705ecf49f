/*
 * A typed, change-notifying holder for one setting value. The setter compares with object.Equals
 * and raises PropertyChanged for CurrentValue only when the value differs.
 */
using System.ComponentModel;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public class SettingValueStore<T> : ISettingValueStore, INotifyPropertyChanged
    {
        private T _currentValue;

        public T CurrentValue
        {
            get => _currentValue;
            set
            {
                if (Equals(_currentValue, value))
                {
                    return;
                }
                _currentValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CurrentValue"));
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
