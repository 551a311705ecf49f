/*
 * Shared renderer for sound-bank outputs. Subclasses supply the bank name, the parameter set and
 * the pitch. This base fixes the gain to on or off and passes itself to an FModBankChannel.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio.Renderers
{
    public abstract class BankRenderer : IAudioRenderer, IBankRenderer
    {
        protected EffectBase effect;

        public abstract Dictionary<string, float> GetParameters();
        public abstract string GetBankName();
        public abstract float GetPitch();

        public EffectBase Effect
        {
            get { return effect; }
        }
        public BankRenderer(EffectBase effect, EffectsContainerBase container)
        {
            this.effect = effect;
            Container = container;
        }

        public bool IsPreemptive
        {
            get { return false; }
        }

        public EffectsContainerBase Container { get; }

        /// <summary>
        /// The gain is 1 whenever the effect's last output is above 0 and 0 otherwise, with no
        /// level in between.
        /// </summary>
        public float GetCurrentGain()
        {
            return effect.LastOutput > 0 ? 1 : 0;
        }

        /// <summary>
        /// Left empty because the bank values are computed in the getters when they are asked for.
        /// </summary>
        public void Update(DateTime refTime)
        {
        }

        public IFModChannel CreateChannel(FModOutput fModOutput, EffectOutput effectOutput, EffectToChannelsMap effectToChannelsMap)
        {
            return new FModBankChannel(this, fModOutput, effectOutput, effectToChannelsMap);
        }
    }
}
