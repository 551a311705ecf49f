using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Numerics;

namespace GameReaderCommon
{
    // Phone-style angular rate estimator (independent of framerate)
    // - Uses yaw, pitch, roll (degrees)
    // - Handles 179° -> -179° wrap by always measuring shortest delta
    // - Produces stable rates (deg/sec) using a short lag + dt clamp + optional tweening
    public sealed class AngularRateFilter
    {
        /// <summary>
        /// t is in seconds, read from the filter's own stopwatch. The angles are already normalised
        /// to [-180, 180).
        /// </summary>
        private struct Sample { public double t; public double yaw; public double pitch; public double roll; }

        private readonly int _maxKeep;
        private readonly Queue<Sample> _samples;
        private long _lastTicks;

        // State
        private bool _hasPrev;
        private double _prevYaw, _prevPitch, _prevRoll;
        public double MinWindowDtSeconds { get; set; }

        public double YawRate { get; private set; }
        public double PitchRate { get; private set; }
        public double RollRate { get; private set; }

        // Configurable smoothing and timing
        public int LagUpdates { get; set; } = 2; // how many calls back between t0..t1
        public double MaxDtClampSeconds { get; set; } = 0.2;
        public double SmoothingTauSeconds { get; set; } = 0.15; // Tweening-like exponential smoothing
        public double ResetThresholdDeg { get; set; } = 40.0; // large orientation jumps zero the rates

        private readonly Stopwatch _sw = Stopwatch.StartNew();

        /// <summary>
        /// At least 4 updates are buffered. The values set here replace the property initialisers,
        /// so LagUpdates becomes 3 and the tau becomes 0.06.
        /// </summary>
        public AngularRateFilter(int maxBufferedUpdates = 8)
        {
            _maxKeep = Math.Max(4, maxBufferedUpdates);
            _samples = new Queue<Sample>(_maxKeep);
            // The first Update measures dtCall from construction or from Reset.
            _lastTicks = _sw.ElapsedTicks;
            LagUpdates = 3;
            MinWindowDtSeconds = 0;     // disable by default; set e.g. 0.010 to skip microscopic dt
            SmoothingTauSeconds = 0.06; // light tween
            ResetThresholdDeg = 40;     // avoid zeroing rates on small jitters
        }

        public void Reset()
        {
            _samples.Clear();
            _hasPrev = false;
            YawRate = PitchRate = RollRate = 0.0;
            _lastTicks = _sw.ElapsedTicks;
        }

