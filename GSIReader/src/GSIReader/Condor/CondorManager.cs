/*
 * Feeds Condor flight telemetry into the shared game-manager base. It builds a CondorReader for a
 * UDP port, takes the reader's latest parsed sample on each update, and answers the base class's
 * GD_ queries for speed, attitude, rotation rates, accelerations and feedback. PreParseData runs
 * per sample and must come before those queries: it measures the time since the previous sample,
 * then calls UpdateLocalValues, which differentiates world velocity into acceleration and projects
 * both onto the aircraft axes. The GD_ methods then read the localVelocity and localAcceleration
 * fields, while lastContactscount carries the touchdown count between calls.
 */
using System;
using System.Windows.Media.Media3D;
using System.Numerics;

using GameReaderCommon;
using GameReaderCommon.Feedback;

using GSIReader.Condor.Models;

namespace GSIReader.Condor
{
    public class CondorManager : GameReaderCommon.SimpleGameManagerBase<CondorTelemetry, CondorReader>, IUDPGame
    {
        public IDisposable GetNewReader(int port)
        {
            return new CondorReader(port);
        }

        /// <summary>
        /// Touchdown count carried between GD_FeedbackData calls; it resets to zero whenever the
        /// manager lacks a running game with both old and new samples.
        /// </summary>
        int lastContactscount;

        private Vector3D localVelocity;
        private Vector3D localAcceleration;

        /// <summary>
        /// Magnitude of the local velocity times 3.6, converting m/s to km/h: a length of 25 gives
        /// 90.
        /// </summary>
        protected override double GD_SpeedKmh()
        {
            return localVelocity.Length*3.6;
        }

        /// <summary>
        /// Sway and surge invert the sign of the projected local Y and X accelerations while heave
        /// keeps Z as is, so changing one sign flips that effect's direction.
        /// </summary>
        protected override double? GD_AccelerationSway()
        {
            return -localAcceleration.Y;
        }

        protected override double? GD_AccelerationSurge()
        {
            return -localAcceleration.X;
        }

