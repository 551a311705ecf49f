/*
 * Holds observable motor tuning values and per-motor status for display. MotorsParameters keeps
 * four tuning gains whose setters raise PropertyChanged only when the value actually changes, and
 * MotorState adds position and target feedback to them. MotorState.CopyFrom fills one instance
 * from a controller's settings and feedback, so a refresh with unchanged data raises no events.
 */
using SimHub.Plugins.Motion.Outputs.SMC3_V2.Core;

namespace SimHub.Plugins.Motion.Outputs.SMC3_V2
{
    public class MotorsParameters : System.ComponentModel.INotifyPropertyChanged
    {
        public ushort Kp { get => kp; set { if (kp == value) return; kp = value; RaisePropertyChanged(nameof(Kp)); } }
        public ushort Ki { get => ki; set { if (ki == value) return; ki = value; RaisePropertyChanged(nameof(Ki)); } }
        public ushort Kd { get => kd; set { if (kd == value) return; kd = value; RaisePropertyChanged(nameof(Kd)); } }
        public ushort Ks { get => ks; set { if (ks == value) return; ks = value; RaisePropertyChanged(nameof(Ks)); } }

        /// <summary>
        /// Copies the four gains through the property setters, so only gains that differ raise
        /// PropertyChanged. A null source leaves every value untouched.
        /// </summary>
        internal void CopyFrom(MotorsParameters source)
        {
            if(source != null)
            {
                Kp = source.Kp;
                Ki = source.Ki;
                Kd = source.Kd;
                Ks = source.Ks;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected so that MotorState's setters raise the same event; the null-conditional call
        /// invokes nothing when no handler is attached.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private ushort kp;
        private ushort ki;
        private ushort kd;
        private ushort ks;
    }

    public class MotorState : MotorsParameters
    {
        public double Position { get => position; set { if (position == value) return; position = value; RaisePropertyChanged(nameof(Position)); } }
        public int ControllerTarget { get => controllerTarget; set { if (controllerTarget == value) return; controllerTarget = value; RaisePropertyChanged(nameof(ControllerTarget)); } }
        public int LastRequestedTarget { get => lastRequestedTarget; set { if (lastRequestedTarget == value) return; lastRequestedTarget = value; RaisePropertyChanged(nameof(LastRequestedTarget)); } }
        public int MotorNumber { get => motorNumber; set { if (motorNumber == value) return; motorNumber = value; RaisePropertyChanged(nameof(MotorNumber)); } }
        public int ResolutionBits { get => resolutionBits; set { if (resolutionBits == value) return; resolutionBits = value; RaisePropertyChanged(nameof(ResolutionBits)); } }
        private double position;
        private int controllerTarget;
        private int lastRequestedTarget;
        private int motorNumber;
        private int resolutionBits;

        /// <summary>
        /// Neither argument is checked, so both must be non-null. MotorNumber is not set here; the
        /// caller assigns it from the axis index. Because the setters check for change, a refresh
        /// where only the position moved raises a single Position event.
        /// </summary>
        internal void CopyFrom(Smc3MotorSettings settings, Smc3MotorFeedback feedback)
        {
            Kp = settings.Kp;
            Ki = settings.Ki;
            Kd = settings.Kd;
            Ks = settings.Ks;
            Position = feedback.RawPosition;
            ControllerTarget = feedback.RawTarget;
            LastRequestedTarget = feedback.LastRequestedTarget;
            ResolutionBits = feedback.Resolution;
        }
    }
}
