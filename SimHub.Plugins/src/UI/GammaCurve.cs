/*
 * Precomputes a 256-entry gamma lookup table that maps inputs 0 to maxval onto 0 to maxval,
 * rebuilding it only when the requested gamma differs from the current one.
 */
using System;

namespace SimHub.Plugins.UI
{
    public class GammaCurve
    {
        byte[] values = new byte[256];

        public double CurrentGamma { get; private set; } = -1;

        public GammaCurve()
        {
            SetGamma(1.0);
        }

        public void SetGamma(double gamma, int maxval = 255)
        {
            if (CurrentGamma != gamma)
            {
                int MaxValues = maxval;
                int Range = maxval;

                for (int j = 0; j <= MaxValues; j++)
                {
                    // Rounds half up: with maxval 100 and gamma 2.0, j = 50 gives 0.25 * 100 + 0.5
                    // = 25.5, stored as 25.
                    values[j] = (byte)(Math.Pow(j / (float)MaxValues, gamma) * Range + 0.5);
                }
                CurrentGamma = gamma;
            }
        }

        public byte Gamma(int val)
        {
            return values[Math.Min(val, values.Length - 1)];
        }
        public byte Gamma(double val)
        {
            return Gamma((int)val);
        }
    }
}
