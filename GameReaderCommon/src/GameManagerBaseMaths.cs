/*
 * Small numeric helpers for angle wrapping, gear parsing, 3D distance, and cleaning of timing
 * values. Zero, negative, and null times are treated as absent.
 */
using System.Linq;
using System;

namespace GameReaderCommon
{
    public class GameManagerBaseMaths
    {
        public static double NormalizeAngle(double v)
        {
            // Adding 3600 makes inputs above -3600 positive before the modulo, and the result lies
            // in (-180, 180]. For example, -190 becomes 3410 % 360 = 170.
            v = (v + 3600) % 360;
            if (v > 180) v -= 360;
            return v;
        }

        public static int GearToInt(string gear)
        {
            if (gear == "N") return 0;
            if (gear == "R") return -1;
            // Text that does not parse returns 0, the same as neutral.
            if (int.TryParse(gear, out int result)) return result;
            return 0;
        }

        public static double Distance(double[] a, double[] b)
        {
            return Math.Sqrt(Math.Pow(b[0] - a[0], 2) + Math.Pow(b[1] - a[1], 2) + Math.Pow(b[2] - a[2], 2));
        }
        public static double? CleanTime(double? value)
        {
            if (value > 0)
            {
                return value;
            }
            return null;
        }

        public static double? MinSector(params double?[] times)
        {
            // Null and non-positive values are ignored, and null is returned when none remain.
            var list = times.Where(i => i != null && i.Value > 0).ToList();
            if (list.Any())
            {
                return list.Min();
            }
            return null;
        }
        public static TimeSpan? MinSector(params TimeSpan?[] times)
        {
            var list = times.Where(i => i != null && i.Value > TimeSpan.Zero);
            if (list.Any())
            {
                return list.Min();
            }
            return null;
        }
    }
}
