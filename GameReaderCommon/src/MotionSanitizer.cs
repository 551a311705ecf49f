/*
 * Turns raw pitch, roll and yaw angles in degrees into smoothed roll and yaw, and passes pitch
 * through unchanged. Each Process call adds the wrapped change in roll and yaw since the previous
 * call to running totals. These changes are scaled down as pitch nears vertical, and yaw is also
 * flipped or dropped depending on roll. Accumulated roll is then eased toward a target under
 * velocity and acceleration limits. The totals, last raw inputs, roll velocity and pitch latch
 * persist between calls, so calls must come in order from one source, and the first call after
 * construction or Reset only seeds that state.
 */
using System;
using System.Diagnostics;
using TaltaZa.Extensions;

namespace GameReaderCommon
{
    public class MotionSanitizer
    {
        /// <summary>
        /// PitchStart and FreezeEnd bound both the pitch fade and the roll bands of the yaw
        /// transition, and both ranges divide by their gap, so the two values must differ.
        /// </summary>
        public double PitchStart = 40.0;  // Dauerhafte Ausblendung ab hier
        public double FreezeEnd = 45.0;   // Hier ist Roll 0.0
        /// <summary>
        /// MaxVelocity is in degrees per second and MaxAccel in degrees per second squared, since
        /// both are multiplied by dt in seconds.
        /// </summary>
        public double MaxVelocity = 45.0;
        public double MaxAccel = 120.0;
        public double SettleFactor = 5.0; // Deutlich schnelleres Einpendeln

        private double _accRoll, _accYaw, _lastTimestamp, _currentRollVel;
        private double _lastRawRoll, _lastRawYaw;
        private bool _isInitialized;
        private double maxLatchingPitch;
        private bool latchingMaxPitchActive;
        private readonly Stopwatch _stopwatch = new Stopwatch();

        /// <summary>
        /// Result of one Process call; on the seeding call only P, R and Y are set and the other
        /// members keep their defaults.
        /// </summary>
        public struct Telemetry
        {
            public double P, R, Y;
            public double PitchMax { get; internal set; }
            public double DangerWeight { get; internal set; }
            public string ActiveCase { get; internal set; }
        }

