/*
 * Reads samples from a per-port reader and maps each host output directly from the latest sample,
 * flipping the sign of sway, surge, pitch, roll and pitch rate. The only derived output is
 * suspension vibration, built in GD_FeedbackData from the sample's vibration intensity weighted by
 * roll velocity. PreParseData does nothing, so outputs carry nothing over from one sample to the
 * next. Race state comes from the ride index.
 */
using System;

using GameReaderCommon;
using GameReaderCommon.Feedback;

using GSIReader.EpicRollerCoasters.Models;

using TaltaZa.Extensions;

namespace GSIReader.EpicRollerCoasters
{
    /// <summary>
    /// Roller-coaster values arrive already in host units, so most outputs pass straight through
    /// with sign flips.
    /// </summary>
    public class EpicRollerCoastersManager : GameReaderCommon.SimpleGameManagerBase<EpicRollerCoastersTelemetry, EpicRollerCoastersReader>, IUDPGame
    {
        /// <summary>
        /// Returns a new reader for the given port as an IDisposable.
        /// </summary>
        public IDisposable GetNewReader(int port)
        {
            return new EpicRollerCoastersReader(port);
        }
        
        protected override double GD_SpeedKmh()
        {
            // Speed is treated as m/s; 3.6 converts it to km/h.
            return NewData.Raw.speed*3.6;
        }

        /// <summary>
        /// Sway and surge are negated while heave passes through unchanged, so a raw sway of 1.5 is
        /// reported as -1.5.
        /// </summary>
        protected override double? GD_AccelerationSway()
        {
            return -NewData.Raw.sway;
        }

        protected override double? GD_AccelerationSurge()
        {
            return -NewData.Raw.surge;
        }

        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.heave;
        }

