/*
 * Maps KartKraft telemetry onto the base class's game-data getters, reading from the reader's
 * latest decoded frame. Each GD_ getter reads one section of NewData.Raw (Motion, Dash, Session or
 * VehicleConfig) through null-conditional access, and falls back to 0 when that section is
 * missing. Values are rescaled on the way: speeds are multiplied by 3.6, pedal inputs by 100, and
 * lap and session times go through TimeSpanFromSeconds. Running and in-race state come straight
 * from the reader's IsRunning flag. Pause is inferred by watching whether the frame timestamp
 * still changes. Feedback data combines the local velocity with per-wheel surface flags.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;
using System.Numerics;

namespace GSIReader.KartCraft.KartKraft
{
    public class KartKraftManager : SimpleGameManagerBase<KartKraftData, KartKraftReader>, IUDPGame
    {
        /// <summary>
        /// Wall-clock time at which a changed frame timestamp was last seen. It starts at
        /// DateTime's default, so the game reads as paused until a timestamp change is observed.
        /// </summary>
        private DateTime lastActivity;
        /// <summary>
        /// Starts at 0, so the first frame whose timestamp is nonzero counts as activity.
        /// </summary>
        private double oldTimeStamp = 0;

        public KartKraftManager()
        { }

        /// <summary>
        /// Returns a new reader listening on the given UDP port, typed as IDisposable.
        /// </summary>
        public IDisposable GetNewReader(int port)
        {
            return new KartKraftReader(port);
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities()
            {
                Brake = true, 
                Gear = true,
                RPM = true,
                Speed = true,
                Yaw = true,
                Pitch = true,
                Roll = true,
                Coordinates = true,
                WheelsRumble = true,
                WheelsOnKerbs = true,
                Sway = true,
                Surge = true,
                Heave = true,
                LocalVelocity = true,
                GroundSpeed = true
            };
        }

        protected override double? GD_GroundSpeedKmH()
        {
            // Velocity is in metres per second; its length times 3.6 gives km/h, so (3, 4, 0)
            // gives 5 m/s, which is 18 km/h. A frame with no motion section gives 0.
            if (NewData.Raw.Motion == null) return 0;
            return new Vector3(NewData.Raw.Motion.VelocityX, NewData.Raw.Motion.VelocityY, NewData.Raw.Motion.VelocityZ).Length() * 3.6;
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // Wheel flags are filled only when the game runs, a previous sample exists and this
            // frame has a motion section. The Motion check lets the loop below index WheelsArray
            // without a null test.
            bool raceRunning = data.GameRunning && data.GameOldData != null && NewData.Raw.Motion != null;

            FeedbackData S = new FeedbackData()
            {
                DefaultMaxSpeed = 30
            };

            // A frame with no motion section keeps the zero velocity, as the getters below give 0.
            if (NewData.Raw.Motion != null)
                S.LocalVelocity = new LocalVelocity(NewData.Raw.Motion.VelocityX, NewData.Raw.Motion.VelocityY, NewData.Raw.Motion.VelocityZ);

            if (raceRunning)
            {
                // Indexes WheelsArray entries 0 to 3, so the array needs at least four entries.
                for (int i = 0; i < 4; i++)
                {          
                    // 4 is Kartkrafts default Wheelcount
                    S.WheelRumble[i] = NewData.Raw.Motion.WheelsArray[i].Surface == global::KartKraft.Surface.Kerb ||
                        NewData.Raw.Motion.WheelsArray[i].Surface == global::KartKraft.Surface.Grass ||
                        NewData.Raw.Motion.WheelsArray[i].Surface == global::KartKraft.Surface.Gravel ||
                        NewData.Raw.Motion.WheelsArray[i].Surface == global::KartKraft.Surface.Sand ? 1 : 0;
                    S.WheelsOnKerbs[i] = NewData.Raw.Motion.WheelsArray[i].Surface == global::KartKraft.Surface.Kerb;
                }
            }
            return S;
        }

        public override void Exit()
        {
            // Null-conditional, so Exit does nothing when no reader was set.
            datareader?.Dispose();
        }
        protected override double GD_OrientationPitch()
        {
            return NewData.Raw.Motion?.Pitch ?? 0;
        }

        protected override double GD_OrientationRoll()
        {
            return NewData.Raw.Motion?.Roll ?? 0;
        }

        protected override double GD_OrientationYaw()
        {
            return NewData.Raw.Motion?.Yaw ?? 0;
        }

        protected override double? GD_AccelerationSway()
        {
            // Sway, heave and surge are the negated Y, Z and X accelerations. For example,
            // AccelerationY 2.5 gives sway -2.5, and a missing motion section gives 0.
            return -(NewData.Raw.Motion?.AccelerationY ?? 0);
        }

        protected override double? GD_AccelerationHeave()
        {
            return -(NewData.Raw.Motion?.AccelerationZ ?? 0);
        }

        protected override double? GD_AccelerationSurge()
        {
            return -(NewData.Raw.Motion?.AccelerationX ?? 0);
        }

        protected override double GD_SpeedKmh()
        {
            // Dash speed times 3.6; a speed of 10 gives 36, and a missing Dash gives 0.
            return (NewData.Raw.Dash?.Speed ?? 0) * 3.6;
        }
        /// <summary>
        /// Gear 0 gives "N" and -1 gives "R"; any other value, including other negatives, is
        /// printed as its number, so 3 gives "3".
        /// </summary>
        public static string GetGear(int gear)
        {
            if (gear == 0) return "N";
            if (gear == -1) return "R";
            return gear.ToString();
        }
        protected override string GD_Gear()
        {
            // A missing Dash section gives gear 0, which shows as "N".
            return GetGear(NewData.Raw.Dash?.Gear ?? 0);
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.Dash?.Rpm ?? 0;
        }

        protected override double GD_Brake()
        {
            // Brake times 100; for example 0.4 gives 40.
            return (NewData.Raw.Dash?.Brake ?? 0) * 100;
        }

        protected override double GD_Throttle()
        {
            return (NewData.Raw.Dash?.Throttle ?? 0) * 100;

        }

        [NotAvailable]
        protected override double GD_Clutch()
        {
            // The telemetry carries no clutch value, so this is constant.
            return 0;
        }

        protected override int GD_Position()
        {
            return NewData.Raw.Dash?.Pos ?? 0;

        }

        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.Dash?.BestLap ?? 0);
        }

        protected override TimeSpan GD_SessionTimeLeft()
        {
            return TimeSpanFromSeconds(NewData.Raw.Session?.TimeLeft ?? 0);
        }

        protected override int GD_TotalLaps()
        {
            return NewData.Raw.Session?.TotalLaps ?? 0;
        }

        [NotAvailable]
        protected override double GD_MaxRpm()
        {
            // Reads RpmMax from the vehicle config, or 0 when no config section is present.
            return NewData.Raw.VehicleConfig?.RpmMax ?? 0;

        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.Dash?.CurrentLap ?? 0);
        }

        protected override int GD_CompletedLaps()
        {
            return NewData.Raw.Dash?.LapCount ?? 0;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.Dash?.LastLap ?? 0);
        }

        /// <summary>
        /// The sample fills only Motion and Dash. Session and VehicleConfig stay null, so their
        /// getters return 0.
        /// </summary>
        public override KartKraftData GetDataSample()
        {
            return new KartKraftData()
            {
                Motion = new KKMotion(),
                Dash = new KKDash(),
            };
        }

        /// <summary>
        /// Uses the same reader flag as IsGameRunning, so in race and running are always equal.
        /// </summary>
        public override bool IsGameInRace()
        {
            return datareader.IsRunning;
        }

        protected override KartKraftData GetNewRawData()
        {
            // Returns the reader's most recent converted frame as is.
            return datareader.LatestData;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        /// <summary>
        /// This method updates lastActivity and oldTimeStamp, so it must be called regularly to
        /// track activity. For example, if the timestamp stays at 12.5 from the moment it last
        /// changed, the method returns true once more than 2 seconds of wall-clock time have
        /// passed.
        /// </summary>
        protected override bool IsGamePaused()
        {
            if (datareader.LatestData.Timestamp != oldTimeStamp)
            {
                lastActivity = DateTime.Now;
            }
            oldTimeStamp = datareader.LatestData.Timestamp;
            return (DateTime.Now - lastActivity).TotalSeconds > 2;
        }

        protected override bool IsGameRunning()
        {
            return datareader.IsRunning;
        }

        protected override void PreParseData()
        {

        }
    }
}
