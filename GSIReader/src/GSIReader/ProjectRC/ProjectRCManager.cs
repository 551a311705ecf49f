/*
 * Reads samples from a per-port reader and exposes each host output straight from the newest
 * sample. Speed is converted from m/s to km/h and orientation from radians to degrees.
 * Acceleration, RPM and lap time pass through unchanged. Feedback data carries only a default
 * maximum speed, and PreParseData is empty, so nothing is computed between samples. The game is
 * always reported as in race and never in menus.
 */
using System;
using System.Numerics;

using GameReaderCommon;
using GameReaderCommon.Feedback;

using GSIReader.ProjectRC.Models;

namespace GSIReader.ProjectRC
{
    /// <summary>
    /// Maps the RC game's JSON telemetry onto the host outputs.
    /// </summary>
    public class ProjectRCManager : SimpleGameManagerBase<ProjectRCTelemetry, ProjectRCReader>, IUDPGame
    {
        public IDisposable GetNewReader(int port)
        {
            return new ProjectRCReader(port);
        }
        
        /// <summary>
        /// This reads data.GameNewData, while other outputs use the NewData shortcut. 25 m/s times
        /// 3.6 gives 90 km/h.
        /// </summary>
        protected override double GD_SpeedKmh()
        {
            return data.GameNewData.Raw.SpeedMs * 3.6;
        }

        protected override double? GD_AccelerationSway()
        {
            // The acceleration fields are returned as reported, in metres per second squared.
            return NewData.Raw.AccelerationLateralMs;
        }

        protected override double? GD_AccelerationSurge()
        {
            return NewData.Raw.AccelerationForwardMs;
        }

        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.AccelerationUpwardMs;
        }

        /// <summary>
        /// Coordinates come unchanged from the base implementation.
        /// </summary>
        protected override double[] GD_CarCoordinates()
        {
            return base.GD_CarCoordinates();
        }

        /// <summary>
        /// Brake and RPM are declared here in addition to the motion outputs.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities
            {
                Brake = true,
                Gear = false,
                GearGrinding = false,
                RPM = true,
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
                FlightGroundContactsCount = true,
                FlightIsOnGround = true,
            };
        }

        /// <summary>
        /// RPM and maximum RPM are taken directly from the sample with no scaling.
        /// </summary>
        protected override double GD_Rpms()
        {
            return data.GameNewData.Raw.RPM;
        }

        protected override double GD_MaxRpm()
        {
            return data.GameNewData.Raw.MaxRPM;
        }

        private DateTime lastsimtimeChange;
        private int lastContactscount;

        /// <summary>
        /// The conjugate is the inverse only for a unit quaternion; a rotation that is not
        /// normalised scales the result.
        /// </summary>
        public static Vector3 TransformToLocal(Vector3 globalVelocity, Quaternion objectRotation)
        {
            // Calculate the inverse of the object's rotation
            var inverseRotation = Quaternion.Conjugate(objectRotation);

            // Transform the global velocity into the local coordinate frame
            return Vector3.Transform(globalVelocity, inverseRotation);
        }

        /// <summary>
        /// Returns only the default maximum speed; ground contact and suspension values are not
        /// filled even though the capabilities list them.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            return new FeedbackData()
            {
                DefaultMaxSpeed = 200,
            };
        }

        /// <summary>
        /// Ground speed uses the same conversion as GD_SpeedKmh, so the two outputs are always
        /// equal.
        /// </summary>
        protected override double? GD_GroundSpeedKmH()
        {
            return data.GameNewData.Raw.SpeedMs * 3.6;
        }

        public ProjectRCManager()
        {
        }

        /// <summary>
        /// The null-conditional call means Exit does nothing when no reader exists.
        /// </summary>
        public override void Exit()
        {
            datareader?.Dispose();
        }

        protected override void PreParseData()
        {
        }

        /// <summary>
        /// The sample's lap time is in seconds, so 83.5 becomes 1 minute 23.5 seconds.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.CurrentLapTime);
        }

        /// <summary>
        /// Pitch, roll and yaw are converted from radians with no sign flips, so 0.5 rad reads as
        /// about 28.6 degrees.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.PitchRadians);
        }

        protected override double GD_OrientationRoll()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.RollRadians);
        }

        protected override double GD_OrientationYaw()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.YawRadians);
        }

        public override ProjectRCTelemetry GetDataSample()
        {
            return new ProjectRCTelemetry();
        }

        /// <summary>
        /// There is no race or menu state in use, so the game always counts as in race.
        /// </summary>
        public override bool IsGameInRace()
        {
            return true;
        }

        /// <summary>
        /// This returns the reader's most recent sample, which the NewData and data.GameNewData
        /// reads in this class take their values from.
        /// </summary>
        protected override ProjectRCTelemetry GetNewRawData()
        {
            return datareader.LatestData;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        /// <summary>
        /// Pause and running state come straight from the reader's flags.
        /// </summary>
        protected override bool IsGamePaused()
        {
            return datareader.IsPaused;
        }

        protected override bool IsGameRunning()
        {
            return datareader.IsRunning;
        }

    }
}
