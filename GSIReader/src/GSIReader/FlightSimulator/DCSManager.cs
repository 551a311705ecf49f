/*
 * Game manager fed by DCSReader, which receives UDP JSON packets; GetNewRawData hands the reader's
 * latest sample to the base class. The GD_ overrides turn raw fields into speed, g-based
 * accelerations converted to m/s², orientation and angular rates in degrees, and an RPM figure.
 * GD_FeedbackData keeps state across calls: the last time model time advanced, which drives
 * OnTrack, and a running count of gear touchdowns. It also rotates the world velocity into the
 * aircraft frame for local velocity and derives suspension velocity from gear compression between
 * samples.
 */
using GameReaderCommon;
using GSIReader.DCS.Models;
using System;
using System.Linq;
using System.Numerics;
using Feedback = GameReaderCommon.Feedback;

namespace GSIReader.FlightSimulator
{
    [GameInstallManager(typeof(DCSInstallManager))]
    public class DCSManager : SimpleGameManagerBase<DCSTelemetry, DCSReader>, IUDPGame, ICarManager
    {
        /// <summary>
        /// Creates a reader on the given port; Exit disposes the reader this manager holds.
        /// </summary>
        public IDisposable GetNewReader(int port) => new DCSReader(port);

        protected override double GD_SpeedKmh()
        {
            return data.GameNewData.Raw.IndicatedAirSpeed * 3.6;
        }

        protected override double? GD_AccelerationSway()
        {
            // Acceleration is read in g and multiplied by 9.81, so Z = 0.5 gives 4.905 m/s².
            return NewData.Raw.AccelerationUnits.Z * 9.81;
        }

        protected override double? GD_AccelerationSurge()
        {
            return -NewData.Raw.AccelerationUnits.X * 9.81; ;
        }

        protected override double? GD_AccelerationHeave()
        {
            // One g is subtracted first so level flight at Y = 1 gives 0; Y = 1.5 gives 4.905.
            return (NewData.Raw.AccelerationUnits.Y - 1) * 9.81; ;
        }

        static double DegreesToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        protected override double[] GD_CarCoordinates()
        {
            return base.GD_CarCoordinates();
        }

        private static double ConvertFeetToMeters(double feet)
        {
            return feet * 0.3048;
        }

