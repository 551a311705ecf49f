/*
 * GenericTone carries one tone request: source id, frequency, gain, pre-emption flag and target
 * channel, each settable only inside the assembly. ChannelValue holds a gain and frequency pair as
 * public fields.
 */
using GameReaderCommon.Enums;
using System;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency
{
    public class GenericTone
    {
        public Guid ToneSourceId { get; internal set; }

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
