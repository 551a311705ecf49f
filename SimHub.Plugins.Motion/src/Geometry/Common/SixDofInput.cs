/*
 * Carries one frame of platform input: six motion axes, pitch and roll offsets, and four corner
 * heights in millimetres. Corner setters drop a cached HapticsPose, so GetHapticsPose recomputes
 * heave, pitch and roll only after a corner changes. The Scale methods and ScaleOffsets return new
 * instances and leave this one unchanged; CopyFrom, SetCorners and ResetPose change this instance
 * in place.
 */
using PropertyChanged;
using SimHub.Plugins.Motion.Contracts;
using System;
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Geometry.Common
{
    /// <summary>
    /// These are the actual state variables influencing the platform motion.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class SixDofInput : INotifyPropertyChanged
    {
        /// <summary>
        /// Declared for INotifyPropertyChanged; no method in this class raises it directly.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public double Yaw { get; set; }
        public double Pitch { get; set; }
        public double Roll { get; set; }
        public double PitchOffset { get; set; }
        public double RollOffset { get; set; }
        public double Heave { get; set; }
        public double Sway { get; set; }
        public double Surge { get; set; }

        /// <summary>
        /// Cached result of GetHapticsPose; null means the pose must be rebuilt from the corners.
        /// </summary>
        private HapticsPose _HapticsPose;

        private double _cornerFrontLeftMm;
        private double _cornerFrontRightMm;
        private double _cornerRearLeftMm;
        private double _cornerRearRightMm;

        public double CornerFrontLeftMm
        {
            get { return _cornerFrontLeftMm; }
            set
            {
                // Equal values return early, so the cached pose survives rewrites of the same
                // height, such as those done by CopyFrom or SetCorners.
                if (_cornerFrontLeftMm == value)
                    return;

                _cornerFrontLeftMm = value;

                ResetHapticsPose();
            }
        }

        public double CornerFrontRightMm
        {
            get { return _cornerFrontRightMm; }
            set
            {
                if (_cornerFrontRightMm == value)
                    return;

                _cornerFrontRightMm = value;

                ResetHapticsPose();
            }
        }

        public double CornerRearLeftMm
        {
            get { return _cornerRearLeftMm; }
            set
            {
                if (_cornerRearLeftMm == value)
                    return;

                _cornerRearLeftMm = value;

                ResetHapticsPose();
            }
        }

        public double CornerRearRightMm
        {
            get { return _cornerRearRightMm; }
            set
            {
                if (_cornerRearRightMm == value)
                    return;

                _cornerRearRightMm = value;

                ResetHapticsPose();
            }
        }

        /// <summary>
        /// Being public, it lets callers force the next GetHapticsPose call to rebuild the pose.
        /// </summary>
        public void ResetHapticsPose()
        {
            _HapticsPose = null;
        }

        /// <summary>
        /// Corner spacing (mm) over which the corner heights are read as a plane: the corners of a
        /// square platform of this side.
        /// </summary>
        private const double HapticsCornerSpacingMm = 1000;

        /// <summary>
        /// The platform pose the corner heights describe (computed once, until a corner changes):
        /// heave is their mean, pitch the front/rear tilt (front up is positive) and roll the
        /// left/right tilt (left up is positive), in degrees.
        /// </summary>
        public HapticsPose GetHapticsPose()
        {
            // Example: front-left and front-right at 10 mm and both rears at 0 give front 10, rear
            // 0 and left = right = 5. That yields heave 5, pitch atan2(10, 1000) ≈ 0.573° and roll
            // 0.
            if (_HapticsPose == null)
            {
                var front = (CornerFrontLeftMm + CornerFrontRightMm) / 2;
                var rear = (CornerRearLeftMm + CornerRearRightMm) / 2;
                var left = (CornerFrontLeftMm + CornerRearLeftMm) / 2;
                var right = (CornerFrontRightMm + CornerRearRightMm) / 2;
                _HapticsPose = new HapticsPose
                {
                    Heave = (front + rear) / 2,
                    Pitch = Math.Atan2(front - rear, HapticsCornerSpacingMm) * 180 / Math.PI,
                    Roll = Math.Atan2(left - right, HapticsCornerSpacingMm) * 180 / Math.PI
                };
            }
            return _HapticsPose;
        }

        /// <summary>
        /// Copies all twelve values. Corners go through their setters, so the cached pose is
        /// cleared only if some corner differs from the source.
        /// </summary>
        internal void CopyFrom(SixDofInput lastValidInput)
        {
            Sway = lastValidInput.Sway;
            Pitch = lastValidInput.Pitch;
            Roll = lastValidInput.Roll;
            Heave = lastValidInput.Heave;
            Surge = lastValidInput.Surge;
            Yaw = lastValidInput.Yaw;
            PitchOffset = lastValidInput.PitchOffset;
            RollOffset = lastValidInput.RollOffset;
            CornerFrontLeftMm = lastValidInput.CornerFrontLeftMm;
            CornerFrontRightMm = lastValidInput.CornerFrontRightMm;
            CornerRearLeftMm = lastValidInput.CornerRearLeftMm;
            CornerRearRightMm = lastValidInput.CornerRearRightMm;
        }

        public SixDofInput Clone()
        {
            // Shallow copy: the clone shares this instance's cached HapticsPose object and its
            // PropertyChanged handlers until a corner changes on one of them.
            return MemberwiseClone() as SixDofInput;
        }

        public void SetCorners(IMotionState motionState)
        {
            // Writes go through the corner setters, so a frame with unchanged corners keeps the
            // cached pose.
            CornerFrontLeftMm = motionState.CornerFrontLeftMm;
            CornerFrontRightMm = motionState.CornerFrontRightMm;
            CornerRearLeftMm = motionState.CornerRearLeftMm;
            CornerRearRightMm = motionState.CornerRearRightMm;
        }

        /// <summary>
        /// Applies the scale value directly to the primary DOFs (yaw,pitch,roll,surge,sway,heave)
        /// </summary>
        public SixDofInput ScalePrimary(double scale)
        {
            // Offsets and corners are carried over unchanged, and the new instance starts with no
            // cached pose.
            return new SixDofInput
            {
                Pitch = Pitch * scale,
                Roll = Roll * scale,
                Yaw = Yaw * scale,
                Heave = Heave * scale,
                Surge = Surge * scale,
                Sway = Sway * scale,
                CornerFrontLeftMm = CornerFrontLeftMm,
                CornerFrontRightMm= CornerFrontRightMm,
                CornerRearLeftMm = CornerRearLeftMm,
                CornerRearRightMm = CornerRearRightMm,
                PitchOffset = this.PitchOffset,
                RollOffset = this.RollOffset
            };
        }

        public SixDofInput ScalePrimaryAndOffest(double scale, double offsetWeight = 0.3)
        {
            // Offsets shrink less than the primary axes: scale 0.5 with weight 0.3 gives 0.5^0.3 ≈
            // 0.812. A weight of 0 leaves offsets unchanged. A negative scale makes offsetScale
            // NaN for any non-integer weight.
            var offsetScale = Math.Pow(scale, offsetWeight);

            return new SixDofInput
            {
                Pitch = Pitch * scale,
                Roll = Roll * scale,
                Yaw = Yaw * scale,
                Heave = Heave * scale,
                Surge = Surge * scale,
                Sway = Sway * scale,
                CornerFrontLeftMm = CornerFrontLeftMm,
                CornerFrontRightMm= CornerFrontRightMm,
                CornerRearLeftMm = CornerRearLeftMm,
                CornerRearRightMm = CornerRearRightMm,
                PitchOffset = this.PitchOffset * offsetScale,
                RollOffset = this.RollOffset * offsetScale
            };
        }

        internal SixDofInput ScaleOffsets(double offsetScaleFactor)
        {
            // Only PitchOffset and RollOffset are multiplied; the six primary axes and the corners
            // are copied as they are.
            return new SixDofInput
            {
                Pitch = Pitch,
                Roll = Roll,
                Yaw = Yaw,
                Heave = Heave,
                Surge = Surge,
                Sway = Sway,
                CornerFrontLeftMm = CornerFrontLeftMm,
                CornerFrontRightMm = CornerFrontRightMm,
                CornerRearLeftMm = CornerRearLeftMm,
                CornerRearRightMm = CornerRearRightMm,
                PitchOffset = this.PitchOffset * offsetScaleFactor,
                RollOffset = this.RollOffset * offsetScaleFactor
            };
        }

        internal void ResetPose()
        {
            Pitch = 0;
            Roll = 0;
            Yaw = 0;
            Heave = 0;
            Surge = 0;
            Sway = 0;
            // Zeroing the corners goes through their setters, so the cached pose is cleared unless
            // every corner was already zero.
            CornerFrontLeftMm = 0;
            CornerFrontRightMm = 0;
            CornerRearLeftMm = 0;
            CornerRearRightMm = 0;
            PitchOffset = 0;
            RollOffset = 0;
        }
    }
}
