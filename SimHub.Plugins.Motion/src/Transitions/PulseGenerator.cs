/*
 * Produces a repeating pulse. A period opens with one call returning 0, then runs a single sine
 * cycle over the pulse duration, then returns 0 until the period ends.
 */
using System;

namespace SimHub.Plugins.Motion.Transitions
{
    internal class PulseGenerator
    {
        protected const double INITIAL_FREQUENCY = 440.0;
        protected double phaseAngle = 0.0;
        bool DtStarted = false;
        double CurrentPulseDT;
        double currentPulseDuration;
        double currentPulseFrequency;

        public double GetNext(double frequency, double pulseDuration, double dtMs)
        {
            double val = 0;
            if (frequency <= 0)
            {
                return 0;
            }

            if (!DtStarted)
            {
                DtStarted = true;
                CurrentPulseDT = 0;
                // The duration is capped to one period: 10 Hz gives 100 ms, so a 150 ms pulse
                // becomes 100 ms.
                currentPulseDuration = Math.Min(pulseDuration, 1000 / frequency);
                currentPulseFrequency = frequency;
                return 0;
            }

            CurrentPulseDT += dtMs;
            // Ends the period at the period of the start frequency, or at twice the latest
            // frequency's period if that comes first.
            if (CurrentPulseDT >= 1000 / currentPulseFrequency || CurrentPulseDT >= 1000 / frequency * 2)
            {
                DtStarted = false;
                return 0;
            }

            if (CurrentPulseDT <= currentPulseDuration)
            {
                // Sine over 0 to 2π: positive in the first half of the duration and negative in
                // the second.
                val = (double)Math.Sin(Math.PI * (CurrentPulseDT / currentPulseDuration * 2));
            }
            return val;
        }
    }
}
