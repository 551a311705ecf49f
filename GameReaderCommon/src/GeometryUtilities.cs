/*
 * Angle helpers: degree and radian conversion, wrapped angle differences, and atan2 from a sine
 * and cosine pair. Also converts a quaternion to yaw, pitch and roll, and provides C-style
 * copysign and signbit built on the IEEE 754 sign bit. TransformRightChain rotates a vector with a
 * System.Numerics quaternion through the Multiply and Conjugate defined here. The nested double
 * Quaternion struct feeds only ToEulerAngle, while the transform uses the System.Numerics type.
 */
using System;
using System.Numerics;

namespace GameReaderCommon
{
    public class GeometryUtilities
    {
        /// <summary>
        /// Only bit 63, the sign bit of a double, is set.
        /// </summary>
        public const long DBL_SGN_MASK = unchecked((long)0x8000000000000000L);
        /// <summary>
        /// Every bit except the sign bit is set, so ANDing with it clears the sign.
        /// </summary>
        public const long DBL_SGN_CLR_MASK = 0x7fffffffffffffffL;

        public struct EulerAngle
        {
            public double Roll;
            public double Pitch;
            public double Yaw;
        }
        public struct Quaternion
        {
            public double X, Y, Z, W;
        }

        public static float SinCos2AngleRadian(float SinA, float CosA)
        {
            // A zero cosine becomes a tiny positive value. The result is in radians within [-π,
            // π], near ±π/2 when the cosine was zero.
            if (CosA == 0) CosA = 0.0000001f;
            return (float)Math.Atan2(SinA, CosA);
        }
        public static double DegreeToRadian(double angle)
        {
            return Math.PI * angle / 180.0;
        }
        public static double RadianToDegree(double angle)
        {
            return (angle * (180.0 / Math.PI));
        }
        /// <summary>
        /// Wraps to [-180, 180]. For example, from 350 to 10 the raw -340 becomes +20.
        /// </summary>
        public static double AnglesDifference(double firstAngle, double secondAngle)
        {
            var difference = secondAngle - firstAngle;
            while (difference < -180) difference += 360;
            while (difference > 180) difference -= 360;
            return difference;
        }

        public static EulerAngle ToEulerAngle(double X, double Y, double Z, double W, bool asRadians = false)
        {
            // asRadians is passed on to the quaternion overload.
            return ToEulerAngle(new Quaternion { W = W, X = X, Y = Y, Z = Z }, asRadians);
        }
        public static EulerAngle ToEulerAngle(Quaternion q, bool asRadians = false)
        {
            EulerAngle angles = new EulerAngle();

            double sqw = q.W * q.W;
            double sqx = q.X * q.X;
            double sqy = q.Y * q.Y;
            double sqz = q.Z * q.Z;
            double unit = sqx + sqy + sqz + sqw; // if normalised is one, otherwise is correction factor
            double test = q.X * q.Y + q.Z * q.W;
            // Comparing against 0.4999 times the squared norm makes the test scale-free. Near ±90°
            // pitch, yaw is taken from atan2 and roll is set to 0, because the general formulas
            // degenerate there.
            if (test > 0.4999f * unit) // singularity at north pole
            {
                angles.Yaw = 2 * (float)Math.Atan2(q.X, q.W);
                angles.Pitch = Math.PI / 2;
                angles.Roll = 0;
                return angles;
            }
            if (test < -0.4999f * unit) // singularity at south pole
            {
                angles.Yaw = -2 * (float)Math.Atan2(q.X, q.W);
                angles.Pitch = -Math.PI / 2;
                angles.Roll = 0;
                return angles;
            }

            angles.Yaw = (float)Math.Atan2(2 * q.Y * q.W - 2 * q.X * q.Z, sqx - sqy - sqz + sqw);
            // Dividing by unit normalises the sine for quaternions whose length is not one.
            angles.Pitch = (float)Math.Asin(2 * test / unit);
            angles.Roll = (float)Math.Atan2(2 * q.X * q.W - 2 * q.Y * q.Z, -sqx + sqy - sqz + sqw);

            EulerAngle result = new EulerAngle();
            // In this path Pitch and Roll come out swapped, in degrees or radians alike. Callers
            // may depend on it.
            if (!asRadians)
            {
                result.Yaw = RadianToDegree(angles.Yaw);
                result.Pitch = RadianToDegree(angles.Roll);
                result.Roll = RadianToDegree(angles.Pitch);
            }
            else
            {
                result.Yaw = angles.Yaw;
                result.Pitch = angles.Roll;
                result.Roll = angles.Pitch;
            }


            return result;
        }

