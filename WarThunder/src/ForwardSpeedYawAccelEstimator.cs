/*
 * Turns successive forward-speed and heading samples into smoothed surge and sway accelerations,
 * timing each sample with DateTime.UtcNow. The first Update after construction or Reset only seeds
 * the speed and heading filters and leaves both outputs at zero. Each later call low-passes speed
 * and differentiates it for surge. It low-passes heading along the shortest arc, then unwraps and
 * differentiates it for yaw rate. Sway is the filtered speed times that yaw rate. One instance
 * tracks a single input stream, since all filter state sits in instance fields.
 */
using System;

namespace WarThunder
{
	/// <summary>
	/// Estimates surge (longitudinal) and sway (lateral) acceleration from forward speed and heading.
	///
	/// Outputs:
	///   SurgeMs2 - derivative of the filtered forward speed
	///   SwayMs2  - filtered speed times filtered yaw rate
	/// </summary>
	public sealed class ForwardSpeedYawAccelEstimator
	{
		private bool _initialized;
		private DateTime _lastTimeUtc;

		private double _vFiltered;
		private double _prevVFiltered;

		/// <summary>
		/// Accumulates heading without wrapping, so crossing ±π shows up as a small step, not a
		/// jump of nearly 2π.
		/// </summary>
		private double _yawUnwrappedRad;
		private double _prevYawUnwrappedRad;
		private double _yawRateFiltered;

		private double _surgeFiltered;
		private double _swayFiltered;

		private readonly double _vTau;
		private readonly double _yawTau;
		private readonly double _yawRateTau;
		private readonly double _accelTau;

		public double SurgeMs2 { get; private set; }

		public double SwayMs2 { get; private set; }

		public ForwardSpeedYawAccelEstimator(
			double speedFilterTauSec = 0.2,
			double yawFilterTauSec = 0.1,
			double yawRateFilterTauSec = 0.15,
			double accelFilterTauSec = 0.15)
		{
			_vTau = speedFilterTauSec;
			_yawTau = yawFilterTauSec;
			_yawRateTau = yawRateFilterTauSec;
			_accelTau = accelFilterTauSec;

			Reset();
		}

		public void Reset()
		{
			_initialized = false;
			_lastTimeUtc = default(DateTime);

			_vFiltered = 0.0;
			_prevVFiltered = 0.0;

			_yawUnwrappedRad = 0.0;
			_prevYawUnwrappedRad = 0.0;
			_yawRateFiltered = 0.0;

			_surgeFiltered = 0.0;
			_swayFiltered = 0.0;

			SurgeMs2 = 0.0;
			SwayMs2 = 0.0;
		}

		/// <summary>
		/// Update surge and sway estimates.
		/// </summary>
		/// <param name="speedForwardMs">Forward speed.</param>
		/// <param name="yawDegrees">Heading in degrees.</param>
		public void Update(double speedForwardMs, double yawDegrees)
		{
			DateTime now = DateTime.UtcNow;

			if (!_initialized)
			{
				_initialized = true;
				_lastTimeUtc = now;

				// bootstrap
				_vFiltered = speedForwardMs;
				_yawUnwrappedRad = DegToRad(NormalizeDeg360(yawDegrees));
				_prevYawUnwrappedRad = _yawUnwrappedRad;
				return;
			}

			double dt = (now - _lastTimeUtc).TotalSeconds;
			_lastTimeUtc = now;
			// Clamping to 2–100 ms avoids dividing by zero when two calls share a timestamp and
			// bounds the filter step after a long gap.
			dt = Clamp(dt, 0.002, 0.100);

			// 1) Surge: derivative of filtered forward speed
			_prevVFiltered = _vFiltered;
			_vFiltered = LowPass(_vFiltered, speedForwardMs, dt, _vTau);

			// Example: tau 0.2 and dt 0.02 give alpha ≈ 0.091, so a speed jump from 0 to 10 m/s
			// moves _vFiltered to about 0.91 and surgeRaw to about 45.5.
			double surgeRaw = (_vFiltered - _prevVFiltered) / dt;
			_surgeFiltered = LowPass(_surgeFiltered, surgeRaw, dt, _accelTau);

			// 2) Yaw: filter on the circle, then unwrap to keep the rate continuous
			double yawMeasuredRad = WrapPi(DegToRad(NormalizeDeg360(yawDegrees)));
			double yawFilteredRad = LowPassAngleRad(WrapPi(_yawUnwrappedRad), yawMeasuredRad, dt, _yawTau);

			_prevYawUnwrappedRad = _yawUnwrappedRad;
			// Example: previous 3.1 rad, filtered −3.1 rad; the wrapped difference is about 0.083,
			// so the unwrapped heading becomes about 3.183 and the yaw rate stays small.
			_yawUnwrappedRad = UnwrapAngleRad(_prevYawUnwrappedRad, yawFilteredRad);

			double yawRateRaw = (_yawUnwrappedRad - _prevYawUnwrappedRad) / dt;
			_yawRateFiltered = LowPass(_yawRateFiltered, yawRateRaw, dt, _yawRateTau);

			// 3) Sway: centripetal acceleration v * yaw rate
			double swayRaw = _vFiltered * _yawRateFiltered;
			_swayFiltered = LowPass(_swayFiltered, swayRaw, dt, _accelTau);

			SurgeMs2 = Clamp(_surgeFiltered, -50.0, 50.0);
			SwayMs2 = Clamp(_swayFiltered, -50.0, 50.0);
		}

		private static double DegToRad(double deg)
		{
			return deg * (Math.PI / 180.0);
		}

		private static double NormalizeDeg360(double deg)
		{
			deg %= 360.0;
			if (deg < 0.0) deg += 360.0;
			return deg;
		}

		private static double Clamp(double v, double min, double max)
		{
			if (v < min) return min;
			if (v > max) return max;
			return v;
		}

		private static double LowPass(double current, double target, double dt, double tau)
		{
			if (tau <= 0.0) return target;

			double alpha = dt / (tau + dt);
			return current + (target - current) * alpha;
		}

		private static double WrapPi(double angle)
		{
			// C# % keeps the dividend's sign, so negative results are shifted up by 2π before
			// recentring into [−π, π).
			angle = (angle + Math.PI) % (2.0 * Math.PI);
			if (angle < 0.0) angle += 2.0 * Math.PI;
			return angle - Math.PI;
		}

		private static double UnwrapAngleRad(double prevUnwrapped, double newWrapped)
		{
			double prevWrapped = WrapPi(prevUnwrapped);
			double delta = WrapPi(newWrapped - prevWrapped);
			return prevUnwrapped + delta;
		}

		private static double LowPassAngleRad(double currentWrapped, double targetWrapped, double dt, double tau)
		{
			double delta = WrapPi(targetWrapped - currentWrapped);
			double step = tau <= 0.0 ? delta : delta * (dt / (tau + dt));
			return WrapPi(currentWrapped + step);
		}
	}
}