        protected override double? GD_AccelerationHeave()
        {
            return localAcceleration.Z;
        }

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
                SuspensionVelocity = false,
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
                FlightGroundContactsCount = true,
                FlightIsOnGround = true,
            };
        }

        /// <summary>
        /// RPM is declared unsupported above, so it stays a constant 0 against a nominal maximum of
        /// 1000.
        /// </summary>
        protected override double GD_Rpms()
        {
            return 0;
        }

        protected override double GD_MaxRpm()
        {
            return 1000;
        }

        /// <summary>
        /// Rates arrive in radians and are converted to degrees; only the pitch rate is negated.
        /// </summary>
        protected override double? GD_PitchChangeVelocity()
        {
            return -GeometryUtilities.RadianToDegree(NewData.Raw.pitchrate);
        }

        protected override double? GD_RollChangeVelocity()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.rollrate);
        }

        protected override double? GD_YawChangeVelocity()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.yawrate);
        }

        protected override double? GD_GroundSpeedKmH() {
            return localVelocity.Length*3.6;
        }
        /// <summary>
        /// Builds a fresh FeedbackData each call. The ground flag is true whenever wheelheight is
        /// at or below zero. The count grows only on a touchdown edge: old wheelheight 0.4 and new
        /// 0.0 adds one, while two samples both at 0.0 add nothing, so a long ground roll counts
        /// once.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            var hasBothSamples = data.GameRunning && data.GameOldData != null && data.GameNewData != null;

            var feedbackData = new FeedbackData()
            {
                DefaultMaxSpeed = 200,
            };


            feedbackData.FlightIsOnGround = data.GameNewData.Raw.wheelheight <= 0;
            // Only the Z component is negated on the way out.
            feedbackData.LocalVelocity = new LocalVelocity(localVelocity.X, localVelocity.Y, -localVelocity.Z);

            if (hasBothSamples)
            {
                feedbackData.FlightGroundContactsCount = lastContactscount;
                feedbackData.FlightGroundContactsCount += (data.GameNewData.Raw.wheelheight <= 0 && data.GameOldData.Raw.wheelheight > 0) ? 1 : 0;
                lastContactscount = feedbackData.FlightGroundContactsCount;
            }
            else
            {
                lastContactscount = 0;
            }

            return feedbackData;
        }

        public CondorManager()
        {
        }

        public override void Exit()
        {
            datareader?.Dispose();
        }

        protected override double GD_OrientationPitch()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.pitch);
        }

        /// <summary>
        /// Attitude angles arrive in radians; bank is negated to give roll, while pitch and yaw
        /// keep their sign.
        /// </summary>
        protected override double GD_OrientationRoll()
        {
            return -GeometryUtilities.RadianToDegree(NewData.Raw.bank);
        }

        protected override double GD_OrientationYaw()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.yaw);
        }

        public override CondorTelemetry GetDataSample()
        {
            return new CondorTelemetry();
        }

        /// <summary>
        /// A running session always counts as in race and never as in menus; pause and running
        /// state come from the reader instead.
        /// </summary>
        public override bool IsGameInRace()
        {
            return true;
        }

        protected override CondorTelemetry GetNewRawData()
        {
            return datareader.LatestData;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            return datareader.IsPaused;
        }

        protected override bool IsGameRunning()
        {
            return datareader.IsRunning;
        }

        /// <summary>
        /// State kept between samples: prev_* hold the last velocity for differencing, and ax, ay,
        /// az keep their old values when a sample arrives with no time step.
        /// </summary>
        private double deltatime, prev_time;
        private double vx, vy, vz, prev_vx, prev_vy, prev_vz, ax, ay, az;
        
        protected override void PreParseData() {
            // timeMs is the simulator clock in milliseconds, so deltatime is the gap between
            // consecutive samples; the first sample measures from zero.
            deltatime = NewData.Raw.timeMs - prev_time;
            prev_time = NewData.Raw.timeMs;
            UpdateLocalValues();
        }
        
        /* Convert to local */
        private void UpdateLocalValues()
        {
            vx = NewData.Raw.vx;
            vy = NewData.Raw.vy;
            vz = NewData.Raw.vz;


            // Skipping a zero step avoids dividing by zero. The factor 1000 turns a
            // per-millisecond difference into per second: a change of 0.5 over 20 ms gives 25.
            if(deltatime != 0){
                ax = (1000*(vx-prev_vx)/deltatime);
                ay = (1000*(vy-prev_vy)/deltatime);
                az = (1000*(vz-prev_vz)/deltatime);
            }
            // The previous velocity is updated even when no acceleration was computed, so the next
            // step differences against this sample.
            prev_vx = vx; prev_vy = vy; prev_vz = vz;
            // The attitude quaternion becomes a rotation matrix whose columns are read below as
            // the aircraft axes in world coordinates.
            Matrix4x4 matrix = Matrix4x4.CreateFromQuaternion(new System.Numerics.Quaternion((float)NewData.Raw.quaternionx, (float)NewData.Raw.quaterniony, (float)NewData.Raw.quaternionz, (float)NewData.Raw.quaternionw));

            // Extracting rotation matrix columns (local axes in global coordinates)
            Vector3D globalVelocity = new Vector3D(vx, vy, vz);
            Vector3D globalAcceleration = new Vector3D(ax, ay, az);

            // Extract global axes as Vector3D from the matrix
            Vector3D globalX = new Vector3D(matrix.M11, matrix.M21, matrix.M31); // Forward
            Vector3D globalY = new Vector3D(matrix.M12, matrix.M22, matrix.M32); // Right
            Vector3D globalZ = new Vector3D(matrix.M13, matrix.M23, matrix.M33); // Up

            // Project acceleration onto local axes
            double forwardVelocity = Vector3D.DotProduct(globalAcceleration, globalX);
            double sideVelocity = Vector3D.DotProduct(globalAcceleration, globalY);
            double vertVelocity = Vector3D.DotProduct(globalAcceleration, globalZ);

            // Project velocity onto local axes
            double forwardAcceleration = Vector3D.DotProduct(globalVelocity, globalX);
            double sideAcceleration = Vector3D.DotProduct(globalVelocity, globalY);
            double vertAcceleration = Vector3D.DotProduct(globalVelocity, globalZ);

            // Each component is a dot product with one axis, re-expressing the world vectors along
            // the aircraft X, Y and Z; localAcceleration receives the acceleration projections and
            // localVelocity the velocity projections.
            localAcceleration = new Vector3D(forwardVelocity, sideVelocity, vertVelocity);
            localVelocity = new Vector3D(forwardAcceleration, sideAcceleration, vertAcceleration);

        }
    }
}
