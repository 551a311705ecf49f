/*
 * Lookup table mapping 0..255 inputs through a power curve, rebuilt only when the gamma value
 * changes.
 */
using System;

namespace SimHub.Plugins.SimuLight.Core;

public class GammaCurve
{
    public double CurrentGamma { get; private set; } = -1;
    byte[] values = new byte[256];

    public GammaCurve()
    {
        this.SetGamma(1);
    }

    public void SetGamma(double gamma, int maxval = 255)
    {
        if (this.CurrentGamma != gamma)
        {
            float fmaxval = maxval;
            for (int i = 0; i <= maxval; i++)
            {
                // Rounds (i/maxval)^gamma*maxval; for gamma 2, i=128 gives 64.
                values[i] = (byte)(Math.Pow(i / fmaxval, gamma) * maxval + 0.5);
            }
            CurrentGamma = gamma;
        }
    }

    public byte Gamma(int val)
    {
        // Inputs above 255 clamp to the last entry.
        return values[Math.Min(val, values.Length - 1)]; // dirty but we don't need more here
    }

    public byte Gamma(double val)
    {
        return this.Gamma((int)val);
    }
}
