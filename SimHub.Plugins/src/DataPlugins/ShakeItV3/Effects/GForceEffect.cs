/*
 * Turns longitudinal G into an effect level for either acceleration or braking. The Acceleration
 * flag picks which one and also sets rear or front placement. Each call flips the sign for braking
 * and ratchets a learned peak, MaxG, upward. It publishes that peak to the G-force container, then
 * scales the signed G with the container's LowForce and a fixed or auto-derived upper bound.
 * ResetData clears the learned peak.
 */
using System;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
	public class GForceEffect : EffectBase
	{
		private double MaxG;

		public override GameReaderCommon.Enums.FFBPlacement Placement => Acceleration ? GameReaderCommon.Enums.FFBPlacement.Rear : GameReaderCommon.Enums.FFBPlacement.Front;

		public bool Acceleration { get; }

		public GForceEffect(bool acceleration, string name)
			: base(name, default(GameReaderCommon.Enums.FFBPlacement))
		{
			Acceleration = acceleration;
		}

		public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps)
		{
			return caps.Speed;
		}

		public override void ResetData()
		{
			MaxG = 0.0;
		}

		public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainer)
		{
			// The effect returns 0 and MaxG is left as is unless a game is live and unpaused,
			// outside menus, with data and a speed above 1 km/h in either direction.
			if (data.GameRunning && !data.GamePaused && !data.GameInMenu && data.NewData != null && Math.Abs(data.NewData.SpeedKmh) > 1.0)
			{
				double value = data.NewData.GlobalAccelerationG * (Acceleration ? 1 : (-1));
				if (value > MaxG)
				{
					// Because value already exceeds MaxG, this equals min(MaxG + 0.1, value), so
					// the peak climbs by at most 0.1 per call. For example, MaxG 0.5 with value
					// 1.2 gives 0.6, and with value 0.55 gives 0.55.
					MaxG = Math.Min(MaxG + 0.1, Math.Max(value, MaxG));
				}

				((GForceContainerBase)effectsContainer).CurrentAutoMaxG = MaxG;
				double upperBound = ((GForceContainerBase)effectsContainer).HighForce;
				if (((GForceContainerBase)effectsContainer).AutoMaxG)
				{
					// Example: LowForce 0, MaxG 1.5 and MaxGPercent 80 give max(2, 1.2) = 2, so
					// the automatic bound never comes within 2 of LowForce.
					upperBound = Math.Max(((GForceContainerBase)effectsContainer).LowForce + 2,
						MaxG * ((GForceContainerBase)effectsContainer).MaxGPercent / 100.0);
				}

				return ((double)((GForceContainerBase)effectsContainer).LowForce).Offset(upperBound,
					data.NewData.GlobalAccelerationG * (Acceleration ? 1 : (-1)), clamp: true);
			}

			return 0.0;
		}
	}
}
