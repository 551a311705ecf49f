/*
 * Holds feedback capability settings: boolean flags, two calibration rates and a GameFeatures
 * reference. The class only stores values and performs no checks between them.
 */
using GameReaderCommon;

namespace GameReaderCommon.Feedback
{
    public class FeedbackCapabilities
    {
        public bool Speed { get; set; }

        public bool Gear { get; set; }

        public bool RPM { get; set; }

        /// <summary>
        /// Starts at 99, as does YawPitchRollCalibrationRate.
        /// </summary>
        public double SuspensionVelocityCalibrationRate { get; set; } = 99;

        public bool SuspensionVelocity { get; set; }

        public bool WheelsRumble { get; set; }

        public bool GearGrinding { get; set; }

        /// <summary>
        /// Brake and Throttle are the only flags that start true. Every other flag starts false
        /// until a caller sets it.
        /// </summary>
        public bool Brake { get; set; } = true;

        public bool Throttle { get; set; } = true;
    
        public bool WheelsSlip { get; set; }

        public bool WheelsRPS { get; set; }

        public bool WheelsSpeed { get; set; }

        public bool YawPitchRoll { get; set; }

        public double YawPitchRollCalibrationRate { get; set; } = 99;

        public bool Coordinates { get; set; }

        public bool AngularVelocity { get; set; }

        public bool WheelsSlipDirectMode { get; set; }

        public bool DirectSuspensionFeedback { get; set; }

        public bool ABSActive { get; set; }

        public bool TCActive { get; set; }

        public bool Velocity { get; set; }

        public bool AmmoShot { get; set; }

        public bool UseSimpleBraking { get; set; }

        public bool SuspensionPosition { get; set; }

        public bool Sway { get; set; }
        /// <summary>
        /// Stays null unless a caller assigns it.
        /// </summary>
        public GameFeatures GameFeatures { get; set; }
    }
}
