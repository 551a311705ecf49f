using System.Linq;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio.Renderers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core
{
    /// <summary>
    /// One effect played as a sound bank event on an FMOD output: the event's parameters, pitch and
    /// volume follow the renderer, mixed into the channels its map enables.
    /// </summary>
    class FModBankChannel : FModChannelBase<IBankRenderer>
    {
        private FMOD.Studio.EventInstance instance;

        public FModBankChannel(IBankRenderer renderer, FModOutput fModOutput, EffectOutput effectOutput, EffectToChannelsMap effectToChannelsMap)
            : base(renderer, fModOutput, effectOutput, effectToChannelsMap)
        {
        }

        protected override void InitEffects()
        {
            instance = FModOutput.CreateEventInstance(Renderer.GetBankName());
            Check(instance.setVolume(0));
            Check(instance.start());
            // The event's channel group exists once the started event is created.
            FModOutput.FlushCommands();
            SetMixLevels();
        }

        /// <summary>
        /// The event's sound goes to each channel its map enables, at the map's gain.
        /// </summary>
        protected override void SetMixLevels()
        {
            Check(instance.getChannelGroup(out var group));
            Check(group.setMixMatrix(GetMixMatrix(), 8, 1, 0));
        }

        public override void Update(bool hasPrehemptiveChannel)
        {
            foreach (var p in Renderer.GetParameters())
                Check(instance.setParameterByName(p.Key, p.Value));
            Check(instance.setPitch(Renderer.GetPitch()));
            Check(instance.setVolume(hasPrehemptiveChannel && !IsPreemptive ? 0 : Renderer.GetCurrentGain()));
        }

        public override bool RequireRebuild() => false;

        protected override void DisposeEffects()
        {
            instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            instance.release();
        }
    }
}
