/*
 * Produces waveform samples from a cycle position of Frequency times time plus Phase, then scales
 * them by Amplitude, flips their sign when Invert is set and adds Offset. Time is either passed in
 * or measured in seconds from a Stopwatch timestamp taken at construction, which Reset moves to
 * now.
 */
using System;
using System.Diagnostics;

namespace TaltaZa.Signal
{
    public class SignalGenerator
    {
        private SignalType m_signalType;
        private float m_phase;

        public SignalType SignalType { get { return m_signalType; } set { m_signalType = value; } }
        public float Frequency { get; set; } = 1.0f;
        public float Phase { get { return m_phase; } set { m_phase = value; } }
        public float Amplitude { get; set; } = 1.0f;
        public float Offset { get; set; } = 0.0f;
        public bool Invert { get { return m_invert == -1; } set { m_invert = (value ? -1 : 1); } }

        private float m_invert = 1f;

        private long m_initTime = Stopwatch.GetTimestamp();
        private long m_freq = Stopwatch.Frequency;

        public SignalGenerator(SignalType initialSignalType)
        {
            SignalType = initialSignalType;
        }
        public SignalGenerator() { }

        public float GetValue(float time)
        {
            float result = 0.0f;
            // Counts cycles, not radians: Frequency 2, time 0.25 and Phase 0 give 0.5, half a
            // period.
            float omega = (Frequency * time) + Phase;
            switch (SignalType)
            {
                case SignalType.Sine:
                    result = (float)Math.Sin(2 * Math.PI * omega);
                    break;
                case SignalType.Square:
                    result = Math.Sign(Math.Sin(2 * Math.PI * omega));
                    break;
                case SignalType.Triangle:
                    // Peaks at 1 when omega is 0.25; at 0.75 the distance from the rounded value
                    // is 0.5, giving -1.
                    result = 1 - (4 * (float)Math.Abs(Math.Round(omega - 0.25f) - (omega - 0.25f)));
                    break;
                case SignalType.Sawtooth:
                    // Omega 0.25 gives 0.5, and the value drops from 1 to -1 at each half-integer
                    // omega.
                    result = 2 * ((omega) - (float)Math.Floor(omega + 0.5f));
                    break;
            }
            return (m_invert * Amplitude * result) + Offset;
        }
        public float GetValue()
        {
            float time = (Stopwatch.GetTimestamp() - m_initTime) / (float)m_freq;
            return GetValue(time);
        }

        public void Reset()
        {
            m_initTime = Stopwatch.GetTimestamp();
        }
    }
}
