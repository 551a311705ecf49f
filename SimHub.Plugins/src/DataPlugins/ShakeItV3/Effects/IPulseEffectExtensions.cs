/*
 * Gives each IPulseEffect instance its own pending pulse state without needing a field on the
 * effect. A ConditionalWeakTable maps each effect to a PulseCounter, created the first time any of
 * these methods touches that effect, and the entry lives only as long as the effect does.
 * Producers call AddPulse. Consumers call the Get methods, most of which return the pending value
 * and then clear it, so each value is delivered once. GetLastPulseAdded and GetPulseSyncKey only
 * read their values and do not clear them.
 */
using System;
using System.Runtime.CompilerServices;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    public static class IPulseEffectExtensions
    {
        public static int GetPulses(this IPulseEffect pulseEffect)
        {
            return IPulseEffectExtensions.ConditionalWeakTable.GetOrCreateValue(pulseEffect).GetPulses();
        }

        public static double GetPulsesGain(this IPulseEffect pulseEffect)
        {
            return IPulseEffectExtensions.ConditionalWeakTable.GetOrCreateValue(pulseEffect).GetPulsesGain();
        }

        public static Guid? GetPulseSyncKey(this IPulseEffect pulseEffect)
        {
            return IPulseEffectExtensions.ConditionalWeakTable.GetOrCreateValue(pulseEffect).GetPulseSyncKey();
        }

        public static double GetPulsesFrequency(this IPulseEffect pulseEffect)
        {
            return IPulseEffectExtensions.ConditionalWeakTable.GetOrCreateValue(pulseEffect).GetPulsesFrequency();
        }

        public static double GetPulsesBackgroundFrequency(this IPulseEffect pulseEffect)
        {
            return IPulseEffectExtensions.ConditionalWeakTable.GetOrCreateValue(pulseEffect).GetPulsesBackgroundFrequency();
        }

        public static double GetPulsesBackgroundGain(this IPulseEffect pulseEffect)
        {
            return IPulseEffectExtensions.ConditionalWeakTable.GetOrCreateValue(pulseEffect).GetPulsesBackgroundGain();
        }


        public static void AddPulse(this IPulseEffect pulseEffect)
        {
            IPulseEffectExtensions.ConditionalWeakTable.GetOrCreateValue(pulseEffect).AddPulse();
        }
        public static void AddPulse(this IPulseEffect pulseEffect, double gain, double frequency, Guid? pulseSyncKey)
        {
            // Passes zero background values; the non-positive checks in PulseCounter.AddPulse
            // leave any earlier background settings as they are.
            IPulseEffectExtensions.ConditionalWeakTable.GetOrCreateValue(pulseEffect).AddPulse(gain, frequency, 0, 0, pulseSyncKey);
        }


        public static void AddPulse(this IPulseEffect pulseEffect, double gain, double frequency, double backgroundFrequency, double backgroundGain, Guid? pulseSyncKey)
        {
            IPulseEffectExtensions.ConditionalWeakTable.GetOrCreateValue(pulseEffect).AddPulse(gain, frequency, backgroundFrequency, backgroundGain, pulseSyncKey);
        }

        public static DateTime GetLastPulseAdded(this IPulseEffect pulseEffect)
        {
            return IPulseEffectExtensions.ConditionalWeakTable.GetOrCreateValue(pulseEffect).LastPulseAdded;
        }

        public static void ResetPulses(this IPulseEffect pulseEffect)
        {
            IPulseEffectExtensions.ConditionalWeakTable.GetOrCreateValue(pulseEffect).ResetPulses();
        }

        private static ConditionalWeakTable<IPulseEffect, PulseCounter> ConditionalWeakTable { get; } = new ConditionalWeakTable<IPulseEffect, PulseCounter>();
        /// <summary>
        /// Counters and peak values that build up between reads by the consumer.
        /// </summary>
        private class PulseCounter
        {
            public DateTime LastPulseAdded { get; private set; }
            private int pulses = 0;

            private double pulseGain = 0;
            private double pulseFrequency = 0;

            public Guid? PulseSyncKey { get; private set; } = null;

            public double BackGroundFrequency { get; private set; } = 0;
            private double BackGroundGain = 0;

            public int GetPulses()
            {
                // Interlocked.Exchange returns the count and sets it to zero in one atomic step,
                // so an increment from another thread cannot be lost between the read and the
                // reset.
                return System.Threading.Interlocked.Exchange(ref pulses, 0);
            }

            public Guid? GetPulseSyncKey()
            {
                return this.PulseSyncKey;
            }

            public double GetPulsesGain()
            {
                // The return value is taken before the finally block runs, so the caller gets the
                // stored gain and the field is then set to 0.
                try
                {
                    return this.pulseGain;
                }
                finally
                {
                    this.pulseGain = 0;
                }
            }

            public double GetPulsesFrequency()
            {
                try
                {
                    return this.pulseFrequency;
                }
                finally
                {
                    this.pulseFrequency = 0;
                }
            }

            public double GetPulsesBackgroundFrequency()
            {
                try
                {
                    return this.BackGroundFrequency;
                }
                finally
                {
                    this.BackGroundFrequency = 0;
                }
            }

            public double GetPulsesBackgroundGain()
            {
                try
                {
                    return this.BackGroundGain;
                }
                finally
                {
                    this.BackGroundGain = 0;
                }
            }


            /// <summary>
            /// The frequency is only replaced when this pulse is stronger than the gain stored so
            /// far. With stored gain 0.5 and frequency 20, AddPulse(0.3, 40) changes nothing, while
            /// AddPulse(0.8, 40) sets the frequency to 40 and the gain to 0.8.
            /// </summary>
            public void AddPulse(double gain, double frequency, double backGroundFrequency, double backGroundGain, Guid? pulseSyncKey)
            {
                System.Threading.Interlocked.Increment(ref this.pulses);
                if(gain > this.pulseGain && frequency > 0)
                    this.pulseFrequency = frequency;
                if (backGroundFrequency > 0)
                    this.BackGroundFrequency = backGroundFrequency;
                if (backGroundGain > 0)
                    this.BackGroundGain = backGroundGain;


                // The stored gain is the largest gain since the last read, passed through
                // Clamp(0.0, 1.0).
                this.pulseGain = Math.Max(this.pulseGain, gain).Clamp(0.0, 1.0);
                this.LastPulseAdded = DateTime.UtcNow;
                // Every pulse overwrites the sync key, and the parameterless overload sets it back
                // to null.
                this.PulseSyncKey = pulseSyncKey;
            }
            public void AddPulse()
            {
                // A plain pulse has full gain and does not set a frequency or any background
                // values.
                this.AddPulse(1.0, 0, 0, 0, null);
            }

            /// <summary>
            /// Clears the count, gain, frequency and timestamp; the background values and sync key
            /// stay as they are.
            /// </summary>
            public void ResetPulses()
            {
                this.LastPulseAdded = DateTime.MinValue;
                this.pulses = 0;
                this.pulseGain = 0;
                this.pulseFrequency = 0;
            }
        }
    }
}
