/*
 * Adapts the raw shared-memory telemetry to the GameManagerBase contract, where each GD_ method
 * answers one value from NewData.Raw or from state kept here. The constructor starts a
 * TrackmaniaReader that polls until the mapping exists; GetNewRawData then pulls a fresh struct on
 * each cycle. PreParseData compares OldData with NewData to count finished laps, track last and
 * best lap times, and derive acceleration from successive rotated velocities. The GD_Acceleration
 * methods then read that result from fields. IsGameInRace clears the lap statistics whenever the
 * game is neither running nor paused. Most channels the game does not supply return fixed zeros,
 * null or empty values.
 */
using GameReaderCommon;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TaltaZa.Extensions;


namespace Trackmania
{
    public class TrackmaniaManager : GameManagerBase<MMF.STelemetry, TrackmaniaReader>
    {
        #region Manager Stuff
        /// <summary>
        /// TimeSpan.Zero means "no lap recorded yet"; PreParseData treats it as unset rather than
        /// as a real best time.
        /// </summary>
        private TimeSpan bestTime = TimeSpan.Zero;
        /// <summary>
        /// Incremented once per Running to Finished race transition; reset to 0 by IsGameInRace
        /// outside a race.
        /// </summary>
        private int lapNumber = 0;
        private TimeSpan lastLapTime = TimeSpan.Zero;

        private Stopwatch sw = new Stopwatch();

        // accel
        private TimeSpan? oldDt;
        /// <summary>
        /// Previous and current velocity, already rotated by the car orientation; shifted one step
        /// each time a new Object.Timestamp arrives.
        /// </summary>
        private float oldVx, oldVy, oldVz, newVx, newVy, newVz;
        /// <summary>
        /// Timestamp of the newest velocity sample, or null outside a running race so the next race
        /// starts without a stale previous sample.
        /// </summary>
        private TimeSpan? newDt;
        /// <summary>
        /// Last computed acceleration per axis, returned as sway (x), heave (y) and surge (z).
        /// </summary>
        private float ax, ay, az;

        #endregion



        [NotAvailable]
        public override bool? GD_PushToPassActive()
        {
            return null;
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }
        [NotAvailable]
        protected override int GD_Flag_Green()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return 0;
        }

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
        /// Returns default-filled feedback unless the game is running and an old sample exists,
        /// because suspension velocity needs two samples to difference.
        /// </summary>
        protected override GameReaderCommon.Feedback.FeedbackData GD_FeedbackData()
        {
            var wheelSpeeds = new List<double>();


            bool dataUsable = this.data.GameRunning && this.data.GameOldData != null;
            // DefaultMaxSpeed of 200 is the only value set when data is not usable.
            var output = new GameReaderCommon.Feedback.FeedbackData()
            {
                DefaultMaxSpeed = 200,
            };

            if (dataUsable)
            {
                // slip
                for (int i = 0; i < 4; i++)
                {
                    // A non-sliding wheel yields 0; a sliding one yields the MathExtensions.Offset
                    // value for the current speed over the 0 to 200 range.
                    output.WheelSlip[i] = (NewData.Raw.Vehicle.WheelsIsSliping[i] ? 1 : 0) * MathExtensions.Offset(0, 200, this.data.NewData.SpeedKmh, true);
                }

                // Damper shortening gives positive velocity because of the minus sign: length 0.12
                // to 0.10 over 0.02 s gives -(0.10-0.12)/0.02 = 1.0. Equal packet times give 0
                // instead of dividing by zero.
                for (int i = 0; i < 4; i++)
                {
                    // Suspension Velocity
                    output.SuspensionVelocity[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : -(
                        NewData.Raw.Vehicle.WheelsDamperLen[i] - OldData.Raw.Vehicle.WheelsDamperLen[i]) /
                        (double)(data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                }
            }

            return output;
        }


        protected override double? GD_GroundSpeedKmH()
        {
            // Uses the world velocity vector rather than the dashboard speedometer; 3.6 is the m/s
            // to km/h factor, so 10 m/s becomes 36 km/h.
            return GameReaderCommon.Feedback.FeedbackData.ToSpeed(NewData.Raw.Object.Velocity.x, NewData.Raw.Object.Velocity.y, NewData.Raw.Object.Velocity.z) * 3.6;
        }

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        /// <summary>
        /// Declares which feedback channels are populated; SuspensionVelocity and WheelsSlip match
        /// what GD_FeedbackData fills, and the motion axes match the orientation and acceleration
        /// methods.
        /// </summary>
        protected override GameReaderCommon.Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new GameReaderCommon.Feedback.FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                GearGrinding = false,
                RPM = true,
                WheelsRumble = false,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSlip = true,
                WheelsSlipDirectMode = true,
                WheelsSpeed = false,
                WheelsRPS = false,
                Yaw = true,
                Pitch = true,
                Roll = true,
                Sway = true,
                Surge = true,
                Heave = true,
                LocalVelocity = false
            };
        }

