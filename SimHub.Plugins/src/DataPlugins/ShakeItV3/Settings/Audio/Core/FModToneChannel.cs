using System;
using System.Collections.Generic;
using System.Linq;
using FMOD;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio.Renderers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core
{
    /// <summary>
    /// One effect played as a sine tone on an FMOD output: an oscillator whose rate and volume follow
    /// the renderer (delayed by its delay), mixed into the channels its map enables.
    /// </summary>
    class FModToneChannel : FModChannelBase<IToneRenderer>
    {
        private DSP oscillator;
        private Channel channel;
        private readonly Queue<Tuple<DateTime, float, float>> pending = new Queue<Tuple<DateTime, float, float>>();

        public FModToneChannel(IToneRenderer renderer, FModOutput fModOutput, EffectOutput effectOutput, EffectToChannelsMap effectToChannelsMap)
            : base(renderer, fModOutput, effectOutput, effectToChannelsMap)
        {
        }

        protected override void InitEffects()
        {
            Check(FModOutput.GetSystem().createDSPByType(DSP_TYPE.OSCILLATOR, out oscillator));
            Check(oscillator.setParameterFloat((int)DSP_OSCILLATOR.TYPE, 0));
            Check(FModOutput.GetSystem().playDSP(oscillator, FModOutput.GetMasterChannelGroup(), true, out channel));
            Check(channel.setVolume(0));
            SetMixLevels();
            Check(channel.setPaused(false));
        }

        /// <summary>
        /// The mono tone goes to each channel its map enables, at the map's gain.
        /// </summary>
        protected override void SetMixLevels()
        {
            Check(channel.setMixMatrix(GetMixMatrix(), 8, 1, 0));
        }

        public override void Update(bool hasPrehemptiveChannel)
        {
            var now = DateTime.UtcNow;
            // A preemptive effect playing silences the others.
            var volume = hasPrehemptiveChannel && !IsPreemptive ? 0 : Renderer.GetCurrentGain();
            pending.Enqueue(Tuple.Create(now, volume, Renderer.GetCurrentFrequency()));
            var delay = Renderer.GetCurrentDelay();
            Tuple<DateTime, float, float> current = null;
            while (pending.Count > 0 && (now - pending.Peek().Item1).TotalMilliseconds >= delay)
                current = pending.Dequeue();
            if (current == null)
                return;
            Check(oscillator.setParameterFloat((int)DSP_OSCILLATOR.RATE, current.Item3));
            Check(channel.setVolume(current.Item2));
        }

        public override bool RequireRebuild() => false;

        protected override void DisposeEffects()
        {
            channel.stop();
            oscillator.release();
        }
    }
}
