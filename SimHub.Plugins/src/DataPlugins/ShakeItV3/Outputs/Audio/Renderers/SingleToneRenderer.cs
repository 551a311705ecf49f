/*
 * Renders an effect as a single fixed-frequency tone. The gain follows the effect's last output,
 * and the frequency and delay come straight from the SingleToneOutput. Each Update writes the
 * preemptive state back onto that output so its bindings can show it.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using System;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio.Renderers
{
    public class SingleToneRenderer : IAudioRenderer, IToneRenderer
    {
        private EffectBase effect;
        private SingleToneOutput singleToneOutput;

        public EffectBase Effect
        {
            get { return effect; }
        }
        public SingleToneRenderer(EffectsContainerBase container, EffectBase effect, SingleToneOutput singleToneOutput)
        {
            Container = container;
            this.effect = effect;
            this.singleToneOutput = singleToneOutput;
        }

        public EffectsContainerBase Container { get; }

        public bool IsPreemptive
        {
            // Preemptive only while the output has the mode switched on and the effect is
            // currently producing output.
            get { return singleToneOutput.UsePrehemptiveMode && effect.LastOutput > 0; }
        }

        public float GetCurrentFrequency()
        {
            return singleToneOutput.Frequency;
        }

        public float GetCurrentGain()
        {
            // Divides by 100; for example, an output of 50 gives a gain of 0.5.
            return (float)effect.LastOutput / 100;
        }

        public void Update(DateTime refTime)
        {
            singleToneOutput.PrehemptiveActive = IsPreemptive;
        }

        public int GetCurrentDelay()
        {
            // The stored Delay is ignored unless DelayEnabled is set, so a delay value can be kept
            // while it is switched off.
            if (!singleToneOutput.DelayEnabled) return 0;
            return singleToneOutput.Delay;
        }

        public IFModChannel CreateChannel(FModOutput fModOutput, EffectOutput effectOutput, EffectToChannelsMap effectToChannelsMap)
        {
            return new FModToneChannel(this, fModOutput, effectOutput, effectToChannelsMap);
        }
    }
}
