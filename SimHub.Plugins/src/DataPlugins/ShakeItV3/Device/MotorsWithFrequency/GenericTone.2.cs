/*
 * A single frequency-and-gain request aimed at one channel index, and the merged gain and
 * frequency that one channel is finally driven with.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency
{
    public class GenericTone
    {
        public System.Guid ToneSourceId { get; internal set; }

        public float Frequency { get; internal set; }

        public double Gain { get; internal set; }

        public bool IsPrehemptive { get; internal set; }

        public int TargetChannel { get; internal set; }
    }

    public class ChannelValue
    {
        public double Gain;
        public double Frequency;
    }
}
