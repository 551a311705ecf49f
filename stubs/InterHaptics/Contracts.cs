// Stand-in for the InterHaptics SDK's contracts (outside library, not served): what the ShakeIt
// InterHaptics output sends to the vest service each frame, tones and pulses per body placement
// with the balance gains, and the service it calls (over the pipe of SimHub.BitmapDisplay.Core).
using System;
using System.Collections.Generic;
using GameReaderCommon.Enums;
using SimHub.BitmapDisplay.Core;

namespace InterHaptics.Contracts
{
    [Serializable]
    public class Gains
    {
    }

    [Serializable]
    public class Tone
    {
        public Guid ToneSourceId { get; set; }
        public double Frequency { get; set; }
        public double Gain { get; set; }
        public bool IsPrehemptive { get; set; }
        public FFBPlacement Placement { get; set; }
    }

    [Serializable]
    public class Pulse
    {
        public Guid ToneSourceId { get; set; }
        public double Gain { get; set; }
        public FFBPlacement Placement { get; set; }
        public double Frequency { get; set; }
        public double BackgroundFrequency { get; set; }
        public double BackgroundGain { get; set; }
        public Guid? PulseSyncKey { get; set; }
    }

    [Serializable]
    public class UpdateCommand
    {
        public List<Tone> Tones { get; set; }
        public List<Pulse> Pulses { get; set; }
        public Gains PulsesGains { get; set; }
        public Gains VibrationsGains { get; set; }
    }

    public interface IInterhapticsService : IRemoteProcessService, IRemoteLoggingService
    {
        void Init();

        void Update(UpdateCommand command);

        void Close();
    }
}
