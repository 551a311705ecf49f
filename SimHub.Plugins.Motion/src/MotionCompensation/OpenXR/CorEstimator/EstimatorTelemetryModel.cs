/*
 * Telemetry view model for the estimator: six motion values, six matching offsets, and flags for
 * activity, connection and readiness, all plain settable properties. Clear returns every value to
 * zero and every flag to false, giving a blank state. It implements INotifyPropertyChanged so a
 * WPF view can bind to its properties.
 */
using GameReaderCommon;
using PropertyChanged;
using SimHub.Plugins.Styles;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.MotionCompensation.OpenXR.CorEstimator
{
    public class EstimatorTelemetryModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Current motion per axis; paired below with an offset for the same axis name.
        /// </summary>
        public double Sway { get; set; }
        public double Surge { get; set; }
        public double Heave { get; set; }
        public double Yaw { get; set; }
        public double Roll { get; set; }
        public double Pitch { get; set; }
        public bool Active { get; set; }

        public double OffsetSway { get; set; }
        public double OffsetSurge { get; set; }
        public double OffsetHeave { get; set; }
        public double OffsetYaw { get; set; }
        public double OffsetRoll { get; set; }
        public double OffsetPitch { get; set; }

        /// <summary>
        /// Link state kept separately from Active, which marks motion data as in use.
        /// </summary>
        public bool Connected { get; set; }
        public bool Ready { get; set; }

        /// <summary>
        /// Resets offsets and status flags as well as motion values, so after calling it the model
        /// reads as disconnected and not ready.
        /// </summary>
        internal void Clear()
        {
            Sway = 0;
            Surge = 0;
            Heave = 0;
            Yaw = 0;
            Roll = 0;
            Pitch = 0;
            Active = false;
            OffsetSway = 0;
            OffsetSurge = 0;
            OffsetHeave = 0;
            OffsetYaw = 0;
            OffsetRoll = 0;
            OffsetPitch = 0;
            Connected = false;
            Ready = false;
        }
    }
}
