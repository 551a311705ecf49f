/*
 * GetValue returns the new value as given, whatever the latency.
 */
using GameReaderCommon;

namespace GameReaderCommon
{
    using MathNet.Numerics;

    public class NoiseBuster
    {
        public double GetValue(double newValue, double latency)
        {
            return newValue;
        }
    }
}
