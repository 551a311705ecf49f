using GameReaderCommon;
using System;
using System.Numerics;
using TaltaZa.Extensions;
using static GameReaderCommon.GeometryUtilities;

namespace NoLimits2Reader
{
    /// <summary>
    /// Maps the latest packet to the host's game data. Orientation and g-forces are recomputed from
    /// each sample in PreParseData.
    /// </summary>
    public class NoLimits2Manager : SimpleGameManagerBase<GetTelemetryPacket, NoLimits2Client>
    {
        private DateTime? reverseFix;
        private Random rand;

        protected override int GD_MaxGears()
        {
            return 0;
        }
        [NotAvailable]
        public override int GD_TurnIndicatorLeft()
        {
            return 0;
        }
        [NotAvailable]
        public override int GD_TurnIndicatorRight()
        {
            return 0;
        }
        public GameReaderCommon.GeometryUtilities.EulerAngle EuleurRotation { get; private set; }

        /// <summary>
        /// The port must match the one the simulator listens on.
        /// </summary>
        public NoLimits2Manager()
        {
            rand=new Random();
            datareader = new NoLimits2Client(15151);
        }

        public override void Exit()
        {
            datareader.Dispose();
        }

        protected override double GD_OrientationPitch()
        {
            return EuleurRotation.Pitch;
        }

        protected override double GD_OrientationRoll()
        {
            return EuleurRotation.Roll;
        }

        protected override double GD_OrientationYaw()
        {
            return EuleurRotation.Yaw;
        }

        protected override double? GD_AccelerationSway()
        {
            // 9.80665 converts g to m/s²: 0.5 g becomes about 4.90.
            return correctedGForce.X*9.80665;
        }

        protected override double? GD_AccelerationSurge()
        {
            return -correctedGForce.Z * 9.80665;
        }

        private Vector3 correctedGForce;

        protected override double? GD_AccelerationHeave()
        {
            // Subtracting 1 g removes gravity, so heave reads 0 when level and still. GForceY 1.5
            // gives -(0.5)·9.80665 ≈ -4.90.
            return -(correctedGForce.Y-1f)* 9.80665;
        }

        public override GetTelemetryPacket GetDataSample()
        {
            return new GetTelemetryPacket();
        }

        protected override double GD_SpeedKmh()
        {
            // 3.6 is the m/s to km/h factor: 20 becomes 72.
            return NewData.Raw.Speed * 3.6;
        }

        public override bool IsGameInRace()
        {
            // Bit 0 of StateFlags.
            return (NewData.Raw.StateFlags & (1 << 0)) > 0;
        }

        protected override GetTelemetryPacket GetNewRawData()
        {
            return datareader.LastData;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            // Bit 2 of StateFlags.
            return (NewData.Raw.StateFlags & (1 << 2)) > 0;
        }

        protected override bool IsGameRunning()
        {
            return datareader.Connected;
        }
        protected override void PreParseData()
        {
            // The body-to-world conversion, Z flip and YXZ order together fix the axis convention.
            // Pitch and roll are then negated, so changing any step changes the signs of the cues.
            var euleurAngle = AttitudeBuilder.FromQuaternion(new System.Numerics.Quaternion(NewData.Raw.RotationQuaternionX, NewData.Raw.RotationQuaternionY,
                NewData.Raw.RotationQuaternionZ, NewData.Raw.RotationQuaternionW))
                 .EnsureBodyToWorld(true)
                 .FlipAxes(1, 1, -1)
                 .ToEulerYXZAlt();
            EuleurRotation = new EulerAngle
            {
                Pitch = -euleurAngle.Pitch,
                Yaw = euleurAngle.Yaw,
                Roll = -euleurAngle.Roll
            };
            correctedGForce=new Vector3(NewData.Raw.GForceX, NewData.Raw.GForceY, NewData.Raw.GForceZ);
        }

        protected override GameReaderCommon.Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new GameReaderCommon.Feedback.FeedbackCapabilities
            {
                Yaw = true,
                Pitch = true,
                Roll = true,
                Speed = true,
                DirectSuspensionFeedback=true,
                Sway=true,
                Surge=true,
                Heave=true,
                LocalVelocity=false,
                UseGimbleLockSanitizer = true
            };
        }

        protected override GameReaderCommon.Feedback.FeedbackData GD_FeedbackData()
        {
            var retVal = new GameReaderCommon.Feedback.FeedbackData()
            {
                DefaultMaxSpeed = 50,                
            };
            // Deltas need a previous sample. Without one, all four suspension values keep their
            // defaults.
            if (data.HasOldAndNewData())
            {
                // Angle changes are multiplied by 100, so the ±2 window below covers a change of
                // ±0.02.
                var deltaRoll = GeometryUtilities.AnglesDifference(data.NewData.OrientationRoll,
                    data.OldData.OrientationRoll)*100;
                var deltaPitch = GeometryUtilities.AnglesDifference(data.NewData.OrientationPitch,
                    data.OldData.OrientationPitch)*100;
                // A fresh random factor each call makes the vibration vary from frame to frame.
                var extraWheelsLift = rand.NextDouble() * MathExtensions.Offset(0, 30, data.NewData.SpeedKmh, true);
                var petrub = 2;
                double valR = (MathExtensions.Offset(-petrub, petrub, deltaRoll, true) - 0.5) * 2;
                double valP = (MathExtensions.Offset(-petrub, petrub, deltaPitch, true) - 0.5) * 2;

                // Each factor is clamped to [0, 1]. With no roll or pitch change, each is min(1,
                // 1.25) = 1, so all four corners get extraWheelsLift. Corner signs: [0] −P +R, [1]
                // +P +R, [2] −P −R, [3] +P −R.
                retVal.DirectSuspensionFeedback[0] = Math.Max(0, Math.Min(1, 1.25 - valP)) * Math.Max(0, Math.Min(1, 1.25 + valR)) * extraWheelsLift;
                retVal.DirectSuspensionFeedback[1] = Math.Max(0, Math.Min(1, 1.25 + valP)) * Math.Max(0, Math.Min(1, 1.25 + valR)) * extraWheelsLift;
                retVal.DirectSuspensionFeedback[2] = Math.Max(0, Math.Min(1, 1.25 - valP)) * Math.Max(0, Math.Min(1, 1.25 - valR))* extraWheelsLift;
                retVal.DirectSuspensionFeedback[3] = Math.Max(0, Math.Min(1, 1.25 + valP)) * Math.Max(0, Math.Min(1, 1.25 - valR))* extraWheelsLift;                
            }
            return retVal;
        }
    }
}
