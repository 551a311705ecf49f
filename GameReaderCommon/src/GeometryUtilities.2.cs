/*
 * Static angle helpers: degree and radian conversion, an angle from sine and cosine, a signed
 * wrap-around difference, quaternion to Euler angles, and bit-level sign handling for doubles. The
 * quaternion path takes components either separately or as a Quaternion. Its angles pass through
 * float, so they carry single precision.
 */
using System;

namespace GameReaderCommon
{
    public class GeometryUtilities
    {
        /// <summary>
        /// Only the sign bit is set, the same value as long.MinValue; it is used to test or set the
        /// sign in a double's bit pattern.
        /// </summary>
        public const long DBL_SGN_MASK = -0x7fffffffffffffff - 1;
        public const long DBL_SGN_CLR_MASK = 0x7fffffffffffffff;       /* ~(_DSIGN_BIT) */

        /// <summary>
        /// With a zero cosine nudged to 1e-7, a sine of 1 gives just under PI/2 rather than exactly
        /// PI/2.
        /// </summary>
        public static float SinCos2AngleRadian(float SinA, float CosA)
        {
            // atan2 returns an angle between -PI and +PI
            if (CosA == 0.0)
            {
                CosA = (float)0.0000001;
            }

            return (float)Math.Atan2(SinA, CosA);	// Arctan only returns a value between -PI/2 and +PI/2, so we'll use atan2
        }

        public static double DegreeToRadian(double angle)
        {
            return Math.PI * angle / 180.0;
        }

        public static double RadianToDegree(double angle)
        {
            return angle * (180.0 / Math.PI);
        }

        /// <summary>
        /// The result lies in [-180, 180]. Example: firstAngle 170 and secondAngle -170 give -340,
        /// which wraps to 20.
        /// </summary>
        public static double AnglesDifference(double firstAngle, double secondAngle)
        {
            var difference = secondAngle - firstAngle;
            while (difference < -180) difference += 2 * 180;
            while (difference > 180) difference -= 2 * 180;
            return difference;
        }

        public struct EulerAngle
        {
            /// <summary>
            /// Also known as bank.
            /// </summary>
            public double Roll;
            /// <summary>
            /// Also known as attitude.
            /// </summary>
            public double Pitch;
            /// <summary>
            /// Also known as heading.
            /// </summary>
            public double Yaw;
        }

        public static EulerAngle ToEulerAngle(double X, double Y, double Z, double W, bool asRadians = false)
        {
            return ToEulerAngle(new Quaternion
            {
                W = W,
                X = X,
                Y = Y,
                Z = Z
            }, asRadians);
        }

        public struct Quaternion
        {
            public double X;
            public double Y;
            public double Z;
            public double W;
        }

        /// <summary>
        /// unit is the squared norm, so an unnormalised quaternion still works. When test passes
        /// 0.4999 of unit, pitch is taken as ±90 degrees, yaw comes from X and W alone, and roll is
        /// zero.
        /// </summary>
        public static EulerAngle ToEulerAngle(Quaternion q, bool asRadians = false)
        {
            //https://www.astro.rug.nl/software/kapteyn/_downloads/attitude.pdf
            //https://en.wikipedia.org/wiki/Conversion_between_quaternions_and_Euler_angles
            EulerAngle angles = new EulerAngle();
            double sqw = q.W * q.W;
            double sqx = q.X * q.X;
            double sqy = q.Y * q.Y;
            double sqz = q.Z * q.Z;
            double unit = sqx + sqy + sqz + sqw; // If normalized is one, otherwise is correction factor
            double test = q.X * q.Y + q.Z * q.W;

            if (test > 0.4999f * unit) // singularity at north pole
            {
                angles.Yaw = 2 * (float)Math.Atan2(q.X, q.W);
                angles.Pitch = Math.PI * 0.5;
                angles.Roll = 0;
                return angles;
            }
            if (test < -0.4999f * unit) // singularity at south pole
            {
                angles.Yaw = -2 * (float)Math.Atan2(q.X, q.W);
                angles.Pitch = -Math.PI * 0.5;
                angles.Roll = 0;
                return angles;
            }

            angles.Yaw = (float)Math.Atan2(2 * q.Y * q.W - 2 * q.X * q.Z, sqx - sqy - sqz + sqw);
            // Dividing by unit normalises the pitch sine before Asin.
            angles.Pitch = (float)Math.Asin(2 * test / unit);
            angles.Roll = (float)Math.Atan2(2 * q.X * q.W - 2 * q.Y * q.Z, -sqx + sqy - sqz + sqw);

            // In both results below, Pitch takes the computed Roll and Roll takes the computed
            // Pitch.
            if (asRadians)
            {
                return new EulerAngle() { Yaw = angles.Yaw, Pitch = angles.Roll, Roll = angles.Pitch };
            }
            return new EulerAngle()
            {
                Yaw = RadianToDegree(angles.Yaw),
                Pitch = RadianToDegree(angles.Roll),
                Roll = RadianToDegree(angles.Pitch),
            };
        }

        /// <summary>
        /// Example: for copysign(3.0, -1.0), signbit(-1.0) is 1, which selects the sign mask; it is
        /// ORed onto 3.0 with its sign cleared, giving -3.0.
        /// </summary>
        public static double copysign(double number1, double number2)
        {
            long _number2 = ((signbit(number2) == 1) ? DBL_SGN_MASK : 0) ^
              ((double.IsNaN(number1)) ? DBL_SGN_MASK : 0);

            return BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(number1) & DBL_SGN_CLR_MASK | _number2);
        }

        /// <summary>
        /// Returns 1 or 0 from the sign bit; for NaN, the mapping is the reverse.
        /// </summary>
        public static int signbit(double number)
        {
            if (double.IsNaN(number))
            {
                if ((BitConverter.DoubleToInt64Bits(number) & DBL_SGN_MASK) == 0)
                    return 1;
                else
                    return 0;
            }
            else
            {
                if ((BitConverter.DoubleToInt64Bits(number) & DBL_SGN_MASK) == 0)
                    return 0;
                else
                    return 1;
            }
        }
    }
}