        protected override double GD_OrientationPitch()
        {
            // Converts radians to degrees, then subtracts the Fix-truncated turns so the result
            // stays in (-360, 360) with the input's sign. Example: 7 rad is 401.07 deg, 401.07/360
            // = 1.114, Fix gives 1, and 0.114*360 is about 41.07 deg.
            return (((NewData.Raw.Device.Euler.y * 180.0 / Math.PI) / 360.0) - Conversion.Fix((NewData.Raw.Device.Euler.y * 180.0 / Math.PI) / 360.0)) * 360.0;
        }

        protected override double GD_OrientationRoll()
        {
            // Same wrap as pitch, applied to Euler.z and negated, so -7 rad reports about +41.07
            // deg.
            return -(((NewData.Raw.Device.Euler.z * 180.0 / Math.PI) / 360.0) - Conversion.Fix((NewData.Raw.Device.Euler.z * 180.0 / Math.PI) / 360.0)) * 360.0;
        }

        protected override double GD_OrientationYaw()
        {
            // Same wrap as pitch, applied to Euler.x and negated.
            return -(((NewData.Raw.Device.Euler.x * 180.0 / Math.PI) / 360.0) - Conversion.Fix((NewData.Raw.Device.Euler.x * 180.0 / Math.PI) / 360.0)) * 360.0;
        }

        protected override double? GD_AccelerationSurge()
        {
            // Returns the value PreParseData left in az; it is not recomputed here.
            return az;
        }

        protected override double? GD_AccelerationHeave()
        {
            return ay;
        }

        protected override double? GD_AccelerationSway()
        {
            return ax;
        }

        [NotAvailable]
        protected override double GD_TrackLength()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TrackPositionPercent()
        {
            return -1.0;
        }