        /// <summary>
        /// SuspensionVelocity is enabled because GD_FeedbackData fills the four suspension slots;
        /// RPM, gear and wheel outputs are disabled, which matches GD_Rpms returning 0.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities
            {
                Brake = false,
                Gear = false,
                GearGrinding = false,
                RPM = false,
                WheelsRumble = false,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSlip = false,
                WheelsRPS = false,
                WheelsSpeed = false,
                Yaw = true,
                Pitch = true,
                Roll = true,
                Sway = true,
                Surge = true,
                Heave = true,
                LocalVelocity = true,
                PitchChangeVelocity = true,
                RollChangeVelocity = true,
                YawChangeVelocity = true,
            };
        }

        protected override double GD_Rpms()
        {
            return 0;
        }

        /// <summary>
        /// This is a fixed constant; RPM is always reported as 0 and disabled in the capabilities.
        /// </summary>
        protected override double GD_MaxRpm()
        {
            return 1000;
        }

        /// <summary>
        /// Angular rates pass through without unit conversion. Only pitch is negated, which matches
        /// the sign flip on pitch orientation.
        /// </summary>
        protected override double? GD_PitchChangeVelocity()
        {
            return -NewData.Raw.pitchVel;
        }

        protected override double? GD_RollChangeVelocity()
        {
            return NewData.Raw.rollVel;
        }

        protected override double? GD_YawChangeVelocity()
        {
            return NewData.Raw.yawVel;
        }

        protected override double? GD_GroundSpeedKmH() {
            return NewData.Raw.speed*3.6;
        }
        /// <summary>
        /// The suspension slots are written only while the game runs and both an old and a new
        /// sample exist; otherwise they keep the defaults of a new FeedbackData.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            var hasBothSamples = data.GameRunning && data.GameOldData != null && data.GameNewData != null;

            var feedbackData = new FeedbackData()
            {
                DefaultMaxSpeed = 200,
            };

            if (hasBothSamples)
            {
                // Roll velocity from 0 to ±0.2 scales vibration from half to full strength on one
                // side, clamped; rolling one way boosts indices 0 and 2, the other way boosts
                // indices 1 and 3.
                var fullStrengthRollVelocity = 0.2;
                // With rollVel -0.1 and vibrationIntensity 2, the mapping gives 0.75, so indices 0
                // and 2 get 1.5. Indices 1 and 3 clamp to 0.5 and get 1.0. At rollVel 0 all four
                // slots get half the intensity.
                feedbackData.SuspensionVelocity[0] = NewData.Raw.vibrationIntensity * MathExtensions.Map(NewData.Raw.rollVel, 0, -fullStrengthRollVelocity, 0.5, 1, true);
                feedbackData.SuspensionVelocity[2] = NewData.Raw.vibrationIntensity * MathExtensions.Map(NewData.Raw.rollVel, 0, -fullStrengthRollVelocity, 0.5, 1, true);

                feedbackData.SuspensionVelocity[1] = NewData.Raw.vibrationIntensity * MathExtensions.Map(NewData.Raw.rollVel, 0, fullStrengthRollVelocity, 0.5, 1, true);
                feedbackData.SuspensionVelocity[3] = NewData.Raw.vibrationIntensity * MathExtensions.Map(NewData.Raw.rollVel, 0, fullStrengthRollVelocity, 0.5, 1, true);

                // SuspensionVelocityMs receives exactly the same values as SuspensionVelocity, so
                // both outputs carry the same vibration.
                feedbackData.SuspensionVelocityMs[0] = NewData.Raw.vibrationIntensity * MathExtensions.Map(NewData.Raw.rollVel, 0, -fullStrengthRollVelocity, 0.5, 1, true);
                feedbackData.SuspensionVelocityMs[2] = NewData.Raw.vibrationIntensity * MathExtensions.Map(NewData.Raw.rollVel, 0, -fullStrengthRollVelocity, 0.5, 1, true);

                feedbackData.SuspensionVelocityMs[1] = NewData.Raw.vibrationIntensity * MathExtensions.Map(NewData.Raw.rollVel, 0, fullStrengthRollVelocity, 0.5, 1, true);
                feedbackData.SuspensionVelocityMs[3] = NewData.Raw.vibrationIntensity * MathExtensions.Map(NewData.Raw.rollVel, 0, fullStrengthRollVelocity, 0.5, 1, true);

            }

            return feedbackData;
        }
        public EpicRollerCoastersManager()
        {
        }

        /// <summary>
        /// The null-conditional call means Exit does nothing when no reader was ever created.
        /// </summary>
        public override void Exit()
        {
            datareader?.Dispose();
        }

        /// <summary>
        /// Orientation gets no radian-to-degree conversion. Pitch and roll are negated and yaw
        /// passes through.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
            return -NewData.Raw.pitch;
        }

        protected override double GD_OrientationRoll()
        {
            return -NewData.Raw.roll;
        }

        protected override double GD_OrientationYaw()
        {
            return NewData.Raw.yaw;
        }

        /// <summary>
        /// Returns an empty telemetry instance.
        /// </summary>
        public override EpicRollerCoastersTelemetry GetDataSample()
        {
            return new EpicRollerCoastersTelemetry();
        }

        public override bool IsGameInRace()
        {
            // Ride indexes 0 and 20 are not counted as a ride in progress.
            return datareader.LatestData.rideIndex!= 0 && datareader.LatestData.rideIndex != 20;
        }

        /// <summary>
        /// This returns the reader's most recent sample. IsGameInRace reads the same LatestData
        /// directly, not through NewData.
        /// </summary>
        protected override EpicRollerCoastersTelemetry GetNewRawData()
        {
            return datareader.LatestData;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        /// <summary>
        /// Pause and running state are taken straight from the reader's flags.
        /// </summary>
        protected override bool IsGamePaused()
        {
            return datareader.IsPaused;
        }

        protected override bool IsGameRunning()
        {
            return datareader.IsRunning;
        }

        /// <summary>
        /// Nothing is derived before parsing, because every output reads the raw sample directly.
        /// </summary>
        protected override void PreParseData()
        {
        }
    }
}
