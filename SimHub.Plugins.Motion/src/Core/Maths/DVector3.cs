using System;

namespace SimHub.Plugins.Motion.Core.Maths
{
    /// <summary>
    /// A point or direction in double precision, for the rig's inverse kinematics. Transformed
    /// as a row vector: Transform(v, m) is v * m, so translations sit in M41..M43.
    /// </summary>
    public struct DVector3
    {
        public double X;
        public double Y;
        public double Z;

        public DVector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static DVector3 Zero => new DVector3(0, 0, 0);
        public static DVector3 UnitX => new DVector3(1, 0, 0);
        public static DVector3 UnitY => new DVector3(0, 1, 0);
        public static DVector3 UnitZ => new DVector3(0, 0, 1);

        public double Length() => Math.Sqrt(LengthSquared());

        public double LengthSquared() => X * X + Y * Y + Z * Z;

        public static double Dot(DVector3 a, DVector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        /// <summary>
        /// The cross product is right-handed: Cross(UnitX, UnitY) gives UnitZ, that is (0, 0, 1).
        /// </summary>
        public static DVector3 Cross(DVector3 a, DVector3 b) =>
            new DVector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        /// <summary>
        /// A zero-length vector divides 0 by 0, so every component becomes NaN.
        /// </summary>
        public static DVector3 Normalize(DVector3 v) => v / v.Length();

        public static double Distance(DVector3 a, DVector3 b) => (a - b).Length();

        /// <summary>
        /// This skips the square root, so it is cheaper when only comparing distances.
        /// </summary>
        public static double DistanceSquared(DVector3 a, DVector3 b) => (a - b).LengthSquared();

        /// <summary>
        /// The point is treated as having w = 1, so M41..M43 add the translation. M14..M44 are
        /// never read, and there is no perspective divide.
        /// </summary>
        public static DVector3 Transform(DVector3 v, DMatrix4x4 m) => new DVector3(
            v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
            v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
            v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);

        /// <summary>
        /// Rotates and scales a direction; the translation of the matrix is not applied.
        /// </summary>
        public static DVector3 TransformNormal(DVector3 v, DMatrix4x4 m) => new DVector3(
            v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31,
            v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32,
            v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33);

        public static DVector3 operator +(DVector3 a, DVector3 b) => new DVector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static DVector3 operator -(DVector3 a, DVector3 b) => new DVector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static DVector3 operator -(DVector3 a) => new DVector3(-a.X, -a.Y, -a.Z);
        public static DVector3 operator *(DVector3 a, double s) => new DVector3(a.X * s, a.Y * s, a.Z * s);
        public static DVector3 operator *(double s, DVector3 a) => a * s;
        public static DVector3 operator /(DVector3 a, double s) => new DVector3(a.X / s, a.Y / s, a.Z / s);

        public override string ToString() => $"<{X}, {Y}, {Z}>";
    }
}