        /// <summary>
        /// Menus are instead reported through IsGameInRace returning false.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return false;
        }

        public TrackmaniaManager()
        {
            // Start only arms the reader's retry timer; the connection happens later on a timer
            // thread, so reads before then throw GameNotStartedException.
            datareader = new TrackmaniaReader();
            datareader.Start();
        }

        /// <summary>
        /// Trims trailing NUL padding first, then surrounding whitespace: a field holding "A01"
        /// followed by NULs returns "A01", and an all-NUL field returns "".
        /// </summary>
        public static string getNameFromBytes(char[] name)
        {
            return new string(name).TrimEnd('\0').Trim();
        }

        public override void Exit()
        {
            // Marks the reader disconnected and stops its retry timer, so later Data calls throw.
            datareader.Stop();
        }

        public override MMF.STelemetry GetDataSample()
        {
            // Boxed as object because FillSharedMemory takes a ref object; the cast unboxes
            // whatever instance it leaves there.
            object rawData = new MMF.STelemetry();
            GameReaderCommon.SharedMemoryHelper.FillSharedMemory(ref rawData);
            return (MMF.STelemetry)rawData;
        }

        /// <summary>
        /// Has a side effect: in any state other than Running or Paused it also clears the lap
        /// count and the last and best lap times.
        /// </summary>
        public override bool IsGameInRace()
        {

            var output = NewData.Raw.Game.State == MMF.EGameState.EState_Running || NewData.Raw.Game.State == MMF.EGameState.EState_Paused;
            if (!output)
            {
                lapNumber = 0;
                bestTime = TimeSpan.Zero;
                lastLapTime = TimeSpan.Zero;;
            }
            return output;
        }

        [NotAvailable]
        protected override int GD_ABSActive()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_ABSLevel()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_AirTemperature()
        {
            return 0;
        }

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return null;
        }

        protected override TimeSpan GD_BestLapTime()
        {
            // Zero until a lap finishes; set only by PreParseData and cleared by IsGameInRace.
            return this.bestTime;
        }

        protected override double GD_Brake()
        {
            // The game gives only an on/off brake flag, so the pedal is reported as 100 or 0.
            return NewData.Raw.Vehicle.InputIsBraking ? 100 : 0;
        }

        [NotAvailable]
        protected override double? GD_BrakeBias()
        {
            return null;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearRight()
        {
            return 0;
        }

        protected override double[] GD_CarCoordinates()
        {
            // World-space translation of the car object, in the order x, y, z.
            return new double[] {
                NewData.Raw.Object.Translation.x,
                NewData.Raw.Object.Translation.y,
                NewData.Raw.Object.Translation.z,
            };
        }

        [NotAvailable]
        protected override double GD_CarDamage1()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_CarDamage2()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_CarDamage3()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_CarDamage4()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_CarDamage5()
        {
            return 0;
        }

        protected override string GD_CarModel()
        {
            // The gameplay variant text stands in for the car model.
            return getNameFromBytes(NewData.Raw.Game.GameplayVariant);
        }

        [NotAvailable]
        protected override double GD_Clutch()
        {
            return 0;
        }

        protected override int GD_CompletedLaps()
        {
            // Counts finished races since the last reset, not laps within a multi-lap race.
            return lapNumber;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            // Outside Running, including right after a finish, this reports zero rather than the
            // final time.
            if (NewData.Raw.Race.State != MMF.ERaceState.ERaceState_Running)
            {
                return TimeSpan.Zero;
            }
            // Race.Time is milliseconds: 45230 becomes 45.23 s.
            return TimeSpan.FromMilliseconds(NewData.Raw.Race.Time);
        }

        protected override int GD_CurrentSectorIndex()
        {
            // Number of checkpoints passed; Convert.ToInt32 throws OverflowException for counts
            // above int.MaxValue.
            return Convert.ToInt32(NewData.Raw.Race.NbCheckpoints);
        }

        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest()
        {
            return null;
        }

        [NotAvailable]
        protected override double? GD_DeltaToSessionBest()
        {
            return null;
        }

        [NotAvailable]
        protected override int GD_DRSAvailable()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_DRSEnabled()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_OilPressure()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_OilTemperature()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_WaterTemperature()
        {
            return 0;
        }

        protected override double GD_EngineTorque()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Black()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Blue()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Checkered()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_White()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Yellow()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_Fuel()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_Throttle()
        {
            // Pedal input scaled by 100: an input of 0.5 reports 50.
            return NewData.Raw.Vehicle.InputGasPedal * 100;
        }

        protected override string GD_Gear()
        {
            // The gear is derived from the speedometer value.
            var speed = GD_SpeedKmh();

            if (speed < 0) return "R";
            // Only an exact 0 yields "N"; a speed such as 5 falls through and yields "0".
            if (speed == 0) return "N";

            // Integer hundreds of the truncated speed: 199.9 becomes 199 and yields "1", and 250
            // yields "2".
            return (((int)speed / 100)).ToString();
        }

        [NotAvailable]
        protected override int GD_IsInPit()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_IsInPitLane()
        {
            return 0;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            // Set by PreParseData on each finish; cleared by IsGameInRace outside a race.
            return this.lastLapTime;
        }

        [NotAvailable]
        protected override double GD_MaxFuel()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_MaxRpm()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_PitLimiterOn()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Position()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_RoadTemperature()
        {
            return 0;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.Vehicle.EngineRpm;
        }

        [NotAvailable]
        protected override TimeSpan GD_SessionTimeLeft()
        {
            return TimeSpan.Zero;
        }

        [NotAvailable]
        protected override string GD_SessionTypeName()
        {
            return "";
        }

        protected override double GD_SpeedKmh()
        {
            // Dashboard speedometer value; GD_Gear depends on it, and its sign drives the "R"
            // case.
            return NewData.Raw.Vehicle.SpeedMeter;
        }

        [NotAvailable]
        protected override int GD_TCActive()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_TCLevel()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_TotalLaps()
        {
            return 0;
        }


        protected override string GD_TrackConfig()
        {
            // The map id text stands in for the track configuration.
            return getNameFromBytes(NewData.Raw.Game.MapId);
        }

        protected override string GD_TrackName()
        {
            return getNameFromBytes(NewData.Raw.Game.MapName);
        }

        protected override double GD_Turbo()
        {
            // The engine turbo ratio is passed through unscaled.
            return NewData.Raw.Vehicle.EngineTurboRatio;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            // Inner, middle and outer tyre temperatures all reuse the per-corner value.
            return GD_TyreTemperatureFrontLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return GD_TyreTemperatureFrontLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return GD_TyreTemperatureFrontLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return GD_TyreTemperatureFrontRight();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return GD_TyreTemperatureFrontRight();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return GD_TyreTemperatureFrontRight();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return GD_TyreTemperatureRearLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return GD_TyreTemperatureRearLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return GD_TyreTemperatureRearLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightInner()
        {
            return GD_TyreTemperatureRearRight();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return GD_TyreTemperatureRearRight();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return GD_TyreTemperatureRearRight();
        }

        [NotAvailable]
        protected override double GD_TyreDirtFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtRearRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreWearFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreWearFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreWearRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreWearRearRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyrePressureFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyrePressureFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyrePressureRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyrePressureRearRight()
        {
            return 0;
        }

        protected override MMF.STelemetry GetNewRawData()
        {
            // Delegates to the reader, which throws GameNotStartedException while not connected.
            return datareader.Data();
        }

        protected override bool IsGamePaused()
        {
            return NewData.Raw.Game.State == MMF.EGameState.EState_Paused;
        }

        protected override bool IsGameRunning()
        {
            // True only once the reader has opened the mapping.
            return datareader.IsRunning;
        }

        /// <summary>
        /// Runs for each sample with OldData and NewData both set. It updates lap bookkeeping and
        /// the acceleration fields that the GD_ methods only read.
        /// </summary>
        protected override void PreParseData()
        {
            if (!sw.IsRunning)
            {
                sw.Start();
            }
            // Fires on the single sample where the race state changes; the next sample has
            // Finished in OldData too, so a lap is not counted twice.
            if (OldData.Raw.Race.State == MMF.ERaceState.ERaceState_Running && NewData.Raw.Race.State == MMF.ERaceState.ERaceState_Finished)
            {
                lapNumber++;
                // The largest checkpoint time in the fixed 125-entry array is taken as the lap
                // time: entries 12000, 25000 and 41000 with the rest 0 give 41 s.
                TimeSpan time = TimeSpan.FromMilliseconds(NewData.Raw.Race.CheckpointTimes.Max());
                // A zero bestTime is treated as unset, so the first finished lap always becomes
                // the best.
                if (time < bestTime || bestTime == TimeSpan.Zero)
                {
                    bestTime = time;
                }
                lastLapTime = time;
            }

            // Requiring a changed Object.Timestamp stops repeated reads of the same physics sample
            // from shifting the velocity history.
            if (NewData.Raw.Race.State == MMF.ERaceState.ERaceState_Running && OldData.Raw.Object.Timestamp != NewData.Raw.Object.Timestamp)
            {
                oldVx = newVx;
                oldVy = newVy;
                oldVz = newVz;
                oldDt = newDt;
                // The products below feed v + 2*(...) with w negated, which rotates Velocity by
                // the conjugate of Rotation, the inverse for a unit quaternion. With the identity
                // quaternion (w=1, x=y=z=0) every product is 0, so newV equals Velocity.
                float qx = - NewData.Raw.Object.Rotation.w * NewData.Raw.Object.Rotation.x;
                float qy = - NewData.Raw.Object.Rotation.w * NewData.Raw.Object.Rotation.y;
                float qz = - NewData.Raw.Object.Rotation.w * NewData.Raw.Object.Rotation.z;
                float qxx = - NewData.Raw.Object.Rotation.x * NewData.Raw.Object.Rotation.x;
                float qxy = NewData.Raw.Object.Rotation.x * NewData.Raw.Object.Rotation.y;
                float qxz = NewData.Raw.Object.Rotation.x * NewData.Raw.Object.Rotation.z;
                float qyy = - NewData.Raw.Object.Rotation.y * NewData.Raw.Object.Rotation.y;
                float qyz = NewData.Raw.Object.Rotation.y * NewData.Raw.Object.Rotation.z;
                float qzz = - NewData.Raw.Object.Rotation.z * NewData.Raw.Object.Rotation.z;
                newVx = 2 * ((qyy + qzz) * NewData.Raw.Object.Velocity.x + (qxy - qz) * NewData.Raw.Object.Velocity.y + (qy + qxz) * NewData.Raw.Object.Velocity.z) + NewData.Raw.Object.Velocity.x;
                newVy = 2 * ((qz + qxy) * NewData.Raw.Object.Velocity.x + (qxx + qzz) * NewData.Raw.Object.Velocity.y + (qyz - qx) * NewData.Raw.Object.Velocity.z) + NewData.Raw.Object.Velocity.y;
                newVz = 2 * ((qxz - qy) * NewData.Raw.Object.Velocity.x + (qx + qyz) * NewData.Raw.Object.Velocity.y + (qxx + qyy) * NewData.Raw.Object.Velocity.z) + NewData.Raw.Object.Velocity.z;

                newDt = TimeSpan.FromMilliseconds(NewData.Raw.Object.Timestamp);

                // Acceleration is skipped on the first sample after a reset (oldDt null) and when
                // timestamps match, avoiding division by zero. Example: vz from 20 to 22 over 20
                // ms gives (22-20)/0.02 = 100.
                if (oldDt != null && newDt != null && TimeSpan.Compare(oldDt.Value, newDt.Value) != 0)
                {
                    var oldDt_ms = (newDt.Value - oldDt.Value).TotalSeconds;
                    ax = (newVx - oldVx) / (float)oldDt_ms;
                    ay = (newVy - oldVy) / (float)oldDt_ms;
                    az = (newVz - oldVz) / (float)oldDt_ms;
                }
            }
            else if (NewData.Raw.Race.State != MMF.ERaceState.ERaceState_Running)
            {
                // Clearing newDt means the first sample of the next race becomes oldDt = null, so
                // no acceleration spans two races.
                newDt = null;
            }
            

            // This runs after the block above with the sign negated, so its result is the one left
            // in ax..az: vz from 20 to 22 over 0.02 s ends as -100. It also runs on calls without
            // a new timestamp, recomputing the same value from the last pair.
            if (oldDt != null && newDt != null && TimeSpan.Compare(oldDt.Value, newDt.Value) != 0)
            {
                var oldDt_ms = (newDt.Value - oldDt.Value).TotalSeconds;
                ax = -(newVx - oldVx) / (float)oldDt_ms;
                ay = -(newVy - oldVy) / (float)oldDt_ms;
                az = -(newVz - oldVz) / (float)oldDt_ms;
            }


            // Outside a running race all three axes report zero, overriding anything computed
            // above.
            if (NewData.Raw.Race.State != MMF.ERaceState.ERaceState_Running)
            {
                ax = 0;
                ay = 0;
                az = 0;
            }
        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector1Time()
        {
            return null;
        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time()
        {
            return null;
        }
    }
}
