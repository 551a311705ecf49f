/*
 * Renders an effect as a tone whose volume and frequency are recomputed on each Update and cached.
 * The gain and frequency getters therefore return the values from the most recent Update. The
 * frequency can slide between the output's two frequencies as the effect rises, and it can be
 * jittered with random noise. The preemptive flag is written back to the ToneOutput.
 */
using MathNet.Numerics.Distributions;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using System;
using System.Linq;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio.Renderers
{
    public class ToneRenderer : IAudioRenderer, IToneRenderer
    {
        private EffectBase effect;
        private ToneOutput toneOutput;

        /// <summary>
        /// Both fields stay 0 until Update runs for the first time.
        /// </summary>
        private float lastVolume;
        private float lastFreq;

        public EffectBase Effect
        {
            get { return effect; }
        }
        /// <summary>
        /// Each renderer has its own random source, used only for the white-noise jitter.
        /// </summary>
        private Random rand = new Random();

        public ToneRenderer(EffectsContainerBase container, EffectBase effect, ToneOutput toneOutput)
        {
            Container = container;
            this.effect = effect;
            this.toneOutput = toneOutput;
        }

        public float GetCurrentGain()
        {
            return lastVolume;
        }

        public bool IsPreemptive
        {
            get
            {
                return toneOutput.UsePrehemptiveMode && effect.LastOutput > 0;
            }
        }

        public EffectsContainerBase Container { get; }

        public void Update(DateTime refTime)
        {
            
            // Divides by 100; for example, an output of 30 gives a volume of 0.3.
            float targetvol = (float)(effect.LastOutput / 100);
            float targetfreq = toneOutput.Frequency;

            if (toneOutput.UseHighFrequency)
            {
                // Maps the effect's LastOutput from 10–80 onto Frequency–HighFrequency. When
                // FrequencyBasedOnPreFilter is set, LastInput is mapped instead.
                if (!toneOutput.FrequencyBasedOnPreFilter)
                {
                    targetfreq = (float)effect.LastOutput.Map(10, 80, toneOutput.Frequency, toneOutput.HighFrequency, true);
                }
                else
                {
                    targetfreq = (float)effect.LastInput.Map(10, 80, toneOutput.Frequency, toneOutput.HighFrequency, true);
                }
            }

            targetfreq = Randomize(targetfreq);
            lastVolume = targetvol;
            lastFreq = targetfreq;

            toneOutput.PrehemptiveActive = IsPreemptive;
        }

        private float Randomize(float targetfreq)
        {
            if (toneOutput.UseWhiteNoise)
            {
                // Adds an offset drawn evenly from −WhiteNoise up to just under +WhiteNoise. With
                // 44 Hz and a noise of 10, the result lies between 34 and 54 Hz.
                targetfreq = (float)(targetfreq + (float)((float)rand.NextDouble() * toneOutput.WhiteNoise * 2f - toneOutput.WhiteNoise));
                // Floors the frequency at 5 so that large noise cannot push it to zero or below.
                targetfreq = Math.Max(5, targetfreq);
            }

            return targetfreq;
        }

        public float GetCurrentFrequency()
        {
            return lastFreq;
        }

        public int GetCurrentDelay()
        {
            if (!toneOutput.DelayEnabled) return 0;
            return toneOutput.Delay;
        }

        public IFModChannel CreateChannel(FModOutput fModOutput, EffectOutput effectOutput, EffectToChannelsMap effectToChannelsMap)
        {
            return new FModToneChannel(this, fModOutput, effectOutput, effectToChannelsMap);
        }
    }
}