        public Telemetry Process(double p, double r, double y)
        {
            // 0. ZEITBASIS & LAGGING-KOMPENSATION
            if (!_stopwatch.IsRunning) _stopwatch.Start();
            var now = _stopwatch.Elapsed.TotalSeconds;
            // dt is wall-clock time between calls, not game time. A zero or negative gap is raised
            // to 1 ms so MaxAccel * dt always allows some movement. A long gap is capped at
            // 1 / SettleFactor so a single step cannot carry roll far past its target.
            double dt = now - _lastTimestamp;
            _lastTimestamp = now;
            if (dt <= 0) dt = 0.001;
            dt = Math.Min(dt, 1.0 / SettleFactor);

            if (!_isInitialized)
            {
                _accRoll = r; _accYaw = y; _lastRawRoll = r; _lastRawYaw = y;
                _currentRollVel = 0; _isInitialized = true;
                return new Telemetry { P = p, R = r, Y = y };
            }

            // 1. INPUT-SHIELDING (Anti-Nase)
            double deltaRoll = CalculateDelta(_lastRawRoll, r);
            double deltaYaw = CalculateDelta(_lastRawYaw, y);

            double absP = Math.Abs(p);
            double absR = Math.Abs(r);

            // --- PITCH LATCHING MIT MAXIMUM-MEMORY ---
            double pitchForWeighting = absP;
            // Latch: once |pitch| reaches 85, the highest pitch seen is used for weighting until
            // pitch drops below FreezeEnd with |roll| under 160, so danger stays at 1 while the
            // latch holds.
            if (absP >= 85.0) latchingMaxPitchActive = true;
            if (absP < FreezeEnd && absR < 160) { latchingMaxPitchActive = false; maxLatchingPitch = 0; }

            if (latchingMaxPitchActive)
            {
                maxLatchingPitch = Math.Max(maxLatchingPitch, absP);
                pitchForWeighting = maxLatchingPitch;
            }

            // --- MODUS: DANGER PULL ---
            double danger = GetSmoothStep((pitchForWeighting - PitchStart) / (FreezeEnd - PitchStart));
            double realWeight = 1.0 - danger;

            // --- TRANSITION-ENGINE: ROLL-DERIVATIVE ---
            double transitionExp = 0;
            if (absR <= PitchStart)
                transitionExp = 1.0;
            else if (absR > PitchStart && absR < FreezeEnd)
            {
                double t = (absR - PitchStart) / (FreezeEnd - PitchStart);
                transitionExp = 1.0 - GetSmoothStep(t);
            }
            else if (absR >= (180.0 - FreezeEnd) && absR < (180.0 - PitchStart))
            {
                double t = (absR - (180.0 - FreezeEnd)) / ((180.0 - PitchStart) - (180.0 - FreezeEnd));
                transitionExp = -GetSmoothStep(t);
            }
            else if (absR >= (180.0 - PitchStart))
                transitionExp = -1.0;

            // ANWENDUNG (Zero-G Raum)
            _accYaw += (deltaYaw * realWeight) * transitionExp;
            // Roll deltas are only faded by danger, never sign-flipped.
            _accRoll += (deltaRoll * realWeight);

            _lastRawRoll = r;
            _lastRawYaw = y;

            // --- 3. QUADRANTEN-SICHERHEIT & EINPENDELN ---
            double targetToApproach;
            string ac;

            // While any danger remains, roll is pulled to 0; otherwise it goes toward the measured
            // roll, or, at |roll| of 90 or more, toward whichever of r and its 180-degree opposite
            // is closer to accumulated roll.
            if (danger > 0)
            {
                targetToApproach = 0;
                ac = "Danger_Pull_Zero";
            }
            else
            {
                if (Math.Abs(r) >= 90)
                {
                    // E.g. r 170 with accumulated -5: the distance to 170 is 175, while the
                    // opposite, -10, is only 5 away, so -10 is chosen.
                    double dToLevel = Math.Abs(CalculateDelta(_accRoll, r));
                    double altRes = r > 0 ? r - 180 : r + 180;
                    double dToAlt = Math.Abs(CalculateDelta(_accRoll, altRes));
                    targetToApproach = dToLevel < dToAlt ? r : altRes;
                    ac = "Inverted_Phase_Lock";
                }
                else { targetToApproach = r; ac = "Level_Pull_Real"; }
            }

            // Einpendeln
            double dist = CalculateDelta(_accRoll, targetToApproach);
            // Target speed is proportional to the wrapped distance and clamped, e.g. 20 degrees
            // times 5 gives 100, cut to 45 deg/s; the actual velocity then moves toward it by at
            // most MaxAccel * dt, about 1.92 at 16 ms.
            double aggressiveTargetVel = dist * SettleFactor;
            aggressiveTargetVel = aggressiveTargetVel.Clamp(-MaxVelocity, MaxVelocity);

            _currentRollVel = MoveTowards(_currentRollVel, aggressiveTargetVel, MaxAccel * dt);
            _accRoll += _currentRollVel * dt;

            // Accumulated angles are wrapped only on output, so the internal totals can grow
            // beyond ±180.
            return new Telemetry { P = p, R = Wrap180(_accRoll), Y = Wrap180(_accYaw), PitchMax = pitchForWeighting, DangerWeight = danger, ActiveCase = ac };
        }

        /// <summary>
        /// Steps current toward target by at most maxDelta, landing exactly on target when it is
        /// within reach.
        /// </summary>
        private static double MoveTowards(double current, double target, double maxDelta)
        {
            if (Math.Abs(target - current) <= maxDelta) return target;
            return current + Math.Sign(target - current) * maxDelta;
        }

        /// <summary>
        /// Smoothstep 3t² - 2t³ on t clamped to [0, 1], which has zero slope at both ends.
        /// </summary>
        private double GetSmoothStep(double t)
        {
            t = t.Clamp(0, 1);
            return t * t * (3 - 2 * t);
        }

        /// <summary>
        /// Shortest signed angle from cur to target in [-180, 180]; e.g. 170 to -170 gives -340,
        /// then +360 yields 20.
        /// </summary>
        private double CalculateDelta(double cur, double target)
        {
            double d = target - cur;
            while (d < -180) d += 360;
            while (d > 180) d -= 360;
            return d;
        }

        /// <summary>
        /// Maps an angle into (-180, 180]; C# % keeps the sign, so -190 stays -190 before becoming
        /// 170, and -180 becomes 180.
        /// </summary>
        private double Wrap180(double a)
        {
            a %= 360.0;
            if (a > 180.0) a -= 360.0;
            if (a <= -180.0) a += 360.0;
            return a;
        }

        /// <summary>
        /// Clears state so the next Process call seeds again; resetting the stopwatch also stops
        /// it, and Process starts it again.
        /// </summary>
        public void Reset()
        {
            _isInitialized = false;
            _currentRollVel = 0;
            _stopwatch.Reset();
            _lastTimestamp = 0;
            latchingMaxPitchActive = false;
        }
    }
}