        /// <summary>
        /// Returns number1's magnitude with number2's sign bit. For example, copysign(3.0, -0.0)
        /// gives -3.0, because the sign bit of -0.0 is set.
        /// </summary>
        public static double copysign(double number1, double number2)
        {
            // Obtain the sign bit of the second number, where the bit is zero for
            // positive and one for negative.
            long Sign = ((signbit(number2) == 1) ? DBL_SGN_MASK : 0L) ^
                ((double.IsNaN(number1)) ? DBL_SGN_MASK : 0L);
            // Obtain the bit representation of the first number and perform a 
            // bit-wise AND to reset the sign bit to zero, then perform a
            // bit-wise OR to set the sign bit to that of the second number.
            return BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(number1)
                & DBL_SGN_CLR_MASK | Sign);
        }
        /// <summary>
        /// For ordinary values, returns 1 when the sign bit is set, including for -0.0, and 0
        /// otherwise.
        /// </summary>
        public static Int32 signbit(Double number)
        {
            if (double.IsNaN(number))
            {
                return ((BitConverter.DoubleToInt64Bits(number) & DBL_SGN_MASK) == 0) ? 1 : 0;
            }
            return ((BitConverter.DoubleToInt64Bits(number) & DBL_SGN_MASK) == 0) ? 0 : 1;
        }
        /// <summary>
        /// Computes conj(rotation) · v · rotation, with the vector as a pure quaternion (w = 0).
        /// For a unit quaternion this applies the inverse of the rotation that Vector3.Transform
        /// would apply.
        /// </summary>
        public static Vector3 TransformRightChain(Vector3 value, System.Numerics.Quaternion rotation)
        {
            System.Numerics.Quaternion quaternion = new System.Numerics.Quaternion(value.X, value.Y, value.Z, 0.0f);
            System.Numerics.Quaternion quaternion2 = Multiply(Multiply(Conjugate(rotation), quaternion), rotation);
            return new Vector3(quaternion2.X, quaternion2.Y, quaternion2.Z);
        }
        /// <summary>
        /// Forms the quaternion product with eight multiplications instead of the sixteen of the
        /// direct expansion. With value1 as the identity (0,0,0,1), the terms reduce back to
        /// value2.
        /// </summary>
        public static System.Numerics.Quaternion Multiply(System.Numerics.Quaternion value1, System.Numerics.Quaternion value2)
        {
            var fs = (value1.Z - value1.Y) * (value2.Y - value2.Z);
            var fx = (value1.W + value1.X) * (value2.W + value2.X);
            var fy = (value1.W - value1.X) * (value2.Y + value2.Z);
            var fz = (value1.Y + value1.Z) * (value2.W - value2.X);
            var fw = (value1.Z - value1.X) * (value2.X - value2.Y);
            var fv = (value1.Z + value1.X) * (value2.X + value2.Y);
            var fu = (value1.W + value1.Y) * (value2.W - value2.Z);
            var fr = (value1.W - value1.Y) * (value2.W + value2.Z);
            var num9 = fv + fu + fr;
            var num8 = (fw + num9) * 0.5f;
            return new System.Numerics.Quaternion(fx + num8 - num9, fy + num8 - fr, fz + num8 - fu, fs + num8 - fv);
        }
        /// <summary>
        /// Negates the vector part. For a unit quaternion this equals the inverse.
        /// </summary>
        private static System.Numerics.Quaternion Conjugate(System.Numerics.Quaternion Q)
        {
            return new System.Numerics.Quaternion(-Q.X, -Q.Y, -Q.Z, Q.W);
        }
    }
}
