/*
 * Adapts X-Plane telemetry from an XPlaneDataReader into the game-manager getters. IsGameRunning
 * connects to the reader and refreshes it, and GetNewRawData returns the reader's Latest sample as
 * the raw data. The GD_ getters derive speed, orientation, acceleration, position and feedback
 * values from that sample's raw fields. GD_FeedbackData compares the new and old samples to count
 * new gear touchdowns, carrying the running total in lastContactscount, and to estimate suspension
 * velocity. The reader is created in the constructor and disposed in Exit.
 */
using System;
using System.Linq;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System.Diagnostics;
using TaltaZa.Extensions;
using XPlaneReader.Core;

namespace XPlaneReader
{
    [GamePakInstallManager(@"_Addons\GamePlugins\XPlane\install.pak")]
    public class XPlaneManager : SimpleGameManagerBase<XPlaneDataResult, XPlaneDataReader>
    {

        /// <summary>
        /// Takes the magnitude of the aircraft-axis velocity vector and multiplies by 3.6 to turn
        /// m/s into km/h; for example, vx=3, vy=0 and vz=4 give 5 m/s, which is 18 km/h.
        /// </summary>
        protected override double GD_SpeedKmh()
        {
            return Math.Sqrt(data.GameNewData.Raw.SharedData.vx_acf_axis * data.GameNewData.Raw.SharedData.vx_acf_axis +
                              data.GameNewData.Raw.SharedData.vy_acf_axis * data.GameNewData.Raw.SharedData.vy_acf_axis +
                              data.GameNewData.Raw.SharedData.vz_acf_axis * data.GameNewData.Raw.SharedData.vz_acf_axis) * 3.6;

        }

        public Process TelemetryApp { get; }

        /// <summary>
        /// Sway and surge negate the raw local Y and X accelerations; heave keeps Z's sign.
        /// </summary>
        protected override double? GD_AccelerationSway() => -NewData.Raw.LocalAcceleration.Y;

        protected override double? GD_AccelerationSurge() => -NewData.Raw.LocalAcceleration.X;

        /// <summary>
        /// Adding 9.81 offsets gravity, so a raw Z of -9.81 yields a heave of 0.
        /// </summary>
        protected override double? GD_AccelerationHeave() => NewData.Raw.LocalAcceleration.Z + 9.81;


        /// <summary>
        /// Uses a flat-earth approximation measured from latitude 0 and longitude 0, at 111320 m
        /// per degree of latitude and that figure scaled by cos(latitude) per degree of longitude.
        /// At latitude 60, cos is 0.5, so one degree of longitude gives x = 55660 m. The result is
        /// [x along longitude, z along latitude].
        /// </summary>
        private static double[] ComputeVectorFromOrigin(double latitude, double longitude)
        {
            double metersPerLatitudeDegree = 111320.0;
            double metersPerLongitudeDegree = 111320.0 * Math.Cos(DegreesToRadians(latitude));

            double x = longitude * metersPerLongitudeDegree;
            double z = latitude * metersPerLatitudeDegree;

            return new double[] { x, z };
        }

        private static double DegreesToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }


        protected override double[] GD_CarCoordinates()
        {
            // Elevation goes in the middle slot, so the result is ordered x, vertical, z.
            var latlon = ComputeVectorFromOrigin( NewData.Raw.SharedData.latitude_deg, NewData.Raw.SharedData.longitude_deg);
            return new double[] { latlon[0], NewData.Raw.SharedData.elevation_m, latlon[1] };
        }

        private static double ConvertFeetToMeters(double feet) => feet * 0.3048;


