/*
 * Adapts the coaster telemetry from NoLimits2Client to the game-reader base class: each raw sample
 * is the client's LastData, and the GD_ overrides map its fields to speed, orientation,
 * acceleration and motion feedback. PreParseData converts the rotation quaternion into Y-up Euler
 * angles in degrees. It also removes gravity from the reported G-force vector, and it stores both
 * results in fields that the orientation and acceleration overrides read. GD_FeedbackData turns
 * frame-to-frame roll and pitch changes into four suspension values, scaled by a random factor
 * tied to speed.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;
using System.Linq;
using TaltaZa.Extensions;

namespace NoLimits2Reader
{
    public class NoLimits2Manager : SimpleGameManagerBase<GetTelemetryPacket, NoLimits2Client>
    {
        private DateTime? reverseFix;
        /// <summary>
        /// Gravity-free G-force in the coaster's local axes, in g. PreParseData sets it, and the
        /// acceleration overrides scale it to m/s².
        /// </summary>
        private System.Numerics.Vector3 correctedGForce;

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

        /// <summary>
        /// Euler angles in degrees derived in PreParseData; Yaw and Roll have their sign flipped
        /// relative to the Quaternion2 results.
        /// </summary>
        public GeometryUtilities.EulerAngle EuleurRotation { get; private set; }

        private Random rand = new Random();

        public NoLimits2Manager() : base()
        {
          // Creating the client starts its background polling immediately.
          datareader = new NoLimits2Client();
        }


        public override void Exit()
        {
            // Sets the client's Exit flag; its loops end at their next check.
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
            // 9.80665 m/s² per g converts g to m/s², so 0.5 g becomes 4.903 m/s².
            return correctedGForce.X  * 9.80665;
        }

        protected override double? GD_AccelerationSurge()
        {
            // Z is negated, so surge has the opposite sign of the local Z axis.
            return correctedGForce.Z  * -9.80665;
        }

        protected override double? GD_AccelerationHeave()
        {
            return correctedGForce.Y  * 9.80665;
        }


        public override GetTelemetryPacket GetDataSample()
        {
            return new GetTelemetryPacket();
        }

        protected override double GD_SpeedKmh()
        {
            // 3.6 converts m/s to km/h, so 20 m/s gives 72 km/h.
            return NewData.Raw.Speed * 3.6;
        }

        public override bool IsGameInRace()
        {
            // Bit value 1 of StateFlags decides in-race. For example, flags 5 give both in-race
            // and paused, since 5 & 1 = 1 and 5 & 4 = 4.
            return (NewData.Raw.StateFlags & 1) > 0; ;
        }
        protected override GetTelemetryPacket GetNewRawData()
        {
            // Returns the packet last stored by the polling task. Until the first one arrives,
            // this is the default struct with every field zero.
            return datareader.LastData;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            return (NewData.Raw.StateFlags & 4) > 0;
        }

        protected override bool IsGameRunning()
        {
            // Running follows the client's connection state, so it is false between a dropped
            // session and the next successful connect.
            return datareader.Connected;
        }

        protected override void PreParseData()
        {
            var rotation = GeometryUtilities.ToEulerAngle(NewData.Raw.RotationQuaternionX, NewData.Raw.RotationQuaternionY, NewData.Raw.RotationQuaternionZ, NewData.Raw.RotationQuaternionW, z_isDown: false);
            var quaternion = new Quaternion2()
            {
                x = NewData.Raw.RotationQuaternionX,
                y = NewData.Raw.RotationQuaternionY,
                z = NewData.Raw.RotationQuaternionZ,
                w = NewData.Raw.RotationQuaternionW,
            }; ;
            // For the identity quaternion (0, 0, 0, 1), all three angles come out as 0.
            EuleurRotation = new GeometryUtilities.EulerAngle()
            {
                Pitch = GeometryUtilities.RadianToDegree(quaternion.toPitchFromYUp()),
                Yaw = -GeometryUtilities.RadianToDegree(quaternion.toYawFromYUp()),
                Roll = -GeometryUtilities.RadianToDegree(quaternion.toRollFromYUp()),
                
            };

            var gForce = new System.Numerics.Vector3(NewData.Raw.GForceX, NewData.Raw.GForceY, NewData.Raw.GForceZ);

            // Yaw is negated back and offset by 90 degrees before the frame change; a yaw of 30
            // gives 60.
            var angleFix = (float)(-EuleurRotation.Yaw) + 90f;
            float pitch = (float)EuleurRotation.Pitch;
            float roll = (float)EuleurRotation.Roll;

            // Rotates the measured vector into the world frame, takes 1 g off the vertical Y axis
            // and rotates it back, leaving the acceleration from motion. Example: level and at
            // rest, a reading of (0, 1, 0) stays (0, 1, 0) under the yaw-only rotation. It becomes
            // (0, 0, 0) after the subtraction, so heave reports zero.
            var worldGforce = LocalToWorld(gForce, angleFix, pitch, roll);
            worldGforce.Y -= 1;
            var correctedGforce = WorldToLocal(worldGforce, angleFix, pitch, roll);



            this.correctedGForce = correctedGforce;
        }
        /// <summary>
        /// Converts degrees to radians and builds roll × pitch × yaw. System.Numerics multiplies
        /// row vectors, so Transform applies roll first, then pitch, then yaw.
        /// </summary>
        public static System.Numerics.Vector3 LocalToWorld(System.Numerics.Vector3 localVector, float yaw, float pitch, float roll)
        {
            float ry = (float)(Math.PI * yaw / 180.0);
            float rp = (float)(Math.PI * pitch / 180.0);
            float rr = (float)(Math.PI * roll / 180.0);

            var m1 = System.Numerics.Matrix4x4.CreateRotationY(ry);
            var m2 = System.Numerics.Matrix4x4.CreateRotationX(rp);
            var m3 = System.Numerics.Matrix4x4.CreateRotationZ(rr);
            var rotMatrix = m3 * m2 * m1;


            System.Numerics.Vector3 xVec = System.Numerics.Vector3.Transform(localVector, rotMatrix);
            return xVec;
        }
        public static System.Numerics.Vector3 WorldToLocal(System.Numerics.Vector3 worldVector, float yaw, float pitch, float roll)
        {
            float ry = (float)(Math.PI * yaw / 180.0);
            float rp = (float)(Math.PI * pitch / 180.0);
            float rr = (float)(Math.PI * roll / 180.0);

            var m1 = System.Numerics.Matrix4x4.CreateRotationY(ry);
            var m2 = System.Numerics.Matrix4x4.CreateRotationX(rp);
            var m3 = System.Numerics.Matrix4x4.CreateRotationZ(rr);
            var rotMatrix = m3 * m2 * m1;
            // A pure rotation always has an inverse (its transpose), so this undoes LocalToWorld
            // for the same angles.
            System.Numerics.Matrix4x4 invMat; System.Numerics.Matrix4x4.Invert(rotMatrix, out invMat);


            System.Numerics.Vector3 xVec = System.Numerics.Vector3.Transform(worldVector, invMat);
            return xVec;
        }
        /// <summary>
        /// Tells the host which feedback channels this reader fills; LocalVelocity is the only one
        /// declared unavailable.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new FeedbackCapabilities()
            {
                Yaw = true,
                Pitch = true,
                Roll = true,
                Speed = true,
                DirectSuspensionFeedback = true,
                Sway = true,
                Surge = true,
                Heave = true,
                LocalVelocity = false,
            };
        }

        protected override FeedbackData GD_FeedbackData()
        {
            var result = new FeedbackData()
            {
                DefaultMaxSpeed = 50,
            };

            // Feedback needs an old and a new sample; without both, the four suspension values
            // keep their defaults.
            if (data.HasOldAndNewData())
            {
                // Per-sample angle changes, multiplied by 100 so that small changes register.
                var diffRoll = GeometryUtilities.AnglesDifference(data.NewData.OrientationRoll, data.OldData.OrientationRoll) * 100;
                var diffPitch = GeometryUtilities.AnglesDifference(data.NewData.OrientationPitch, data.OldData.OrientationPitch) * 100;
                // A random value in [0, 1) multiplied by Offset of the speed against the 0 to 30
                // range, so the noise depends on speed.
                double randomizer = rand.NextDouble() * MathExtensions.Offset(0d, 30d, data.NewData.SpeedKmh, true);
                var maxAppliedAngle = 2;
                // The Offset result is shifted by 0.5 and doubled; both axes use the same bound of
                // ±2.
                var rightLeft = (MathExtensions.Offset(-maxAppliedAngle, maxAppliedAngle, diffRoll, true) - 0.5) * 2.0;
                var frontBack = (MathExtensions.Offset(-maxAppliedAngle, maxAppliedAngle, diffPitch, true) - 0.5) * 2.0;

                // Each entry multiplies a frontBack factor by a rightLeft factor, each clamped to
                // 0..1 from 1.25 ± the value. Indices 0 and 2 use 1.25 − frontBack, and 1 and 3
                // use 1.25 + frontBack. Indices 0 and 1 use 1.25 + rightLeft, and 2 and 3 use 1.25
                // − rightLeft. With both values at 0, every factor clamps to 1 and all four equal
                // randomizer. With frontBack at 0.5 and rightLeft at 0, indices 0 and 2 get 0.75 ×
                // randomizer.
                result.DirectSuspensionFeedback[0] = Math.Max(0, Math.Min(1, 1.25 - frontBack)) * Math.Max(0, Math.Min(1, 1.25 + rightLeft)) * randomizer;
                result.DirectSuspensionFeedback[1] = Math.Max(0, Math.Min(1, 1.25 + frontBack)) * Math.Max(0, Math.Min(1, 1.25 + rightLeft)) * randomizer;
                result.DirectSuspensionFeedback[2] = Math.Max(0, Math.Min(1, 1.25 - frontBack)) * Math.Max(0, Math.Min(1, 1.25 - rightLeft)) * randomizer;
                result.DirectSuspensionFeedback[3] = Math.Max(0, Math.Min(1, 1.25 + frontBack)) * Math.Max(0, Math.Min(1, 1.25 - rightLeft)) * randomizer;
            }
            return result;
        }

        // These conversions assume a Y up coordinate system.
        internal class Quaternion2
        {
            /// <summary>
            /// Components stored as double and filled through the object initializer in
            /// PreParseData.
            /// </summary>
            public double x, y, z, w;

            public Quaternion2()
            {

            }
            public Quaternion2(double x , double y , double z , double w)
            {
                this.x = x;
                this.y = y;
                this.z = z;
                this.w = w;
            }

            /// <summary>
            /// Pitch uses an atan2 form: 2(wx − yz) over the hypotenuse of the two yaw terms. This
            /// stays defined near ±90 degrees, where an asin form could get an argument past 1.
            /// </summary>
            public double toPitchFromYUp()
            {
                double test1 = 2.0 * ((x * z) + (w * y));
                double test2 = 2.0 * (w * x - y * z);
                double test3 = 1 - (2.0 * ((x * x) + (y * y)));
                
                return Math.Atan2(test2, Math.Sqrt(test1 * test1 + test3 * test3));
            }

            /// <summary>
            /// Yaw about the vertical Y axis; the identity quaternion gives atan2(0, 1) = 0.
            /// </summary>
            public double toYawFromYUp()
            {
                return Math.Atan2(2.0 * ((x * z) + (w * y)), 1.0 - (2.0 * ((x * x) + (y * y))));
            }

            /// <summary>
            /// Roll from the x·y and w·z terms. For example, (0, 0, 0.7071, 0.7071) gives atan2(1,
            /// 0) = π/2, which is 90 degrees.
            /// </summary>
            public double toRollFromYUp()
            {
                return Math.Atan2(2.0 * ((x * y) + (w * z)), 1.0 - (2.0 * ((x * x) + (z * z))));
            }

            /// <summary>
            /// Unlike the Y-up methods, this uses roll about X, pitch about Y and yaw about Z, with
            /// all results in radians.
            /// </summary>
            public void ToEulerAngle(out double roll, out double pitch, out double yaw)
            {
                double sinr_cosp = 2 * (w * x + y * z);
                double cosr_cosp = 1 - 2 * (x * x + y * y);
                roll = Math.Atan2(sinr_cosp, cosr_cosp);

                //Fixes NaN error in pitch
                double sinp = 2 * (w * y - z * x);
                // Rounding can push sinp just past ±1, such as 1.0000001, which Asin would turn
                // into NaN, so such values are clamped to ±π/2.
                if (Math.Abs(sinp) >= 1)
                {
                    pitch = (Math.PI / 2) * Math.Sign(sinp); // use 90 degrees if out of range
                }
                else
                {
                    pitch = Math.Asin(sinp);
                }

                double siny_cosp = 2 * (w * z + x * y);
                double cosy_cosp = 1 - 2 * (y * y + z * z);
                yaw = Math.Atan2(siny_cosp, cosy_cosp);
            }
        }
    }
}
