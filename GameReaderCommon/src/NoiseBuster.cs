/*
 * GetValue hands back the value it receives, whatever latency is given.
 */
namespace GameReaderCommon
{
    public class NoiseBuster
    {
        public double GetValue(double newValue, double latency)
        {
            return newValue;
        }
    }
}
