using System;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;

namespace SimHub.Plugins.Motion.Core.Maths
{
    /// <summary>
    /// Yaw, pitch and roll of a pose, in degrees.
    /// </summary>
    public struct EulerAngles
    {
        public double YawDegrees;
        public double PitchDegrees;
        public double RollDegrees;
    }

    /// <summary>
    /// Builds the seat pose as a chain of moves, each made in the seat's own (local) frame: X is
    /// sway (right +), Y heave (up +), Z surge (forward +); pitch turns about X, yaw about Y and
    /// roll about Z. Arguments are given as (sway, surge, heave) in mm and angles in degrees.
    /// </summary>
    public class MatrixBuilder
    {
        private DMatrix4x4 transform = DMatrix4x4.Identity;

        public void Clear() => transform = DMatrix4x4.Identity;

        public DVector3 CreateCor(double sway, double surge, double heave) => new DVector3(sway, heave, surge);

        /// <summary>
        /// The centre of rotation when enabled, else the seat's own origin.
        /// </summary>
        public DVector3 CreateOptionnalCor(bool enabled, double sway, double surge, double heave) => enabled ? CreateCor(sway, surge, heave) : DVector3.Zero;

        public void TranslateSeatMotion(double sway, double surge, double heave) => ApplyLocal(DMatrix4x4.CreateTranslation(sway, heave, surge));

        public void RotateLocalOverPitch(DVector3 cor, double degrees) => RotateLocal(cor, DMatrix4x4.CreateRotationX(ToRadians(degrees)));

        public void RotateLocalOverRoll(DVector3 cor, double degrees) => RotateLocal(cor, DMatrix4x4.CreateRotationZ(ToRadians(degrees)));

        public void RotateLocalOverYaw(DVector3 cor, double degrees) => RotateLocal(cor, DMatrix4x4.CreateRotationY(ToRadians(degrees)));

        public void RotateLocalOverRollThenPitch(DVector3 cor, double rollDegrees, double pitchDegrees) =>
            RotateLocal(cor, DMatrix4x4.CreateRotationZ(ToRadians(rollDegrees)) * DMatrix4x4.CreateRotationX(ToRadians(pitchDegrees)));

        /// <summary>
        /// The seat-to-world transform built so far.
        /// </summary>
        public DMatrix4x4 BuildTransformMatrix() => transform;

        /// <summary>
        /// The world-to-seat transform (the inverse of the rigid seat transform).
        /// </summary>
        public DMatrix4x4 BuildInverseTransformMatrix()
        {
            var m = transform;
            var inv = new DMatrix4x4
            {
                M11 = m.M11, M12 = m.M21, M13 = m.M31,
                M21 = m.M12, M22 = m.M22, M23 = m.M32,
                M31 = m.M13, M32 = m.M23, M33 = m.M33,
                M44 = 1
            };
            var t = DVector3.TransformNormal(new DVector3(m.M41, m.M42, m.M43), inv);
            inv.M41 = -t.X;
            inv.M42 = -t.Y;
            inv.M43 = -t.Z;
            return inv;
        }

        public EulerAngles ExtractEulerAnglesFromInverseTransformMatrix() => ExtractEulerAngles(BuildInverseTransformMatrix());

        /// <summary>
        /// The seat's pose: its translation (mm) and its angles (degrees).
        /// </summary>
        internal SixDofData ToSixDofData()
        {
            var angles = ExtractEulerAngles(transform);
            return new SixDofData
            {
                sway = transform.M41,
                heave = transform.M42,
                surge = transform.M43,
                yaw = angles.YawDegrees,
                pitch = angles.PitchDegrees,
                roll = angles.RollDegrees
            };
        }

        /// <summary>
        /// Splits a rotation made as roll, then pitch, then yaw (see DMatrix4x4.CreateFromYawPitchRoll).
        /// </summary>
        private static EulerAngles ExtractEulerAngles(DMatrix4x4 m)
        {
            return new EulerAngles
            {
                PitchDegrees = ToDegrees(Math.Asin(Math.Max(-1, Math.Min(1, -m.M32)))),
                YawDegrees = ToDegrees(Math.Atan2(m.M31, m.M33)),
                RollDegrees = ToDegrees(Math.Atan2(m.M12, m.M22))
            };
        }

        private void RotateLocal(DVector3 cor, DMatrix4x4 rotation) =>
            ApplyLocal(DMatrix4x4.CreateTranslation(-cor) * rotation * DMatrix4x4.CreateTranslation(cor));

        private void ApplyLocal(DMatrix4x4 move) => transform = move * transform;

        private static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

        private static double ToDegrees(double radians) => radians * 180.0 / Math.PI;
    }
}
