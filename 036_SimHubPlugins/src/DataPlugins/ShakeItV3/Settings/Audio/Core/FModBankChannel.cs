using System.Linq;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio.Renderers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core
{
    /// <summary>
    /// One effect played as a sound bank event on an FMOD output: the event's parameters, pitch and
    /// volume follow the renderer; the volume is scaled by the highest gain the effect's map enables.
    /// </summary>
    class FModBankChannel : FModChannelBase<IBankRenderer>
    {
        private FMOD.Studio.EventInstance instance;
        private float mapGain;

        public FModBankChannel(IBankRenderer renderer, FModOutput fModOutput, EffectOutput effectOutput, EffectToChannelsMap effectToChannelsMap)
            : base(renderer, fModOutput, effectOutput, effectToChannelsMap)
        {
        }

        protected override void InitEffects()
        {
            instance = FModOutput.CreateEventInstance(Renderer.GetBankName());
            SetMixLevels();
            Check(instance.setVolume(0));
            Check(instance.start());
        }

        protected override void SetMixLevels()
        {
            mapGain = (float)(EffectToChannelsMap.Maps.Where(m => m.Value.IsEnabled).Select(m => m.Value.Gain).DefaultIfEmpty(0).Max() / 100d);
        }

        public override void Update(bool hasPrehemptiveChannel)
        {
            foreach (var p in Renderer.GetParameters())
                Check(instance.setParameterByName(p.Key, p.Value));
            Check(instance.setPitch(Renderer.GetPitch()));
            Check(instance.setVolume(hasPrehemptiveChannel && !IsPreemptive ? 0 : Renderer.GetCurrentGain() * mapGain));
        }

        public override bool RequireRebuild() => false;

        protected override void DisposeEffects()
        {
            instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            instance.release();
        }
    }
}
