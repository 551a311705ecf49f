/*
 * Learns each gear's speed-per-RPM ratio as a running average of samples taken only while driving
 * steadily, then serves it once enough samples exist. Index 0 is reverse and 1 to 9 are forward
 * gears; other gear strings are ignored.
 */
using System;

namespace IRacingReader
{
    public class GearRatios
    {
        public GearRatio[] Ratios { get; set; } = new GearRatio[10];

        public void Add(double speedMPS, double rpms, double maxrpms, string gear, double throttle, double clutch, double brake, double steering)
        {
            // only update gears if no non optimal conditions apply
            if (throttle < 50 || clutch > 5 || brake > 5 || speedMPS < 10 || rpms < 700 || (rpms / maxrpms) > 0.8 || System.Math.Abs(steering) > 0.05 || rpms < 100)
            {
                return;
            }

            int gearIdx = ToGearIdx(gear);
            if (gearIdx >= 0)
            {
                Ratios[gearIdx] = Ratios[gearIdx] ?? new GearRatio();
                Ratios[gearIdx].Add(speedMPS, rpms);
            }
        }

        /// <summary>
        /// "R" maps to 0, "1" to "9" map to themselves, and anything else, such as "N", "0" or
        /// "10", gives -1.
        /// </summary>
        private static int ToGearIdx(string gear)
        {
            int gearIdx = -1;
            if (gear == "R")
            {
                gearIdx = 0;
            }
            if (int.TryParse(gear, out int n))
            {
                if (n > 0 && n < 10)
                {
                    gearIdx = n;
                }
            }
            
            return gearIdx;
        }

        internal double? GetMPSPerRPM(string gear)
        {
            int gearIdx = ToGearIdx(gear);
            if(gearIdx >= 0)
            {
                // Returns null until a gear has more than 30 samples.
                if (Ratios[gearIdx] != null && Ratios[gearIdx].NumSamples > 30)
                {
                    return Ratios[gearIdx].Ratio;
                }
            }

            return null;
        }
    }


    public class GearRatio
    {
        public long NumSamples { get; set; }

        public double Ratio { get; set; }

        /// <summary>
        /// Incremental mean: with Ratio 0.02 over 2 samples, adding 30 m/s at 1000 RPM (0.03) gives
        /// (0.04 + 0.03) / 3 ≈ 0.0233.
        /// </summary>
        public void Add(double speedMPS, double rpms)
        {

            double Ratio2 = Ratio * NumSamples;
            Ratio2 += speedMPS / rpms;

            NumSamples = NumSamples + 1;

            Ratio = Ratio2 / NumSamples;

        }
    }
}
