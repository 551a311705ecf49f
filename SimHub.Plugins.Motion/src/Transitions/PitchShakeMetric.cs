/*
 * Scores how much a pitch signal oscillates relative to how far it sits from zero, over a sliding
 * time window. Update turns successive readings into squared-velocity and squared-position samples
 * and keeps time-weighted running sums beside a queue. It then trims the oldest samples, and the
 * score methods read only those sums.
 */
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Transitions
{
    public sealed class PitchShakeMetric
    {
        private double _windowSeconds;
        public PitchShakeMetric(double windowSeconds = 1.2)
        {
            _windowSeconds = windowSeconds;
        }

        private struct Sample
        {
            public double Dt;
            public double Vel2;
            public double Pos2;
        }

        private readonly Queue<Sample> _samples = new();
        private double _sumDt;
        private double _sumVel2;
        private double _sumPos2;

        private bool _initialized;
        private double _lastPitch;

        public void Update(double pitch, double dt)
        {
            // A velocity needs two readings, so the first call after construction or Reset only
            // stores the pitch.
            if (!_initialized)
            {
                _initialized = true;
                _lastPitch = pitch;
                return;
            }

            double dPitch = pitch - _lastPitch;
            _lastPitch = pitch;

            double velocity = dPitch / dt;

            double vel2 = velocity * velocity;
            double pos2 = pitch * pitch;

            var sample = new Sample
            {
                Dt = dt,
                Vel2 = vel2,
                Pos2 = pos2
            };

            _samples.Enqueue(sample);
            _sumDt += dt;
            // Weighting by dt makes the means in GetShakeScore time averages even when frame times
            // vary.
            _sumVel2 += vel2 * dt;
            _sumPos2 += pos2 * dt;

            Trim();
        }

        private void Trim()
        {
            // Whole samples are dropped, so the window can end up shorter than windowSeconds: with
            // a 1.2 window and dt 0.5, a third sample brings the sum to 1.5, and dropping the
            // first leaves 1.0.
            while (_sumDt > _windowSeconds && _samples.Count > 0)
            {
                var old = _samples.Dequeue();
                _sumDt -= old.Dt;
                _sumVel2 -= old.Vel2 * old.Dt;
                _sumPos2 -= old.Pos2 * old.Dt;
            }
        }

        public double GetShakeScore()
        {
            if (_sumDt <= 0)
            {
                return 0;
            }

            double meanVel2 = _sumVel2 / _sumDt;
            double meanPos2 = _sumPos2 / _sumDt;

            // The 0.01 keeps the divisor above zero when pitch stays near zero; a mean squared
            // velocity of 4 and a mean squared position of 0.09 give 4 / 0.1 = 40.
            return (meanVel2) / (meanPos2 + 0.01);
        }

        public double GetNormalizedShake(double reference = 40.0)
        {
            // With the default reference of 40, that score maps to 1.0, and higher scores are
            // capped there.
            return Math.Min(1.0, GetShakeScore() / reference);
        }

        public void Reset()
        {
            _samples.Clear();
            _sumDt = _sumVel2 = _sumPos2 = 0;
            _initialized = false;
        }
    }

}
