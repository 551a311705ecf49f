/*
 * Holds one set of spike-filter options: a reference actuator size, a spike distance in
 * millimetres and an AMC filter mode, which default to 150, 50 and Disabled. Each setter returns
 * early when the new value equals the stored one. Otherwise it stores the value and raises
 * PropertyChanged with its own name, so bindings refresh only on real changes.
 */
using MathNet.Numerics.Statistics;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
    public class SpikeSettings : INotifyPropertyChanged
    {
        private double _ActuatorSize = 150D;
        private double _SpikeDistanceMm = 50D;
        private AMCSpikeFilterMode _AMCSpikeFilterMode = AMCSpikeFilterMode.Disabled;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Backed by _ActuatorSize, but notifications carry the name ActuatorReferenceSize, because
        /// the caller-member name is the property's name.
        /// </summary>
        public double ActuatorReferenceSize
        {
            get => _ActuatorSize;
            set
            {
                if (_ActuatorSize == value)
                    return;

                _ActuatorSize = value;
                OnPropertyChanged();
            }
        }

        public double SpikeDistanceMm
        {
            get => _SpikeDistanceMm;
            set
            {
                if (_SpikeDistanceMm == value)
                    return;

                _SpikeDistanceMm = value;
                OnPropertyChanged();
            }
        }

        public AMCSpikeFilterMode AMCSpikeFilterMode
        {
            get => _AMCSpikeFilterMode;
            set
            {
                if (_AMCSpikeFilterMode == value)
                    return;

                _AMCSpikeFilterMode = value;
                OnPropertyChanged();
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills propertyName with the calling property's name; when there are
            // no subscribers, nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
