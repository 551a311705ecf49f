/*
 * Measures packet rate from Stopwatch timestamps taken at each Tick. It keeps both the rate from
 * the latest interval and an exponentially smoothed rate. The smoothing weight depends on the
 * interval length, so irregular arrivals are weighted by elapsed time rather than by packet count.
 */
using System;
using System.Diagnostics;

namespace SimHub.Plugins.ExternalSims.Runtime
{
    public sealed class PacketFrequencyMeter
    {
        private readonly double _alpha;
        private readonly double _minDtSeconds;

        private long _lastTimestamp;
        private bool _hasLast;

        public double InstantHz { get; private set; }
        public double SmoothedHz { get; private set; }
        public long TotalPackets { get; private set; }

        public PacketFrequencyMeter(double smoothingTimeConstantSeconds = 0.5, double minDtSeconds = 1e-4)
        {
            if (smoothingTimeConstantSeconds <= 0)
                throw new ArgumentOutOfRangeException(nameof(smoothingTimeConstantSeconds));

            if (minDtSeconds <= 0)
                throw new ArgumentOutOfRangeException(nameof(minDtSeconds));

            _minDtSeconds = minDtSeconds;
            TauSeconds = smoothingTimeConstantSeconds;
        }
        public double TauSeconds { get; }

        public void Reset()
        {
            _hasLast = false;
            _lastTimestamp = 0;
            InstantHz = 0;
            SmoothedHz = 0;
            TotalPackets = 0;
        }

        public void Tick()
        {

            TotalPackets++;

            long now = Stopwatch.GetTimestamp();

            // The first tick only sets the reference time, since a rate needs two ticks.
            if (!_hasLast)
            {
                _hasLast = true;
                _lastTimestamp = now;
                return;
            }

            long deltaTicks = now - _lastTimestamp;
            _lastTimestamp = now;

            if (deltaTicks <= 0)
                return;

            double dtSeconds = deltaTicks / (double)Stopwatch.Frequency;

            // Intervals below the minimum, 0.1 ms by default, are ignored. The timestamp has
            // already moved, though, so the next interval is measured from this packet.
            if (dtSeconds < _minDtSeconds)
                return;

            double instantHz = 1.0 / dtSeconds;
            InstantHz = instantHz;

            // Time-based weight. At 60 Hz, dt ≈ 0.0167 s with tau 0.5 s gives alpha ≈ 1 − e^−0.033
            // ≈ 0.033, while a 0.5 s gap gives alpha ≈ 0.63.
            double alpha = 1.0 - Math.Exp(-dtSeconds / TauSeconds);

            // Seeds the average with the first measured rate instead of ramping up from 0, both on
            // first use and after Reset.
            if (SmoothedHz <= 0)
            {
                SmoothedHz = instantHz;
            }
            else
            {
                SmoothedHz += alpha * (instantHz - SmoothedHz);
            }
        }
    }
}
