using System;

namespace SimHub.Plugins.Motion.Core.Maths
{
    /// <summary>
    /// A 4x4 affine transform in double precision, for row vectors (see DVector3.Transform):
    /// a * b applies a first, then b.
    /// </summary>
    public struct DMatrix4x4
    {
        public double M11, M12, M13, M14;
        public double M21, M22, M23, M24;
        public double M31, M32, M33, M34;
        public double M41, M42, M43, M44;

        public static DMatrix4x4 Identity => new DMatrix4x4 { M11 = 1, M22 = 1, M33 = 1, M44 = 1 };

        public static DMatrix4x4 CreateTranslation(double x, double y, double z)
        {
            var m = Identity;
            m.M41 = x;
            m.M42 = y;
            m.M43 = z;
            return m;
        }

        public static DMatrix4x4 CreateTranslation(DVector3 position) => CreateTranslation(position.X, position.Y, position.Z);

        /// <summary>Rotation about X by the given radians (Y turns towards Z).</summary>
        public static DMatrix4x4 CreateRotationX(double radians)
        {
            double c = Math.Cos(radians), s = Math.Sin(radians);
            var m = Identity;
            m.M22 = c; m.M23 = s;
            m.M32 = -s; m.M33 = c;
            return m;
        }

        /// <summary>Rotation about Y by the given radians (Z turns towards X).</summary>
        public static DMatrix4x4 CreateRotationY(double radians)
        {
            double c = Math.Cos(radians), s = Math.Sin(radians);
            var m = Identity;
            m.M11 = c; m.M13 = -s;
            m.M31 = s; m.M33 = c;
            return m;
        }

        /// <summary>Rotation about Z by the given radians (X turns towards Y).</summary>
        public static DMatrix4x4 CreateRotationZ(double radians)
        {
            double c = Math.Cos(radians), s = Math.Sin(radians);
            var m = Identity;
            m.M11 = c; m.M12 = s;
            m.M21 = -s; m.M22 = c;
            return m;
        }

        /// <summary>Roll about Z, then pitch about X, then yaw about Y.</summary>
        public static DMatrix4x4 CreateFromYawPitchRoll(double yaw, double pitch, double roll) =>
            CreateRotationZ(roll) * CreateRotationX(pitch) * CreateRotationY(yaw);

        /// <summary>The point moved by this transform (see DVector3.Transform).</summary>
        public DVector3 TransformPoint(DVector3 point) => DVector3.Transform(point, this);

        public static DMatrix4x4 operator *(DMatrix4x4 a, DMatrix4x4 b)
        {
            double[,] x = a.ToArray(), y = b.ToArray(), r = new double[4, 4];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        r[i, j] += x[i, k] * y[k, j];
                    }
                }
            }
            return new DMatrix4x4
            {
                M11 = r[0, 0], M12 = r[0, 1], M13 = r[0, 2], M14 = r[0, 3],
                M21 = r[1, 0], M22 = r[1, 1], M23 = r[1, 2], M24 = r[1, 3],
                M31 = r[2, 0], M32 = r[2, 1], M33 = r[2, 2], M34 = r[2, 3],
                M41 = r[3, 0], M42 = r[3, 1], M43 = r[3, 2], M44 = r[3, 3],
            };
        }

        /// <summary>Equal when every element is equal.</summary>
        public static bool operator ==(DMatrix4x4 a, DMatrix4x4 b) => a.Equals(b);

        public static bool operator !=(DMatrix4x4 a, DMatrix4x4 b) => !a.Equals(b);

        public override bool Equals(object obj)
        {
            if (!(obj is DMatrix4x4 m)) return false;
            double[,] x = ToArray(), y = m.ToArray();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    if (x[i, j] != y[i, j]) return false;
            return true;
        }

        public override int GetHashCode() => M11.GetHashCode() ^ M22.GetHashCode() ^ M33.GetHashCode() ^ M41.GetHashCode() ^ M42.GetHashCode() ^ M43.GetHashCode();

        private double[,] ToArray() => new[,]
        {
            { M11, M12, M13, M14 }, { M21, M22, M23, M24 }, { M31, M32, M33, M34 }, { M41, M42, M43, M44 }
        };
    }
}
