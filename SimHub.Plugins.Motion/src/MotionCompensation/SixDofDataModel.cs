/*
 * Holds six motion axes (sway, surge, heave, yaw, roll, pitch) and a connection flag, and raises
 * PropertyChanged for each property that changes so bound views refresh. Every setter first
 * compares the new value with the stored one and returns early when they are equal, so writing the
 * same value again raises no event.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.Motion.MotionCompensation
{
    public class SixDofDataModel : INotifyPropertyChanged
    {
        private double _sway, _surge, _heave, _yaw, _roll, _pitch;
        private bool _isConnected;

        /// <summary>
        /// The comparison is exact double equality, so a change as small as 0.1 to 0.1000001 still
        /// raises an event, and because NaN never equals itself, assigning NaN raises one on every
        /// write.
        /// </summary>
        public double sway { get => _sway; set { if (_sway == value) return; _sway = value; OnPropertyChanged(nameof(sway)); } }
        public double surge { get => _surge; set { if (_surge == value) return; _surge = value; OnPropertyChanged(nameof(surge)); } }
        public double heave { get => _heave; set { if (_heave == value) return; _heave = value; OnPropertyChanged(nameof(heave)); } }
        public double yaw { get => _yaw; set { if (_yaw == value) return; _yaw = value; OnPropertyChanged(nameof(yaw)); } }
        public double roll { get => _roll; set { if (_roll == value) return; _roll = value; OnPropertyChanged(nameof(roll)); } }
        public double pitch { get => _pitch; set { if (_pitch == value) return; _pitch = value; OnPropertyChanged(nameof(pitch)); } }

        /// <summary>
        /// The setter is internal, so only code in this assembly can change the connection state,
        /// while bindings can still read it.
        /// </summary>
        public bool IsConnected { get => _isConnected; internal set { if (_isConnected == value) return; _isConnected = value; OnPropertyChanged(nameof(IsConnected)); } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the null-conditional call does nothing, and handlers run on the
            // thread that set the property.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