        protected override Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new Feedback.FeedbackCapabilities()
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
                UseGimbleLockSanitizer = true
            };
        }

        protected override double GD_Rpms()
        {
            // Takes the larger engine value, caps it at 1000 and multiplies by 10; left 85 and
            // right 90 give 900.
            return Math.Min(1000, Math.Max(data.GameNewData.Raw.EngineInfo.Rpm.Left, data.GameNewData.Raw.EngineInfo.Rpm.Right)) * 10;
        }

        protected override double GD_MaxRpm()
        {
            return 1000;
        }

        /// <summary>
        /// The conjugate of a unit quaternion is its inverse, so rotating by it maps a world-space
        /// vector into the object's frame.
        /// </summary>
        public static Vector3 TransformToLocal(Vector3 globalVelocity, Quaternion objectRotation)
        {
            // Conjugue an object's global rotation to obtain local transformation
            Quaternion inverseRotation = Quaternion.Conjugate(objectRotation);

            // Apply global rotation transformation on the velocity vector
            return Vector3.Transform(globalVelocity, inverseRotation);
        }

        protected override double? GD_PitchChangeVelocity()
        {
            // Pitch rate uses the negated Z component and yaw rate the Y component, both converted
            // to degrees.
            return GeometryUtilities.RadianToDegree(-NewData.Raw.AngularVelocity.Z);
        }

        protected override double? GD_RollChangeVelocity()
        {
            // The two negations cancel, so roll rate equals X converted to degrees.
            return -GeometryUtilities.RadianToDegree(-NewData.Raw.AngularVelocity.X);
        }

        protected override double? GD_YawChangeVelocity()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.AngularVelocity.Y);
        }

        protected override double? GD_GroundSpeedKmH()
        {
            // Ground speed uses true airspeed times 3.6, while GD_SpeedKmh uses indicated
            // airspeed.
            return data.GameNewData.Raw.TrueAirSpeed * 3.6; ;
        }

        /// <summary>
        /// UTC time of the last sample whose ModelTime differed from the one before.
        /// </summary>
        DateTime lastsimtimeChange;
        /// <summary>
        /// Touchdowns counted while in game; reset to 0 as soon as a call finds the game not in
        /// play.
        /// </summary>
        int lastContactscount = 0;
        protected override Feedback.FeedbackData GD_FeedbackData()
        {
            // In play only when running, faster than 1 km/h and with a previous sample to compare
            // against.
            var ingame = data.GameRunning && data.GameNewData.SpeedKmh > 1 && data.GameOldData != null;
            var fd = new Feedback.FeedbackData()
            {
                DefaultMaxSpeed = 200d,
            };
            // On the ground when the three gear values sum above 0, so a single touching wheel is
            // enough.
            fd.FlightIsOnGround = data.GameNewData.Raw.NoseGear + data.GameNewData.Raw.LeftGear + data.GameNewData.Raw.RightGear > 0;
            // Updated for the first sample or whenever ModelTime changes; if the sim repeats the
            // same ModelTime, OnTrack turns false 500 ms later.
            if ((this.OldData == null && this.NewData != null) || (this.OldData != null && this.NewData != null && OldData.Raw.ModelTime != NewData.Raw.ModelTime))
            {
                lastsimtimeChange = DateTime.UtcNow;
            }
            fd.OnTrack = (DateTime.UtcNow - lastsimtimeChange).TotalMilliseconds < 500;
            // X and Z are swapped when building the vector, and the ADI angles are passed as
            // radians, matching Quaternion.CreateFromYawPitchRoll.
            var positionGlobalVelocity = new Vector3((float)NewData.Raw.VectorVelocity.Z, (float)NewData.Raw.VectorVelocity.Y, (float)NewData.Raw.VectorVelocity.X);
            var objectRotation = Quaternion.CreateFromYawPitchRoll((float)NewData.Raw.ADIYaw, (float)NewData.Raw.ADIPitch, (float)NewData.Raw.ADIBank);
            var localVelocity = TransformToLocal(positionGlobalVelocity, objectRotation);
            // Components are handed over in Z, X, Y order to match LocalVelocity's parameters.
            fd.LocalVelocity = new Feedback.LocalVelocity(localVelocity.Z, localVelocity.X, localVelocity.Y);
            if (ingame)
            {
                fd.FlightGroundContactsCount = lastContactscount;
                // Each gear moving from exactly 0 to above 0 adds one; both main gears touching in
                // the same packet add 2.
                fd.FlightGroundContactsCount += (data.GameOldData.Raw.NoseGear == 0 && data.GameNewData.Raw.NoseGear > 0) ? 1 : 0;
                fd.FlightGroundContactsCount += (data.GameOldData.Raw.LeftGear == 0 && data.GameNewData.Raw.LeftGear > 0) ? 1 : 0;
                fd.FlightGroundContactsCount += (data.GameOldData.Raw.RightGear == 0 && data.GameNewData.Raw.RightGear > 0) ? 1 : 0;
                lastContactscount = fd.FlightGroundContactsCount;

                double[] oldGearPositions = new double[3] { data.GameOldData.Raw.NoseGear, data.GameOldData.Raw.LeftGear, data.GameOldData.Raw.RightGear };
                double[] newGearPositions = new double[3] { data.GameNewData.Raw.NoseGear, data.GameNewData.Raw.LeftGear, data.GameNewData.Raw.RightGear };
                // PacketTime difference divided by 1000; if it is 0 or negative the suspension
                // values keep their defaults.
                var diftime = (NewData.Raw.PacketTime - OldData.Raw.PacketTime) / 1000D;
                if (diftime > 0)
                {
                    // Compression drop divided by 100 and by the time step; old 50, new 40 over
                    // 0.05 s gives 0.1 / 0.05 = 2.
                    var noseGearVelocity = (oldGearPositions[0] - newGearPositions[0]) / 100D / diftime;
                    var leftGearVelocity = (oldGearPositions[1] - newGearPositions[1]) / 100D / diftime;
                    var rightGearVelocity = (oldGearPositions[2] - newGearPositions[2]) / 100D / diftime;

                    // Slots 0 and 2 average nose and left gear, slots 1 and 3 average nose and
                    // right gear.
                    fd.SuspensionVelocityMs[0] = (noseGearVelocity + leftGearVelocity) / 2;
                    fd.SuspensionVelocityMs[1] = (noseGearVelocity + rightGearVelocity) / 2;
                    fd.SuspensionVelocityMs[2] = (noseGearVelocity + leftGearVelocity) / 2;
                    fd.SuspensionVelocityMs[3] = (noseGearVelocity + rightGearVelocity) / 2;
                    fd.SuspensionVelocity[0] = (noseGearVelocity + leftGearVelocity) / 2;
                    fd.SuspensionVelocity[1] = (noseGearVelocity + rightGearVelocity) / 2;
                    fd.SuspensionVelocity[2] = (noseGearVelocity + leftGearVelocity) / 2;
                    fd.SuspensionVelocity[3] = (noseGearVelocity + rightGearVelocity) / 2;
                    fd.SuspensionVelocityMsMotionRatio = 5;
                }
            }
            else
                lastContactscount = 0;
            return fd;
        }

        protected override string GD_CarModel()
        {
            // Aircraft name from SelfData; IsGameRunning also requires it to be non-null.
            return NewData.Raw.SelfData.Name;
        }

        public override void Exit()
        {
            datareader?.Dispose();
        }

        protected override void PreParseData()
        {

        }

        protected override double GD_OrientationPitch()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.ADIPitch);
        }

        protected override double GD_OrientationRoll()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.ADIBank);
        }

        protected override double GD_OrientationYaw()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.ADIYaw);
        }

        public override DCSTelemetry GetDataSample()
        {
            // Enumerable.Repeat places the same WingInfo instance in all five slots.
            return new DCSTelemetry
            {
                VectorVelocity = new AccelerationUnits(), 
                WingInfo = Enumerable.Repeat(new WingInfo(), 5).ToArray()
            };
        }

        public override bool IsGameInRace()
        {
            return true;
        }

        protected override DCSTelemetry GetNewRawData()
        {
            // Returns the reader's latest parsed packet as the new raw sample.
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
            // Running needs both an active reader and a sample carrying an aircraft name.
            return datareader.IsRunning && datareader.LatestData?.SelfData.Name != null;
        }
    }
}
