using System.ComponentModel;

namespace SimHub.Plugins.Motion.Core.Models
{
    public class MotionStatus : INotifyPropertyChanged
    {
        /// <summary>
        /// The plugin sets these every tick, so any change raises an event. Pitch arrives
        /// sign-flipped.
        /// </summary>
        public double Yaw { get => StrongReferenceYaw; set => SetField(ref StrongReferenceYaw, value, new PropertyChangedEventArgs("Yaw")); }
        public double Pitch { get => StrongReferencePitch; set => SetField(ref StrongReferencePitch, value, new PropertyChangedEventArgs("Pitch")); }
        public double Roll { get => StrongReferenceRoll; set => SetField(ref StrongReferenceRoll, value, new PropertyChangedEventArgs("Roll")); }
        public bool GameRunning { get => StrongReferenceGameRunning; set => SetField(ref StrongReferenceGameRunning, value, new PropertyChangedEventArgs("GameRunning")); }

        private double StrongReferenceYaw;
        private double StrongReferencePitch;
        private double StrongReferenceRoll;
        private bool StrongReferenceGameRunning;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The comparison is exact, so tiny changes still notify. NaN never equals itself, so it
        /// raises on every set.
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