        protected override FeedbackCapabilities GD_GetFeedbackCapabilities() => new FeedbackCapabilities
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
            FlightIsOnGround = true
        };

        protected override double GD_Rpms()
        {
            return GetRPMs(data.GameNewData.Raw.SharedData);
        }

        /// <summary>
        /// Averages only the first engine_count entries of engine_rpm, so unused slots do not
        /// dilute the value; two engines at 2000 and 2400 give 2200.
        /// </summary>
        private double GetRPMs(SimHubSharedData shared)
        {
            return shared.engine_rpm.Take(shared.engine_count).AverageOrDefault((i) => i);
        }

        /// <summary>
        /// No maximum RPM is read from the sim; the getter is flagged as not available and returns
        /// 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_MaxRpm() => 0;

        /// <summary>
        /// Running total of gear touchdowns across GD_FeedbackData calls. It is reset to 0 whenever
        /// feedback is disabled.
        /// </summary>
        int lastContactscount = 0;

        // Ground speed and the body rates reach FeedbackData through the base class, which takes
        // them from these getters; the rates only while the aircraft moves and a previous sample exists.
        private bool FeedbackEnabled() => data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;

        /// <summary>
        /// Same formula as GD_SpeedKmh, returned as a nullable value.
        /// </summary>
        protected override double? GD_GroundSpeedKmH() => Math.Sqrt(data.GameNewData.Raw.SharedData.vx_acf_axis * data.GameNewData.Raw.SharedData.vx_acf_axis +
                       data.GameNewData.Raw.SharedData.vy_acf_axis * data.GameNewData.Raw.SharedData.vy_acf_axis +
                       data.GameNewData.Raw.SharedData.vz_acf_axis * data.GameNewData.Raw.SharedData.vz_acf_axis) * 3.6;

        protected override double? GD_RollChangeVelocity() => FeedbackEnabled() ? data.GameNewData.Raw.SharedData.roll_rate : null;

        /// <summary>
        /// Pitch rate is negated, while roll and yaw rates pass through unchanged.
        /// </summary>
        protected override double? GD_PitchChangeVelocity() => FeedbackEnabled() ? -data.GameNewData.Raw.SharedData.pitch_rate : null;

        protected override double? GD_YawChangeVelocity() => FeedbackEnabled() ? data.GameNewData.Raw.SharedData.yaw_rate : null;

        protected override FeedbackData GD_FeedbackData()
        {
            var enable = FeedbackEnabled();
            var result = new FeedbackData
            {

                DefaultMaxSpeed = 200,

            };

            // The Y component is negated before it goes into LocalVelocity; X and Z keep their
            // signs.
            result.LocalVelocity = new LocalVelocity(NewData.Raw.LocalVelocity.X, -NewData.Raw.LocalVelocity.Y, NewData.Raw.LocalVelocity.Z);


            result.FlightIsOnGround = data.GameNewData.Raw.SharedData.is_on_ground > 0;

            if (enable)
            {

                // OnTrack is true only while override_flightcontrol is unchanged between the old
                // and new samples. GameOldData is non-null here because enable requires it.
                result.OnTrack = data.GameNewData.Raw.SharedData.override_flightcontrol == data.GameOldData.Raw.SharedData.override_flightcontrol;

                // Only the first three gear deflections are read; the four suspension corners
                // below are built from them.
                float[] current = {
                    this.NewData.Raw.SharedData.gear_vertical_deflection[0],
                    this.NewData.Raw.SharedData.gear_vertical_deflection[1],
                    this.NewData.Raw.SharedData.gear_vertical_deflection[2]
                };

                float[] prev = {
                    this.OldData.Raw.SharedData.gear_vertical_deflection[0],
                    this.OldData.Raw.SharedData.gear_vertical_deflection[1],
                    this.OldData.Raw.SharedData.gear_vertical_deflection[2]
                };
                // dt is zero when sim time has not advanced, and negative if it went back; both
                // cases are excluded by the dt > 0 check.
                float dt = NewData.Raw.SharedData.sim_time_sec - OldData.Raw.SharedData.sim_time_sec;

                // Starts from the previous total and adds one for each of the first ten gears that
                // went from 0 to above 0 since the last sample. With a total of 3 and two gears
                // touching down in this sample, the count becomes 5.
                result.FlightGroundContactsCount = lastContactscount;
                for (int i = 0; i < 10; i++)
                {
                    result.FlightGroundContactsCount += ((data.GameNewData.Raw.SharedData.gear_on_ground[i] > 0 && data.GameOldData.Raw.SharedData.gear_on_ground[i] == 0 ? 1 : 0));
                }

                lastContactscount = result.FlightGroundContactsCount;

                // Skipping when dt is not positive avoids division by zero, and the suspension
                // arrays keep their initial values.
                if (dt > 0f)
                {
                    // Each value is deflection change per second of sim time; 0.10 to 0.12 over dt
                    // = 0.02 gives 1.0.
                    var velX = (current[0] - prev[0]) / dt;
                    var velY = (current[1] - prev[1]) / dt;
                    var velZ = (current[2] - prev[2]) / dt;
                    // Corners 0 and 2 average gears 0 and 1, and corners 1 and 3 average gears 0
                    // and 2. The same values are written to both SuspensionVelocityMs and
                    // SuspensionVelocity.
                    result.SuspensionVelocityMs[0] = (velX + velY) / 2;
                    result.SuspensionVelocityMs[1] = (velX + velZ) / 2;
                    result.SuspensionVelocityMs[2] = (velX + velY) / 2;
                    result.SuspensionVelocityMs[3] = (velX + velZ) / 2;

                    result.SuspensionVelocity[0] = (velX + velY) / 2 ;
                    result.SuspensionVelocity[1] = (velX + velZ) / 2 ;
                    result.SuspensionVelocity[2] = (velX + velY) / 2 ;
                    result.SuspensionVelocity[3] = (velX + velZ) / 2 ;
                }
            }
            else
            {
                lastContactscount = 0;
            }

            return result;
        }

        /// <summary>
        /// Falls back to the aircraft file when the UI name is null, empty or whitespace.
        /// </summary>
        protected override string GD_CarModel()
        {
            if (string.IsNullOrWhiteSpace(NewData.Raw.AircraftUiName))
                return NewData.Raw.AircraftFile;
            return NewData.Raw.AircraftUiName;
        }

        protected override string GD_CarId() => NewData.Raw.AircraftFile;

        public XPlaneManager()
        {
            datareader = new XPlaneDataReader(false);
        }

        public override void Exit()
        {
            // The null-conditional call makes Exit tolerate a reader that was never assigned.
            datareader?.Dispose();
        }

        protected override void PreParseData()
        {

        }

        protected override double GD_OrientationPitch()
        {
            return data.GameNewData.Raw.SharedData.pitch_deg;
        }

        protected override double GD_OrientationRoll()
        {
            return  data.GameNewData.Raw.SharedData.roll_deg;
        }

        protected override double GD_OrientationYaw()
        {
            return  data.GameNewData.Raw.SharedData.yaw_deg ;

        }

        /// <summary>
        /// The sample has zero-initialized shared data, so every numeric field reads as 0.
        /// </summary>
        public override XPlaneDataResult GetDataSample()
        {
            return new XPlaneDataResult()
            {
                SharedData = SharedMemoryHelper.CreateZeroInitialized<SimHubSharedData>()
            };
        }

        public override bool IsGameInRace()
        {
            // Reads the reader's Latest sample directly rather than NewData, and requires both an
            // active sim and an is_aircraft_loaded flag above 0.
            return datareader.Latest.IsSimActive && datareader.Latest.SharedData.is_aircraft_loaded > 0;
        }

        protected override XPlaneDataResult GetNewRawData()
        {

            return datareader.Latest;

        }

        /// <summary>
        /// The sim is never reported as being in menus.
        /// </summary>
        protected override bool IsGameInMenus() => false;

        protected override bool IsGamePaused()
        {
            return NewData.Raw.IsPaused;
        }

        protected override bool IsGameRunning()
        {
            // Connection is attempted on every call. In this class, UpdateData is called only
            // here, so Latest, which GetNewRawData and IsGameInRace read, is refreshed only after
            // a successful connect.
            var result = datareader.TryConnect();
            if (!result.Success)
            {
                return false;
            }

            datareader.UpdateData();
            return datareader.Latest.IsGameConnected;


        }



    }
}
