/*
 * Provides a base manager for games whose packets carry orientation vectors instead of ready
 * angles. PreParseData rebuilds pitch, yaw and roll from those vectors into fields that the
 * orientation getters return. GetLocalVelocity reuses those getters to rotate world speed into the
 * car frame. Pauses are inferred from the packet time field stalling, and track, car and fuel data
 * are reported as unavailable.
 */
using System;
using System.Numerics;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using TaltaZa.Extensions;


namespace LorvoTro
{
    public abstract class KTManager : CodemastersManager
    {
        public KTManager() : base(largeBin: false)
        {
        }
        DateTime lastTimechange = DateTime.MinValue;

        /// <summary>
        /// Angles in degrees are written by PreParseData and read by the orientation getters, so
        /// each packet's PreParseData must run before those getters are used.
        /// </summary>
        double _Pitch;
        double _Yaw;
        double _Roll;

        protected override TimeSpan GD_LastLapTime() => TimeSpanFromMilliseconds(NewData.Raw.PreviousLapTime);
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            var fc = base.GD_GetFeedbackCapabilities(contextual).IgnorePitLaneChangeForMotion();
            fc.Yaw = true;
            fc.Pitch = true;
            fc.Roll = true;
            fc.Heave = true;
            fc.LocalVelocity = true;
            fc.Sway = true;
            fc.Surge = true;

            fc.HasTrackLength = false;
            fc.HasTrackProgression = false;

            return fc;
        }

        [NotAvailable]
        protected override double GD_OrientationPitch() => -_Pitch;
        [NotAvailable]
        protected override double GD_OrientationRoll() { return _Roll; }
        [NotAvailable]
        protected override double GD_OrientationYaw() => _Yaw;


        public override bool GD_EmulateFuel() => false;

        [NotAvailable]
        protected override string GD_TrackName() => null;

        [NotAvailable]
        protected override string GD_CarId() => null;

        [NotAvailable]
        protected override string GD_CarModel() => null;

        [NotAvailable]
        protected override string GD_TrackId() => null;

        protected override double? GD_AccelerationSway() => -NewData.Raw.LateralAcceleration;
        protected override double? GD_AccelerationSurge() => NewData.Raw.LongitudinalAcceleration;

        protected override bool IsGamePaused()
        {
            if (data.NewData != null && data.OldData != null)
            {
                if (NewData.Raw.Time != OldData.Raw.Time)
                {
                    lastTimechange = DateTime.Now;
                }
            }

            // With packets still arriving but Time frozen, a last change at 10:00:00.000 means
            // this reports paused from 10:00:00.501 on.
            return (DateTime.Now - lastTimechange).TotalMilliseconds > 500;
        }
        protected override void PreParseData()
        {
            TelemetryPacket packet = NewData.Raw;
            // Forward and up come from the packet's vectors, each negated. Right is their cross
            // product, which completes the basis.
            Vector3 forward = new Vector3(packet.XD, packet.YD, packet.ZD);
            forward = -forward;

            Vector3 up = new Vector3(packet.XR, packet.Roll, packet.ZR);
            up = -up;


            Vector3 right = Vector3.Cross(up, forward);

            // Rows hold up, right and forward with Y and Z swapped, plus the position as
            // translation. CreateFromRotationMatrix reads only the upper 3x3 part.
            Matrix4x4 matrix = new Matrix4x4(
                up.X, up.Z, up.Y, 0,
                right.X, right.Z, right.Y, 0,
                forward.X, forward.Z, forward.Y, 0,
                packet.X, packet.Z, packet.Y, 1
                );
            var quat = Quaternion.CreateFromRotationMatrix(matrix);
            var ypr = GetPYRFromQuaternion(quat);
            // Radians are converted to degrees, e.g. 0.5 rad × 180/π ≈ 28.65°, and roll's sign is
            // flipped.
            _Pitch = ypr.X * (180 / Math.PI);
            _Yaw = ypr.Y * (180 / Math.PI);
            _Roll = -ypr.Z * (180 / Math.PI);


        }

        /// <summary>
        /// Decomposes a quaternion with yaw-pitch-roll formulas and packs the result as X = pitch,
        /// Y = yaw, Z = roll, all in radians. The identity quaternion gives zero for all three.
        /// </summary>
        public Vector3 GetPYRFromQuaternion(Quaternion r)
        {
            float yaw = (float)Math.Atan2(2 * (r.Y * r.W + r.X * r.Z), 1 - 2 * (r.X * r.X + r.Y * r.Y));
            float pitch = (float)Math.Asin(2 * (r.X * r.W - r.Y * r.Z));
            float roll = (float)Math.Atan2(2 * (r.X * r.Y + r.Z * r.W), 1 - 2 * (r.X * r.X + r.Z * r.Z));

            return new Vector3(pitch, yaw, roll);
        }

        protected override Vector3 GetLocalVelocity(StatusData<TelemetryPacket> data)
        {
            TelemetryPacket packet = NewData.Raw;

            // World speeds come from the data argument, while the angles come from the getters,
            // which read the fields set by PreParseData.
            Vector3 numVelocity = new Vector3(data.Raw.WorldSpeedX, data.Raw.WorldSpeedY, data.Raw.WorldSpeedZ);
            float yawRadians = (float)(GameReaderCommon.GeometryUtilities.DegreeToRadian(GD_OrientationYaw()));
            float pitchRadians = (float)(GameReaderCommon.GeometryUtilities.DegreeToRadian(GD_OrientationPitch()));
            float rollRadians = (float)(GameReaderCommon.GeometryUtilities.DegreeToRadian(GD_OrientationRoll()));
            // Pitch, roll and yaw fill the yaw, pitch and roll parameters in that order. The
            // transformed vector is then returned with X negated and Y and Z swapped.
            var matrix = Matrix4x4.CreateFromYawPitchRoll(pitchRadians, rollRadians, yawRadians);
            var velocity = Vector3.Transform(numVelocity, matrix);
            return new Vector3(-velocity.X, velocity.Z, velocity.Y);
        }
    }
}
