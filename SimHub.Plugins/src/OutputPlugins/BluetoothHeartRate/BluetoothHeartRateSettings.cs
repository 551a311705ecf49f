/*
 * Holds the heart rate device settings and raises PropertyChanged when the picked device or the
 * latest measurement changes, so bound views can refresh; only the device is written to JSON.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Bluetooth;

namespace SimHub.Plugins.OutputPlugins.BluetoothHeartRate
{
    public class BluetoothHeartRateSettings: INotifyPropertyChanged
    {
        private PickedBTDevice _Device;
        private HeartRateMeasurement _LastHRMeasurement;

        public PickedBTDevice Device
        {
            get => _Device;set {
                // object.Equals tolerates nulls, and returning early keeps an unchanged assignment
                // from raising a notification.
                if (Equals(_Device, value)){
                    return;
                }
                _Device = value;
                OnPropertyChanged(nameof(Device));
            }
        }

        [JsonIgnore]
        public HeartRateMeasurement LastHRMeasurement
        {
            get => _LastHRMeasurement; set
            {
                if (Equals(_LastHRMeasurement, value))
                {
                    return;
                }
                _LastHRMeasurement = value;
                OnPropertyChanged(nameof(LastHRMeasurement));
            }
        }

        /// <summary>
        /// Marking the backing field NonSerialized keeps event subscribers out of binary
        /// serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
