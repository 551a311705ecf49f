/*
 * Produces a wall-clock sine wave: each Sample returns Amplitude·sin of the current phase, then
 * advances the phase by 2π·Frequency·elapsed seconds since the previous sample and wraps it back
 * to at most 2π.
 */
using System;
using static System.Math;
using static TaltaZa.Extensions.MathExtensions;

namespace SimHub.Plugins.Motion.Core
{
    internal class TimeBasedLFO
    {
        private double period;
        public double Frequency { get; set; }
        public double Amplitude { get; set; }
        private DateTime startTime;

        protected double phaseAngle;
       
        public TimeBasedLFO(double frequency, double amplitude)
        {
            Frequency = frequency;
            Amplitude = amplitude;
            startTime = DateTime.UtcNow;
        }

        public double Sample()
        {
            var now = DateTime.UtcNow;
            // Elapsed time is capped at one second, so a long gap advances at most one second of
            // phase; e.g. 2 Hz after 0.1 s advances 0.4π.
            var elapsedSeconds = (now - startTime).TotalSeconds.Clamp(0, 1);

            period = 1 / Frequency;

            var outputValue = Amplitude * Sin(phaseAngle);
            phaseAngle += 2 * PI * (elapsedSeconds / period);

            while (phaseAngle > 2 * PI)
                phaseAngle -= 2 * PI;

            startTime = now;
            return outputValue;
        }
    }
}
