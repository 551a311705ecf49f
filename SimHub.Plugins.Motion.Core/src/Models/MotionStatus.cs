/*
 * Exposes the yaw, pitch, roll and game-running values that the preview binds to. Each setter goes
 * through a SetField overload and raises PropertyChanged, named after the property, only when the
 * value really changes. Repeated frames with identical values therefore cause no UI updates.
 */
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Core.Models
{
    public class MotionStatus : INotifyPropertyChanged
    {
        public double Yaw { get => yaw; set => SetField(ref yaw, value, new PropertyChangedEventArgs("Yaw")); }
        public double Pitch { get => pitch; set => SetField(ref pitch, value, new PropertyChangedEventArgs("Pitch")); }
        public double Roll { get => roll; set => SetField(ref roll, value, new PropertyChangedEventArgs("Roll")); }
        public bool GameRunning { get => gameRunning; set => SetField(ref gameRunning, value, new PropertyChangedEventArgs("GameRunning")); }

        private double yaw;
        private double pitch;
        private double roll;
        private bool gameRunning;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Uses exact == comparison, so tiny float changes still notify, and NaN never equals
        /// itself, so assigning NaN always raises the event.
        /// </summary>
        private void SetField(ref double field, double value, PropertyChangedEventArgs eventArgs)
        {
            if (field == value)
            {
                return;
            }
            field = value;
            OnPropertyChanged(eventArgs);
        }

        private void SetField(ref bool field, bool value, PropertyChangedEventArgs eventArgs)
        {
            if (field == value)
            {
                return;
            }
            field = value;
            OnPropertyChanged(eventArgs);
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
