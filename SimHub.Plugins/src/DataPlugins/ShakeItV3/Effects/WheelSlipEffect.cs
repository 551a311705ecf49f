/*
 * Turns per-wheel telemetry into a slip or lock intensity for one wheel placement. GetEffectValue
 * first checks muting, then walks a fixed priority list of detection methods chosen from the
 * game's feedback capabilities and from whether the container is a lock container. The first match
 * records its label and calibration state through SetCalibrationState, then runs through
 * CheckSpeed, which skips it near standstill. Per-gear slip averages, the last gear change time
 * and the smoothing state in simpleLock01 persist across frames on each effect instance. Idle
 * clears only the gear averages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects.Helpers;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using TaltaZa.Extensions;
using static SimHub.Plugins.DataPlugins.ShakeItV3.Effects.Helpers.EffectHelper;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects;

public class WheelSlipEffect : EffectBase
{
	/// <summary>
	/// Estimates lock from wheel rotation alone by assuming a fixed tyre circumference. The static
	/// tuning values are shared by every instance; only the smoothed value is per instance.
	/// </summary>
	public class SimpleLock01
	{
		public static double DummyCircumferenceM = 2.05;

		public static double MinVehSpeedMps = 1.0;

		public static double FullLockAtRatio = 0.05;

		public static double smoothingRate = 0.25;

		private double oldValue;

		/// <summary>
		/// With a fitting circumference, a freely rolling wheel gives a speedRatio near 1. Lock
		/// rises linearly as the ratio falls from the adjusted zero-lock ratio to FullLockAtRatio.
		/// Example at sensibility 50 (ratio stays 0.6): a speedRatio of 0.325 gives (0.6 - 0.325) /
		/// 0.55 = 0.5, a ratio of 0.05 or less gives 1, and 0.6 or more gives 0.
		/// </summary>
		public double Compute(double wheelRps, double vehicleSpeedMps, double zeroLockAtRatio = 0.6, double sensibility = 50.0)
		{
			double adjustedZeroLockRatio = zeroLockAtRatio;
			// Sensibility 0 lowers the zero-lock ratio by 0.3 and 100 raises it by 0.3, so a
			// higher sensibility reports lock while wheel speed is still closer to vehicle speed.
			adjustedZeroLockRatio += MathExtensions.Map(sensibility, 0.0, 100.0, -0.3, 0.3);
			// Below 1 m/s the smoothing history is reset, so lock from before a stop is not
			// carried into the next start.
			if (vehicleSpeedMps < MinVehSpeedMps)
			{
				oldValue = 0.0;
				return 0.0;
			}
			double speedRatio = wheelRps * DummyCircumferenceM / Math.Max(1E-06, vehicleSpeedMps);
			// The floor keeps the divisor positive even when the adjusted ratio drops to 0.05 or
			// below.
			double lockRange = Math.Max(1E-06, adjustedZeroLockRatio - FullLockAtRatio);
			double lockAmount = (adjustedZeroLockRatio - speedRatio) / lockRange;
			lockAmount = MathExtensions.Clamp(lockAmount, 0.0, 1.0);
			// Exponential smoothing: a sustained full lock starting from zero reads 0.25, then
			// 0.4375, then about 0.578.
			oldValue = oldValue * (1.0 - smoothingRate) + lockAmount * smoothingRate;
			oldValue = MathExtensions.Clamp(oldValue, 0.0, 1.0);
			// Output fades in linearly up to 5.56 m/s; at 2.78 m/s it is halved.
			double speedFade = MathExtensions.Clamp(vehicleSpeedMps / 5.56, 0.0, 1.0);
			// Snapping small values to zero ends the smoothing tail instead of letting it decay
			// forever.
			if (oldValue < 0.01)
			{
				oldValue = 0.0;
			}
			return oldValue * speedFade;
		}
	}

	/// <summary>
	/// Learned baseline wheel-to-speed delta for each gear, used by GetWheelSpeedSlip; an entry is
	/// created the first time a gear is seen.
	/// </summary>
	private Dictionary<int, TimeMovingAverage> gearRatiosAverage = new Dictionary<int, TimeMovingAverage>();

	/// <summary>
	/// Starts at MinValue, so nothing is suppressed until GetRpmSpeedSlip sees a gear change.
	/// </summary>
	private DateTime lastGearchange = DateTime.MinValue;

	/// <summary>
	/// Per-effect instance, so each wheel keeps its own smoothing history.
	/// </summary>
	private SimpleLock01 simpleLock01 = new SimpleLock01();

	public override void Idle()
	{
		base.Idle();
		gearRatiosAverage.Clear();
	}

	public WheelSlipEffect(string name, FFBPlacement location)
		: base(name, location)
	{
	}

	/// <summary>
	/// Any of wheel slip, wheel RPS or wheel speed is enough. Without them, RPM and speed together
	/// are needed, and the test-only empty game family is always rejected.
	/// </summary>
	public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps)
	{
		if (!caps.WheelsSlip && !caps.WheelsRPS && !caps.WheelsSpeed)
		{
			if (caps.GameFamily != GameFamily.kTEST_ONLY_EMPTY)
			{
				if (caps.RPM)
				{
					return caps.Speed;
				}
				return false;
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Below 1 in absolute ground speed (or SpeedKmh when ground speed is null), the provider is
	/// not invoked at all, so its metrics, gear averages and smoothing state are left untouched for
	/// that frame.
	/// </summary>
	public double CheckSpeed(GameData data, Func<double> valueProvider)
	{
		if (Math.Abs(data.NewData.FeedbackData.GroundSpeed ?? data.NewData.SpeedKmh) > 1.0)
		{
			return valueProvider();
		}
		return 0.0;
	}

	/// <summary>
	/// Branch order sets priority. Precalibrated slip wins for slip containers, while lock
	/// containers try the dummy-radius method, then wheel speed. If no branch matches, the result
	/// is 0 and the calibration label is left as it was.
	/// </summary>
	public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainer)
	{
		if (IsMuted(data, effectsContainer))
		{
			return 0.0;
		}
		if (data?.GameRunning == true && data.OldData != null && data.NewData != null && calibratedFeedback != null)
		{
			IWheelsSlipContainer c = effectsContainer as IWheelsSlipContainer;
			// IsAllowed can veto the output of every branch except the dummy-radius one, which
			// clears this flag.
			bool forceZero = !c.IsAllowed(data, calibratedFeedback.FeedbackCapabilities) || IsMuted(data, effectsContainer);
			double value = 0.0;
			// HasValue is checked here, so GetDirectSlip can read SlipScale.Value.
			if (!c.IsLock && calibratedFeedback.FeedbackCapabilities.WheelSlipCalibrationProvider?.SlipScale.HasValue == true)
			{
				SetCalibrationState(effectsContainer, "Precalibrated slip");
				value = CheckSpeed(data, () => GetDirectSlip(data, effectsContainer, c, calibratedFeedback));
			}
			else if (c.IsLock && calibratedFeedback.FeedbackCapabilities.DetectLockFromWheelsRPSAndDummyRadius)
			{
				SetCalibrationState(effectsContainer, "RPSandDummyRadius");
				value = CheckSpeed(data, () => LockFromWheelsRPSAndDummyRadius(data, effectsContainer, c, calibratedFeedback));
				forceZero = false;
			}
			else if (c.IsLock && calibratedFeedback.FeedbackCapabilities.DetectLockFromWheelsSpeed)
			{
				SetCalibrationState(effectsContainer, "WheelSpeedLock");
				value = CheckSpeed(data, () => GetLockFromWheelSpeed(data, effectsContainer, c, calibratedFeedback));
			}
			else if (calibratedFeedback.FeedbackCapabilities.WheelSlipUseSimpleBraking)
			{
				SetCalibrationState(effectsContainer, "Braking vs speed");
				value = CheckSpeed(data, () => GetSimpleBraking(data, effectsContainer, c));
			}
			else if (c.IsLock && calibratedFeedback.FeedbackCapabilities.WheelsRPS)
			{
				// Placement indexes below 2 select the front calibration set.
				bool isFront = PlacementToIndex(Placement) < 2;
				ICalibrationData calibrationData = calibratedFeedback.CalibrationDataProvider.GetRPSToSpeedCalibration(data, isFront);
				SetCalibrationState(effectsContainer, "RPS", calibrationData);
				value = CheckSpeed(data, () => GetRpsLock(data, calibratedFeedback, effectsContainer, c));
			}
			else if (calibratedFeedback.FeedbackCapabilities.WheelsSlipDirectMode)
			{
				// Only the label is set; value stays 0 in this mode.
				SetCalibrationState(effectsContainer, "Direct slip feedback");
			}
			else if (calibratedFeedback.FeedbackCapabilities.WheelsSlip)
			{
				bool isFront = PlacementToIndex(Placement) < 2;
				ICalibrationData calibrationData = calibratedFeedback.CalibrationDataProvider.GetSlipCalibration(data, isFront);
				SetCalibrationState(effectsContainer, "Slip data", calibrationData);
				value = CheckSpeed(data, () => GetSlipFeedback(data, calibratedFeedback, effectsContainer));
			}
			else if (calibratedFeedback.FeedbackCapabilities.WheelsSpeed)
			{
				SetCalibrationState(effectsContainer, "Wheels speed");
				value = CheckSpeed(data, () => GetWheelSpeedSlip(data, calibratedFeedback, effectsContainer, c));
			}
			else if (calibratedFeedback.FeedbackCapabilities.Speed && calibratedFeedback.FeedbackCapabilities.RPM)
			{
				IWheelsSlipContainer wheelsSlipContainer = effectsContainer as IWheelsSlipContainer;
				if (wheelsSlipContainer != null && wheelsSlipContainer.UseLegacyIracingAlgorythm)
				{
					SetCalibrationState(effectsContainer, "RPM vs Speed (legacy)");
					value = CheckSpeed(data, () => GetRpmSpeedSlipLegacy(data, calibratedFeedback, effectsContainer));
				}
				else
				{
					SetCalibrationState(effectsContainer, "RPM vs Speed");
					value = CheckSpeed(data, () => GetRpmSpeedSlip(data, calibratedFeedback, effectsContainer));
				}
			}
			if (forceZero)
			{
				value = 0.0;
			}
			return value;
		}
		return 0.0;
	}

	private double LockFromWheelsRPSAndDummyRadius(GameData data, EffectsContainerBase effectsContainer, IWheelsSlipContainer c, CalibratedFeedbackData calibratedFeedback)
	{
		// Absolute RPS is used, so reverse rotation still counts as rolling. The zero-lock ratio
		// is fixed at 0.6, and the container's LockSensibility shifts it.
		double lockAmount = simpleLock01.Compute(Math.Abs(calibratedFeedback.Data.WheelRPS[PlacementToIndex(Placement)]), calibratedFeedback.Data.LocalVelocity.SpeedMPS(), 0.6, (c as WheelsLockContainer).LockSensibility);
		AddOrUpdateMetric(Placement, "CarMPS", calibratedFeedback.Data.LocalVelocity.SpeedMPS().ToString("0.000"));
		AddOrUpdateMetric(Placement, "RPS", calibratedFeedback.Data.WheelRPS[PlacementToIndex(Placement)].ToString("0.000"));
		AddOrUpdateMetric(Placement, "Result", lockAmount.ToString("0.000"));
		return lockAmount;
	}

	private double GetLockFromWheelSpeed(GameData data, EffectsContainerBase effectsContainer, IWheelsSlipContainer c, CalibratedFeedbackData calibratedFeedback)
	{
		double wheelSpeed = calibratedFeedback.Data.WheelSpeed[PlacementToIndex(Placement)];
		double groundSpeed = calibratedFeedback.Data.GroundSpeed ?? calibratedFeedback.Data.Speed;
		AddOrUpdateMetric(Placement, "WheelSpeed", wheelSpeed.ToString("0.000"));
		AddOrUpdateMetric(Placement, "GroundSpeed", groundSpeed.ToString("0.000"));
		if (groundSpeed > 1.0)
		{
			// Wheel speed is scaled by 1.2, so a freely rolling wheel gives 1 - 1.2 = -0.2. Delta
			// turns positive only when the wheel drops below about 83% of ground speed. Example:
			// wheel 50, ground 100 gives 0.4 before the speed weighting over 0..30.
			double delta = (1.0 - wheelSpeed * 1.2 / groundSpeed) * MathExtensions.Offset(0.0, 30.0, groundSpeed);
			AddOrUpdateMetric(Placement, "Delta", delta.ToString("0.000"));
			return MathExtensions.Offset(0.0, 1.0, delta);
		}
		return 0.0;
	}

	private double GetDirectSlip(GameData data, EffectsContainerBase effectsContainer, IWheelsSlipContainer c, CalibratedFeedbackData calibratedFeedback)
	{
		double slip = calibratedFeedback.Data.WheelSlip[PlacementToIndex(Placement)];
		AddOrUpdateMetric(Placement, "SlipValue", slip.ToString("0.000"));
		// The absolute slip is placed within the game's precalibrated 0..SlipScale range.
		return MathExtensions.Offset(0.0, calibratedFeedback.FeedbackCapabilities.WheelSlipCalibrationProvider.SlipScale.Value, Math.Abs(slip));
	}

	private double GetRpmSpeedSlip(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainer)
	{
		// Both frames need speed above 1 and positive RPM, which also keeps the divisions by Rpms
		// away from zero.
		if (data.NewData.SpeedKmh > 1.0 && data.NewData.Rpms > 0.0 && data.OldData.SpeedKmh > 1.0 && data.OldData.Rpms > 0.0)
		{
			if (data.OldData.Gear != data.NewData.Gear)
			{
				lastGearchange = DateTime.UtcNow;
			}
			// For 500 ms after a gear change the ratio jump is expected, so no slip is reported.
			if ((DateTime.UtcNow - lastGearchange).TotalMilliseconds < 500.0)
			{
				return 0.0;
			}
			double slip = 0.0;
			if (data.NewData.Gear != "N")
			{
				// With the same gear and grip, speed per RPM stays constant between frames, so its
				// change marks wheelspin or lock. Example: 100 at 5000 rpm (0.02) then 100 at 5200
				// rpm (about 0.01923) differ by about 0.00077, which times 4000 gives about 3.08
				// before pedal weighting.
				double speedPerRpmChange = Math.Abs((data.OldData?.FeedbackData?.GroundSpeed ?? data.OldData.SpeedKmh) / data.OldData.Rpms - (calibratedFeedback.Data.GroundSpeed ?? data.NewData.SpeedKmh) / data.NewData.Rpms);
				// Braking above 20 takes precedence over throttle. With neither pedal condition
				// met, slip stays 0.
				if (data.NewData.Brake > 20.0)
				{
					slip = speedPerRpmChange * 4000.0 * MathExtensions.Offset(55.0, 90.0, data.NewData.Brake);
					AddOrUpdateMetric(Placement, "BrakeRatio", slip.ToString("0.000"));
				}
				else if (data.NewData.Throttle > 40.0 && data.NewData.Clutch < 5.0)
				{
					slip = speedPerRpmChange * 4000.0 * MathExtensions.Offset(70.0, 100.0, data.NewData.Throttle);
					AddOrUpdateMetric(Placement, "ThrottleRatio", slip.ToString("0.000"));
				}
				return slip;
			}
		}
		return 0.0;
	}

	private double GetRpmSpeedSlipLegacy(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainer)
	{
		// Unlike GetRpmSpeedSlip, a gear change between frames simply yields 0 for that frame,
		// with no hold-off window.
		if (data.NewData.SpeedKmh > 1.0 && data.NewData.Rpms > 0.0 && data.OldData.SpeedKmh > 1.0 && data.OldData.Rpms > 0.0 && data.OldData.Gear == data.NewData.Gear)
		{
			double lateralVelocity = 0.0;
			double slip = 0.0;
			lateralVelocity = -(calibratedFeedback.Data.LocalVelocity?.Lateral ?? 0.0);
			// A base slip comes from sideways velocity between 0.5 and 2. It is halved on the
			// wheel side selected by index parity and the sign of lateral velocity.
			slip = MathExtensions.Offset(0.5, 2.0, Math.Abs(lateralVelocity));
			int side = PlacementToIndex(Placement) % 2;
			if (lateralVelocity < 0.0 && side == 0)
			{
				slip *= 0.5;
			}
			else if (lateralVelocity > 0.0 && side == 1)
			{
				slip *= 0.5;
			}
			if (data.NewData.Gear != "N")
			{
				if (data.NewData.Brake > 20.0)
				{
					// Both terms use the current speed, so only the RPM change between frames
					// drives the braking value, which is then compared against the lateral value.
					return Math.Max(slip, Math.Abs((calibratedFeedback.Data.GroundSpeed ?? data.NewData.SpeedKmh) / data.OldData.Rpms - (calibratedFeedback.Data.GroundSpeed ?? data.NewData.SpeedKmh) / data.NewData.Rpms) * 4000.0 * MathExtensions.Offset(55.0, 90.0, data.NewData.Brake));
				}
				if (data.NewData.Throttle > 40.0 && data.NewData.Clutch < 5.0)
				{
					// The Max with 0 counts only frames where RPM fell from the old frame to the
					// new one.
					return Math.Max(slip, Math.Max(0.0, (calibratedFeedback.Data.GroundSpeed ?? data.NewData.SpeedKmh) / data.NewData.Rpms - (calibratedFeedback.Data.GroundSpeed ?? data.NewData.SpeedKmh) / data.OldData.Rpms) * 4000.0 * MathExtensions.Offset(70.0, 100.0, data.NewData.Throttle));
				}
			}
			return slip;
		}
		return 0.0;
	}

	private double GetWheelSpeedSlip(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainer, IWheelsSlipContainer c)
	{
		FeedbackData feedback = calibratedFeedback.Data;
		int wheelIndex = PlacementToIndex(Placement);
		int oppositeWheelIndex = PlacementToIndex(OppositeSide(Placement));
		// Deltas are read for this wheel and its opposite side; the larger one feeds the baseline
		// learning.
		double wheelToSpeedDelta = CalibrationDataProvider.GetWheelToSpeedDelta(data, wheelIndex);
		double oppositeWheelToSpeedDelta = CalibrationDataProvider.GetWheelToSpeedDelta(data, oppositeWheelIndex);
		// Effectively a sample-limited average: the time window is huge, so up to 1500 samples per
		// gear are kept.
		TimeMovingAverage gearAverage = gearRatiosAverage.GetOrAdd(calibratedFeedback.Data.Gear, () => new TimeMovingAverage
		{
			MaxSamples = 1500.0,
			MaxTimeMs = 2000000000.0
		});
		AddOrUpdateMetric(Placement, "delta", wheelToSpeedDelta.ToString("0.000"));
		double lowBound = 0.02;
		double highBound = 0.15;
		double maxDelta = Math.Max(wheelToSpeedDelta, oppositeWheelToSpeedDelta);
		// Learning only happens in steady driving: no brake, clutch nearly released, some
		// throttle, little yaw, ground speed above 10 and a small positive delta. A null
		// GroundSpeed fails the comparison, so no samples are taken.
		if (feedback.Brake <= 0.1 && feedback.Clutch <= 10.0 && feedback.GroundSpeed > 10.0 && feedback.OrientationYawChangePerSecond < 1.5 && maxDelta < 0.3 && maxDelta > 0.0 && feedback.Throttle > 10.0)
		{
			gearAverage.Enqueue(maxDelta);
			AddOrUpdateMetric(Placement, "DeltaLow" + feedback.Gear, gearAverage.CurrentAverage.ToString("0.000"));
		}
		AddOrUpdateMetric(Placement, "Delta", wheelToSpeedDelta.ToString("0.000"));
		GameCalibration gameCalibration = calibratedFeedback.CalibrationDataProvider.GetGameCalibration();
		if (gameCalibration != null)
		{
			// The defaults 0.02 and 0.15 apply only when no game calibration exists.
			lowBound = (c.IsLock ? gameCalibration.WheelSpeedDeltaLowLockbound : gameCalibration.WheelSpeedDeltaLowbound);
			highBound = gameCalibration.WheelSpeedDeltaHighbound;
		}
		// Airborne wheels spin freely, so their delta is ignored.
		if (feedback.IsFlying > 0)
		{
			return 0.0;
		}
		// A positive delta without real braking is treated as wheelspin, which lock containers
		// never report.
		if (feedback.Brake < 10.0 && wheelToSpeedDelta > 0.0)
		{
			if (c.IsLock)
			{
				return 0.0;
			}
			// After more than 10 samples, the learned baseline plus 10% replaces the calibrated
			// low bound, so normal per-gear deviation does not read as slip.
			if (gearAverage.Count > 10)
			{
				lowBound = gearAverage.CurrentAverage * 1.1;
			}
			highBound = gameCalibration?.WheelSpeedDeltaHighbound ?? 0.6;
			AddOrUpdateMetric(Placement, "PositiveLowBound", lowBound.ToString("0.000"));
			AddOrUpdateMetric(Placement, "PositiveHighBound", highBound.ToString("0.000"));
		}
		else
		{
			// Braking or a non-positive delta uses fixed bands that ignore calibration, with a
			// higher threshold for lock.
			lowBound = 0.2;
			highBound = 1.0;
			if (c.IsLock)
			{
				lowBound = 0.4;
				highBound = 1.0;
			}
			AddOrUpdateMetric(Placement, "NegativeLowBound", lowBound.ToString("0.000"));
			AddOrUpdateMetric(Placement, "NegativeHighBound", highBound.ToString("0.000"));
		}
		// The sign only chose the band above; the magnitude is what gets scaled.
		wheelToSpeedDelta = Math.Abs(wheelToSpeedDelta);
		return MathExtensions.Offset(lowBound, highBound, wheelToSpeedDelta);
	}

	private double GetSlipFeedback(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainer)
	{
		ICalibrationData slipCalibration = calibratedFeedback.CalibrationDataProvider.GetSlipCalibration(data, PlacementToIndex(Placement) < 2);
		// Slip is scaled between the 15th and 99th percentile of observed slip. If they are equal
		// (no spread yet), the result is 0.
		double lowPercentile = slipCalibration.GetPercentile(15.0);
		double highPercentile = slipCalibration.GetPercentile(99.0);
		if (lowPercentile != highPercentile)
		{
			double brakingSpread = 0.0;
			if (data.NewData.Brake > 20.0 && calibratedFeedback.FeedbackCapabilities.WheelsRPS)
			{
				double[] wheelRPS = calibratedFeedback.Data.WheelRPS;
				// While braking, the gap between the fastest and slowest wheel RPS adds a
				// lock-like term. Example: 30 and 15 give (15 / 30)^2 = 0.25.
				brakingSpread = Math.Pow((wheelRPS.Max((double i) => Math.Abs(i)) - wheelRPS.Min((double i) => Math.Abs(i))) / 30.0, 2.0);
			}
			return Math.Max(brakingSpread, MathExtensions.Offset(lowPercentile, highPercentile, Math.Abs(calibratedFeedback.Data.WheelSlip[PlacementToIndex(Placement)])));
		}
		return 0.0;
	}

	private static bool IsMuted(GameData data, EffectsContainerBase effectsContainer)
	{
		bool result = false;
		// Muting applies only to a WheelsSlipContainer with the option enabled. It holds while any
		// lock effect in the same profile produced output within 100 ms of this frame.
		if (effectsContainer is WheelsSlipContainer { MuteWhenLockEffectIsActive: not false } wheelsSlipContainer && wheelsSlipContainer.ParentProfile.GetAllContainers().OfType<WheelsLockContainer>().Any((WheelsLockContainer i) => i.Effects.Any((EffectBase j) => (data.FrameTime - j.LastOutputActivity).TotalMilliseconds < 100.0)))
		{
			result = true;
		}
		return result;
	}

	private double GetSimpleBraking(GameData data, EffectsContainerBase effectsContainer, IWheelsSlipContainer c)
	{
		// Product of brake (full at 60) and speed (full at 30). Example: brake 30 and speed 15
		// give 0.5 * 0.5 = 0.25.
		double value = data.NewData.Brake.Clamp(0.0, 60.0) / 60.0 * data.NewData.SpeedKmh.Clamp(0.0, 30.0) / 30.0;
		if (c.IsLock)
		{
			// For lock, sensibility 0 puts the threshold at 0.95 and 100 at 0.05; the remainder
			// above the threshold is rescaled to 0..1. Example: threshold 0.5 and value 0.75 give
			// 0.5.
			double threshold = (c as WheelsLockContainer).LockSensibility.Map(0.0, 100.0, 95.0, 5.0) / 100.0;
			value = (value - threshold).Clamp(0.0, 1.0 - threshold) / (1.0 - threshold);
		}
		return value;
	}

	private double GetRpsLock(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainer, IWheelsSlipContainer c)
	{
		ICalibrationData rpsToSpeedCalibration = calibratedFeedback.CalibrationDataProvider.GetRPSToSpeedCalibration(data, PlacementToIndex(Placement) < 2);
		// Only evaluated while decelerating, since the new speed must be below the old one.
		if (Math.Abs(data.NewData.SpeedKmh) > 1.0 && calibratedFeedback.FeedbackCapabilities.WheelsRPS && data.NewData.SpeedKmh < data.OldData.SpeedKmh)
		{
			double rpsPerKmh = calibratedFeedback.Data.WheelRPS[PlacementToIndex(Placement)] / data.NewData.SpeedKmh;
			double? average = rpsToSpeedCalibration.GetAverage();
			double lockSensibility = (c as WheelsLockContainer).LockSensibility;
			// Lower sensibility puts the lock percentage needed to start output higher: 90 at 0,
			// 50 at 50, 5 at 100.
			double lowBound = lockSensibility.Map(0.0, 50.0, 100.0, 90.0, 50.0, 5.0);
			// Example at sensibility 50: 50 + 50 - 20 gives 80, so output spans 50% to 80% lock.
			double highBound = Math.Min(lowBound + 50.0 - 40.0 * lockSensibility / 100.0, 100.0);
			if (average.HasValue)
			{
				if (average.GetValueOrDefault() > 0.0 && average.HasValue && Math.Abs(rpsPerKmh) < average)
				{
					// Lock percentage is how far RPS per km/h falls below the calibrated average;
					// half the average gives 50%. The result is weighted by speed over 0..20.
					return MathExtensions.Offset(lowBound, highBound, (1.0 - Math.Abs(rpsPerKmh / average.Value)) * 100.0) * MathExtensions.Offset(0.0, 20.0, Math.Abs(data.NewData.SpeedKmh));
				}
			}
		}
		return 0.0;
	}

	/// <summary>
	/// Stores the algorithm label. With calibration data it mirrors that data's readiness and
	/// completion. Without it, only Calibrating is reset and the previous completion value stays.
	/// </summary>
	private void SetCalibrationState(EffectsContainerBase effectsContainer, string algorythm, ICalibrationData calibrationData = null)
	{
		Algorythm = algorythm;
		if (calibrationData != null)
		{
			effectsContainer.Calibrating = !calibrationData.IsReady;
			effectsContainer.CalibrationCompletion = calibrationData.Completion;
		}
		else
		{
			effectsContainer.Calibrating = false;
		}
	}
}
