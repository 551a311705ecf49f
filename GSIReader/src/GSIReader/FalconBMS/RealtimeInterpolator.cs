/*
 * Smooths a sampled value between updates by linear extrapolation from the latest sample.
 * PushSample records the slope between the last two samples and restarts a wall-clock timer.
 * Evaluate adds the slope times the wall-clock time since that sample, capped at
 * MaxExtrapolationSeconds, and for angles wraps the result into [-180, 180]. Example: 10° at 1.0 s
 * followed by 12° at 1.1 s gives 20°/s. An Evaluate 30 ms later returns 12.6°, and after 80 ms the
 * cap holds it at 13°.
 */
using System.Diagnostics;

namespace GSIReader.FalconBMS
{
    public sealed class RealtimeInterpolator
    {
        private double _lastSampleTime;        // time on your stream (seconds)
        private double _lastSampleValue;       // last received value (degrees)
        private double _slope;                 // degrees per second
        private bool _hasSample;

        public bool IsWrappingAngle { get; }
        public double MaxExtrapolationSeconds { get; set; } = 0.05;

        // wall-clock since last evaluation
        private readonly Stopwatch _evalClock = new Stopwatch();
        private double _localTime;

        public RealtimeInterpolator(bool isWrappingAngle = false)
        {
            IsWrappingAngle = isWrappingAngle;
        }

        public void PushSample(double sampleElapsedSeconds, double value)
        {
            if (!_hasSample)
            {
                _lastSampleTime = sampleElapsedSeconds;
                _lastSampleValue = value;
                _slope = 0.0;
                _hasSample = true;
                _evalClock.Restart();
                _localTime = 0.0;
                return;
            }

            // A sample whose time equals or precedes the last one is ignored, leaving slope and
            // timer unchanged.
            if (sampleElapsedSeconds > _lastSampleTime)
            {
                double dt = sampleElapsedSeconds - _lastSampleTime;
                if (dt > 1e-6)
                {
                    // With wrapping, a step from 179° to -179° is +2° and a step from -179° to
                    // 179° is -2°, rather than ±358°.
                    double delta = IsWrappingAngle
                        ? ShortestAngleDeltaDegrees(_lastSampleValue, value)
                        : value - _lastSampleValue;
                    _slope = delta / dt;
                }
                else
                {
                    _slope = 0.0;
                }

                _lastSampleTime = sampleElapsedSeconds;
                _lastSampleValue = value;
                _evalClock.Restart();
                _localTime = 0.0;
            }
        }

        public double Evaluate()
        {
            if (!_hasSample) return 0.0;

            // real wall-clock delta since the previous Evaluate() call
            double delta = (double)_evalClock.ElapsedTicks / Stopwatch.Frequency;
            // Restarting here means each call adds only the time since the previous Evaluate.
            // _localTime sums these until the next sample resets it.
            _evalClock.Restart();

            _localTime += delta;
            if (_localTime > MaxExtrapolationSeconds)
                _localTime = MaxExtrapolationSeconds;

            double result = _lastSampleValue + _slope * _localTime;
            return IsWrappingAngle ? WrapAngleDegrees(result) : result;
        }

        public void Reset()
        {
            // The next PushSample re-seeds the value and timer with a zero slope.
            _hasSample = false;
            _slope = 0.0;
            _localTime = 0.0;
            _evalClock.Reset();
        }

        private static double ShortestAngleDeltaDegrees(double from, double to)
        {
            double delta = to - from;
            // C# % keeps the sign of the dividend, hence the correction for negative results.
            // Example: -358 gives -178 % 360 = -178, plus 360 is 182, minus 180 is 2.
            delta = (delta + 180.0) % 360.0;
            if (delta < 0.0) delta += 360.0;
            return delta - 180.0;
        }

        private static double WrapAngleDegrees(double angle)
        {
            // Example: 190 becomes -170, and -190 becomes 170.
            angle %= 360.0;
            if (angle < -180.0) angle += 360.0;
            if (angle > 180.0) angle -= 360.0;
            return angle;
        }
    }
}