        /// <summary>
        /// Call once per frame/tick with latest yaw/pitch/roll in degrees.
        /// Returns current filtered yaw/pitch/roll rates in degrees/second.
        /// </summary>
        public (double yawRate, double pitchRate, double rollRate) Update(double yawDeg, double pitchDeg, double rollDeg)
        {
            // Current time & dt
            var nowTicks = _sw.ElapsedTicks;
            // dtCall is the time between calls and only drives the smoothing step. The rate itself
            // uses the time between buffered samples.
            double dtCall = (nowTicks - _lastTicks) / (double)Stopwatch.Frequency;
            _lastTicks = nowTicks;

            // If called too fast (can't differentiate meaningfully), skip update but keep last rates
            if (dtCall <= 0) return (YawRate, PitchRate, RollRate);

            // Normalize current sample to -180..180 for each channel
            TimeSpan timer = _sw.Elapsed;
            var now = timer.TotalSeconds;
            var cur = new Sample
            {
                t = now,
                yaw = Normalize180(yawDeg),
                pitch = Normalize180(pitchDeg),
                roll = Normalize180(rollDeg)
            };

            // Reject large jumps that equate to discondinuity in yaw
            // pitch and roll unlikely jumps but also check
            if (!_hasPrev)
            {
                _hasPrev = true;
                _prevYaw = cur.yaw; _prevPitch = cur.pitch; _prevRoll = cur.roll;
            }
            else
            {
                var dy = Math.Abs(ShortestDeltaDeg(_prevYaw, cur.yaw));
                var dpit = Math.Abs(ShortestDeltaDeg(_prevPitch, cur.pitch));
                var dr = Math.Abs(ShortestDeltaDeg(_prevRoll, cur.roll));
                // A jump zeroes only its own channel here, but the sample is still buffered.
                // WindowHasDiscontinuity then zeroes all three rates for as long as the jump stays
                // inside the window, which is 3 calls with LagUpdates = 3.
                if (dy > ResetThresholdDeg) YawRate = 0.0;
                if (dpit > ResetThresholdDeg) PitchRate = 0.0;
                if (dr > ResetThresholdDeg) RollRate = 0.0;
                _prevYaw = cur.yaw; _prevPitch = cur.pitch; _prevRoll = cur.roll;
            }

            // Buffer sample
            _samples.Enqueue(cur);
            while (_samples.Count > _maxKeep) _samples.Dequeue();

            // Need at least two points spanning a real dt
            if (_samples.Count < Math.Max(2, LagUpdates + 1))
                return (YawRate, PitchRate, RollRate);

            // Build ordered array for index access
            var arr = _samples.ToArray();
            int i1 = arr.Length - 1;                         // latest
            // Even with LagUpdates at 0 or below, the window spans at least one update.
            int i0 = Math.Max(0, i1 - Math.Max(1, LagUpdates)); // lagged by N updates

            // Optional dt threshold: only accept intervals at least MinWindowDtSeconds
            if (MinWindowDtSeconds > 0)
            {
                while (i0 > 0 && (arr[i1].t - arr[i0].t) < MinWindowDtSeconds) i0--;
            }

            double dt = arr[i1].t - arr[i0].t;
            if (dt <= 0) return (YawRate, PitchRate, RollRate);

            // Clamp the smoothing step to avoid spikes after pause; the rate uses the real window dt
            dtCall = Math.Min(dtCall, MaxDtClampSeconds);

            // Every step inside the window is checked, not just its two ends, so a jump and a jump
            // back still count as a discontinuity.
            if (WindowHasDiscontinuity(arr, i0, i1, ResetThresholdDeg))
            {
                PitchRate = RollRate = YawRate = 0.0;
                return (YawRate, PitchRate, RollRate);
            }

            // Shortest-path angle differences between lagged and latest
            double dYaw = ShortestDeltaDeg(arr[i0].yaw, arr[i1].yaw);
            double dPitch = ShortestDeltaDeg(arr[i0].pitch, arr[i1].pitch);
            double dRoll = ShortestDeltaDeg(arr[i0].roll, arr[i1].roll);

            // Raw rates (deg/sec)
            double yawRawRate = dYaw / dt;
            double pitchRawRate = dPitch / dt;
            double rollRawRate = dRoll / dt;

            // Tweening/exponential smoothing (Time constant tau)
            double tau = Math.Max(1e-4, SmoothingTauSeconds);
            // For example, dtCall = 0.016 s and tau = 0.06 s give alpha = 1 - e^-0.267, about
            // 0.23. Each call then moves the rate about 23% of the way toward the raw value.
            double alpha = 1.0 - Math.Exp(-dtCall / tau); // step smoothing aligned with actual frame delta
            YawRate += alpha * (yawRawRate - YawRate);
            PitchRate += alpha * (pitchRawRate - PitchRate);
            RollRate += alpha * (rollRawRate - RollRate);

            return (YawRate, PitchRate, RollRate);
        }

        private static bool WindowHasDiscontinuity(Sample[] a, int i0, int i1, double threshDeg)
        {
            for (int i = i0 + 1; i <= i1; i++)
            {
                if (Math.Abs(ShortestDeltaDeg(a[i - 1].yaw, a[i].yaw)) > threshDeg) return true;
                if (Math.Abs(ShortestDeltaDeg(a[i - 1].pitch, a[i].pitch)) > threshDeg) return true;
                if (Math.Abs(ShortestDeltaDeg(a[i - 1].roll, a[i].roll)) > threshDeg) return true;
            }
            return false;
        }

        // Compute shortest signed difference between two angles (deg), resulting in [-180, 180)
        private static double ShortestDeltaDeg(double fromDeg, double toDeg)
        {
            return Normalize180(toDeg - fromDeg);
        }

        // Maps angle to [-180, 180)
        private static double Normalize180(double a)
        {
            // In C#, % keeps the sign of the dividend, hence the correction below. For example,
            // -190 becomes -10, then 350, then 170, and 180 maps to -180.
            a = (a + 180.0) % 360.0;
            if (a < 0) a += 360.0;
            return a - 180.0;
        }
    }
}
