/*
 * Holds the user settings for an acceleration filter and reports each change through
 * PropertyChanged. Acceleration and AccelerationTimeIncrement are the stored values. The two
 * EasyScale properties are left out of JSON and pass those values through the Map and UnMap
 * extensions with fixed ranges, so setting either side notifies both names. IsFilterActive is
 * derived from FilterAdded and Enabled, and the setters of both also notify it.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Security.Principal;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Contracts
{
    public class AccelerationFilterSettings : INotifyPropertyChanged, IActivableFilter
    {
        private bool _enabled;
        private bool _filterAdded = true;
        private double _acceleration = 500d;
        private double _accelerationTimeIncrement = 0.002;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Both easy-scale setters run UnMap and write the stored values, so the UnMap results for
        /// 50 and 10 replace the field initializers. No handler can be attached yet, so these
        /// writes raise nothing.
        /// </summary>
        public AccelerationFilterSettings()
        {
            AccelerationEasyScale = 50;
            AccelerationTimeIncrementEasyScale = 10;
        }
        public bool FilterAdded
        {
            get
            {
                return _filterAdded;
            }
            set
            {
                // An assignment equal to the current value returns early, so it fires no change
                // events.
                if (_filterAdded == value)
                {
                    return;
                }

                _filterAdded = value;
                // IsFilterActive has no setter, so it is notified here to make listeners read it
                // again.
                RaisePropertyChanged(nameof(IsFilterActive));
                RaisePropertyChanged(nameof(FilterAdded));
            }
        }

        [JsonIgnore]
        public bool IsFilterActive => FilterAdded && Enabled;

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                if (_enabled == value)
                {
                    return;
                }

                _enabled = value;
                RaisePropertyChanged("IsFilterActive");
                RaisePropertyChanged("Enabled");
            }
        }

        public double Acceleration
        {
            get
            {
                return _acceleration;
            }
            set
            {
                if (_acceleration == value)
                {
                    return;
                }

                _acceleration = value;
                RaisePropertyChanged("AccelerationEasyScale");
                RaisePropertyChanged("Acceleration");
            }
        }

        public double AccelerationTimeIncrement
        {
            get
            {
                return _accelerationTimeIncrement;
            }
            set
            {
                if (_accelerationTimeIncrement == value)
                {
                    return;
                }

                _accelerationTimeIncrement = value;
                RaisePropertyChanged("AccelerationTimeIncrementEasyScale");
                RaisePropertyChanged("AccelerationTimeIncrement");
            }
        }
        
        [JsonIgnore]

        public double AccelerationTimeIncrementEasyScale
        {
            get
            {
                // The increment is passed to Map with the range 0.002 to 0.1 and the range 0 to
                // 100; UnMap in the setter takes the same arguments.
                return AccelerationTimeIncrement.Map(0.002, 0.1, 0, 100, false);
            }
            set
            {
                // This compares against the mapped getter rather than the stored field, so a value
                // that maps to the current scale writes nothing.
                if (AccelerationTimeIncrementEasyScale == value)
                {
                    return;
                }

                AccelerationTimeIncrement = value.UnMap(0.002, 0.1, 0, 100, false);
                RaisePropertyChanged("AccelerationTimeIncrementEasyScale");
            }
        }

        [JsonIgnore]
        public double AccelerationEasyScale
        {
            get
            {
                // The second range runs from 100 down to 0, the reverse order of the 50 to 1000
                // acceleration range, unlike the time-increment mapping.
                return Acceleration.Map(50, 1000, 100, 0, false);
            }
            set
            {
                if (AccelerationEasyScale == value)
                {
                    return;
                }

                Acceleration = value.UnMap(50, 1000, 100, 0, false) ;
                RaisePropertyChanged("AccelerationEasyScale");
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
