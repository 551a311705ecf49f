/*
 * Adapts Automobilista shared-memory telemetry to the GameManagerBase contract. IsGameRunning
 * polls the reader created in the constructor and keeps the newest AMSShared snapshot in lastData.
 * After a failed read it stops reading for two seconds. GetNewRawData then wraps that snapshot
 * together with the first vehicle flagged as the player. The GD_ getters read NewData.Raw (Data
 * for the car's own telemetry, CurrentPlayer for its vehicle entry) and convert Kelvin, m/s and
 * fractions into the values the base expects. PreParseData, GD_Flag_Green and GD_FeedbackData also
 * compare against OldData, the previous sample.
 */
using GameReaderCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TaltaZa.Extensions;
using Feedback = GameReaderCommon.Feedback;
using static RfactorReader.AMS.AMSSharedMemoryReader;

namespace RfactorReader
{
    /// <summary>
    /// The generic arguments make WrapAMS the raw sample type and AMSSharedMemoryReader the reader
    /// type, matching the reader assigned in the constructor.
    /// </summary>
    [GamePakInstallManager(@"_Addons\GamePlugins\Automobilista\install.pak")]
    public class AutomobilistaManager : GameManagerBase<AMS.WrapAMS, AMS.AMSSharedMemoryReader>
    {
        /// <summary>
        /// Time the session phase last switched into GREEN between two samples; it starts at
        /// DateTime.MinValue, so GD_Flag_Green reports 0 until a switch is seen.
        /// </summary>
        DateTime lastGreen;
        /// <summary>
        /// Latest snapshot stored by IsGameRunning; it is null after a failed read, and
        /// GetNewRawData reads it with .Value.
        /// </summary>
        AMS.AMSShared? lastData;
        /// <summary>
        /// Time of the last failed read; IsGameRunning skips reading for 2000 ms after it.
        /// </summary>
        DateTime lasttry;

        [NotAvailable]
        public override bool? GD_PushToPassActive()
        {
            return null;
        }

        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return 0.0;
        }

        protected override int GD_MaxGears()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Green()
        {
            // A green flag counts only on the transition: the new sample must be GREEN and the
            // previous one not, so a session that stays green does not refresh lastGreen.
            if (NewData != null && OldData != null && NewData.Raw.Data.gamePhase == (sbyte)AMS.rfSessionPhase.GREEN && OldData.Raw.Data.gamePhase != (sbyte)AMS.rfSessionPhase.GREEN)
            {
                lastGreen = DateTime.Now;
            }
            // Holds the flag at 1 for five seconds after the transition, e.g. a switch at time t
            // reads 1 until t + 5 s and 0 after that.
            return (DateTime.Now - lastGreen).TotalSeconds < 5 ? 1 : 0;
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

        protected override double GD_TrackLength()
        {
            // Reads lapDist from the shared block (Data), the same value GD_TrackPositionPercent
            // and the opponent list divide each car's lapDist by.
            return NewData.Raw.Data.lapDist;
        }

        protected override double GD_TrackPositionPercent()
        {
            // Player distance over the Data lapDist, e.g. 1500 / 3000 = 0.5; a divisor of zero or
            // below gives -1 instead of dividing.
            return NewData.Raw.Data.lapDist > 0 ? NewData.Raw.CurrentPlayer.lapDist / NewData.Raw.Data.lapDist : -1;
        }

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }
        public AutomobilistaManager()
        {
            // IsGameRunning reads through this reader, so it must exist before the first poll.
            this.datareader = new AMS.AMSSharedMemoryReader();
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }


        public static string GetGear(int gear)
        {
            // Gear 0 becomes "N", -1 becomes "R", and any other value is printed as is, e.g. 3
            // gives "3".
            if (gear == 0) return "N";
            if (gear == -1) return "R";
            return gear.ToString();
        }

        public static string getNameFromBytes(byte[] name)
        {
            // Decodes the buffer as UTF-8, then removes trailing NUL characters and surrounding
            // whitespace, so a buffer of zeros yields an empty string.
            return Encoding.UTF8.GetString(name).TrimEnd('\0').Trim();
        }

        public override void Exit()
        {
        }

        public override AMS.WrapAMS GetDataSample()
        {
            // Builds a placeholder with four wheels, three temperature slots each, and two vehicle
            // entries, so getters that index wheel[0..3] or temperature[0..2], or call Average(),
            // find arrays to work on.
            var data = new AMS.AMSShared();
            var wheels = new AMS.rfWheel[4];
            for (int i = 0; i < 4; i++) wheels[i].temperature = new float[3];
            data.wheel = wheels;
            data.vehicle = new AMS.rfVehicleInfo[2];
            return new AMS.WrapAMS() { Data = data };
        }

        protected override TimeSpan? GD_Sector1Time()
        {
            return TimeSpanFromSeconds(NewData.Raw.CurrentPlayer.curSector1, TimeSpan.Zero);
        }

        protected override TimeSpan? GD_Sector2Time()
        {
            return TimeSpanFromSeconds(NewData.Raw.CurrentPlayer.curSector2, TimeSpan.Zero);
        }

        protected override int GD_CurrentSectorIndex()
        {
            // Sector index 0 is reported as 3; values 1 and 2 pass through unchanged.
            return NewData.Raw.CurrentPlayer.sector != 0 ? NewData.Raw.CurrentPlayer.sector : 3;
        }

        public override bool IsGameInRace()
        {
            // True when the player's entry is flagged. Otherwise it is true only if vehicleName
            // exists and holds a non-zero byte. A null name makes the inner expression null,
            // GetValueOrDefault(true) gives true, and the result is false; an all-zero name gives
            // false the same way.
            return NewData.Raw.CurrentPlayer.isPlayer > 0 ? true : (NewData.Raw.CurrentPlayer.vehicleName?.All(i => i == 0)).GetValueOrDefault(true) != true;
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

        protected override double GD_AirTemperature()
        {
            return NewData.Raw.Data.ambientTemp;
        }

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return null;
        }

        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.CurrentPlayer.bestLapTime, null);
        }

        protected override double GD_Brake()
        {
            // Pedal inputs here, in GD_Clutch and in GD_Throttle are scaled by 100, e.g. 0.5 gives
            // 50.
            return NewData.Raw.Data.unfilteredBrake * 100;
        }

        [NotAvailable]
        protected override double? GD_BrakeBias()
        {
            return null;
        }

        protected override double GD_BrakeTemperatureFrontLeft()
        {
            // Subtracting 273 turns Kelvin into Celsius, e.g. 573 K gives 300; wheel indices 0 to
            // 3 are front-left, front-right, rear-left and rear-right, as the four brake getters
            // show.
            return NewData.Raw.Data.wheel[0].brakeTemp - 273;
        }

        protected override double GD_BrakeTemperatureFrontRight()
        {
            return NewData.Raw.Data.wheel[1].brakeTemp - 273;
        }

        protected override double GD_BrakeTemperatureRearLeft()
        {
            return NewData.Raw.Data.wheel[2].brakeTemp - 273;
        }

        protected override double GD_BrakeTemperatureRearRight()
        {
            return NewData.Raw.Data.wheel[3].brakeTemp - 273;
        }

        protected override double[] GD_CarCoordinates()
        {
            // The z axis is negated here and in the opponent list, so both use the same sign
            // convention.
            return new double[3] { NewData.Raw.Data.pos.x, NewData.Raw.Data.pos.y, -NewData.Raw.Data.pos.z };
        }

        protected override double GD_CarDamage1()
        {
            return 0;
        }

        protected override double GD_CarDamage2()
        {
            return 0;
        }

        protected override double GD_CarDamage3()
        {
            return 0;
        }

        protected override double GD_CarDamage4()
        {
            return 0;
        }

        protected override double GD_CarDamage5()
        {
            return 0;
        }

        protected override string GD_CarModel()
        {
            // Keeps the part of the vehicle name before the first ':'; a name with no ':' is
            // returned whole.
            return getNameFromBytes(NewData.Raw.CurrentPlayer.vehicleName).Split(':').First();
        }

        protected override double GD_Clutch()
        {
            return NewData.Raw.Data.unfilteredClutch * 100;
        }

        protected override int GD_CompletedLaps()
        {
            return NewData.Raw.CurrentPlayer.totalLaps;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            // Elapsed lap time is session time minus the player's lap start, e.g. 125.4 - 100.0 =
            // 25.4 s; PreParseData uses the same difference.
            return TimeSpanFromSeconds((NewData.Raw.Data.currentET - NewData.Raw.CurrentPlayer.lapStartET), null);
        }

        protected override double? GD_DeltaToAllTimeBest()
        {
            return null;
        }

        protected override double? GD_DeltaToSessionBest()
        {
            return null;
        }

        protected override int GD_DRSAvailable()
        {
            // DRS counts as available only in the DRS_AVAIL state.
            return NewData.Raw.Data.drsState == (int)AMS.rfDrsState.DRS_AVAIL ? 1 : 0;
        }

        [NotAvailable]
        protected override int GD_DRSEnabled()
        {
            return NewData.Raw.Data.drsActive > 0 ? 1 : 0;
        }

        protected override double GD_OilPressure()
        {
            return 0;
        }

        protected override double GD_OilTemperature()
        {
            return NewData.Raw.Data.engineOilTemp;
        }

        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.Data.engineWaterTemp;
        }

       

        [NotAvailable]
        protected override double GD_EngineTorque()
        {
            return 0.0;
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
        protected override int GD_Flag_Orange()
        {
            return 0;
        }

        protected override int GD_Flag_Yellow()
        {
            // Yellow when any sector flag equals 1, whichever sector it is.
            return NewData.Raw.Data.sectorFlag.Any(i => i == 1) ? 1 : 0;
        }

        protected override double GD_Fuel()
        {
            return NewData.Raw.Data.fuel;
        }

        protected override double GD_Throttle()
        {
            return NewData.Raw.Data.unfilteredThrottle * 100;
        }

        protected override string GD_Gear()
        {
            return GetGear(NewData.Raw.Data.gear);
        }

        protected override int GD_IsInPit()
        {
            // Pit and pit lane both read inPits, so they always agree; GD_PitLimiterOn returns the
            // same value.
            return (NewData.Raw.CurrentPlayer.inPits > 0) ? 1 : 0;
        }

        protected override int GD_IsInPitLane()
        {
            return (NewData.Raw.CurrentPlayer.inPits > 0) ? 1 : 0;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.CurrentPlayer.lastLapTime, null);
        }

        [NotAvailable]
        protected override double GD_MaxFuel()
        {
            return 100;
        }

        protected override double GD_MaxRpm()
        {
            // Maximum RPM values of 100 or less are reported as 0.
            return NewData.Raw.Data.engineMaxRPM > 100.0 ? NewData.Raw.Data.engineMaxRPM : 0.0;
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }

        protected override List<Opponent> GD_Opponents()
        {


            // Only vehicles with control above zero, plus the player, become opponents, in the
            // order of the vehicle array.
            return NewData.Raw.Data.vehicle.Where(i => i.control > 0 || i.isPlayer > 0).Select(
                i =>
                {
                    var o = new Opponent();
                    o.Coordinates = new double[3] { i.pos.x, i.pos.y, -i.pos.z };
                    o.Name = getNameFromBytes(i.driverName);
                    o.CarName = getNameFromBytes(i.vehicleName);
                    o.CarClass = getNameFromBytes(i.vehicleClass);
                    o.Position = i.place;
                    o.IsPlayer = i.isPlayer > 0;
                    o.BestLapTime = TimeSpanFromSeconds(i.bestLapTime, TimeSpan.Zero);
                    o.IsCarInPit = i.inPits > 0;
                    o.IsCarInPitLane = i.inPits > 0;
                    o.LastLapTime = TimeSpanFromSeconds(i.lastLapTime, TimeSpan.Zero);
                    // GD_CompletedLaps treats totalLaps as completed laps, so the lap in progress
                    // is totalLaps + 1.
                    o.CurrentLap = i.totalLaps + 1;
                    // Same ratio as GD_TrackPositionPercent, e.g. 750 / 3000 = 0.25.
                    o.TrackPositionPercent = i.lapDist / NewData.Raw.Data.lapDist;

                    // Sector and lap times arrive in seconds and go to SectorTimes.FromTimes in
                    // milliseconds, e.g. 32.5 gives 32500; the current lap passes only its two
                    // sector times.
                    o.BestLapSectorTimes = SectorTimes.FromTimes((double?)(i.bestSector1 * 1000), (double?)(i.bestSector2 * 1000), (double?)(i.bestLapTime * 1000));
                    o.LastLapSectorTimes = SectorTimes.FromTimes((double?)(i.lastSector1 * 1000), (double?)(i.lastSector2 * 1000), (double?)(i.lastLapTime * 1000));
                    o.CurrentLapSectorTimes = SectorTimes.FromTimes((double?)(i.curSector1 * 1000), (double?)(i.curSector2 * 1000));
                    // Speed is the magnitude of local velocity times 3.6, e.g. (3, 4, 0) m/s gives
                    // 5 m/s, which is 18 km/h.
                    o.Speed = Math.Sqrt((i.localVel.x * i.localVel.x) + (i.localVel.y * i.localVel.y) + (i.localVel.z * i.localVel.z)) * 3.6;
                    return o;
                }).ToList();

        }

        protected override int GD_PitLimiterOn()
        {
            // Reports pit status as the limiter state.
            return GD_IsInPit();
        }

        protected override int GD_Position()
        {
            return NewData.Raw.CurrentPlayer.place;
        }

        protected override double GD_RoadTemperature()
        {
            // Uses ambientTemp, the same field as GD_AirTemperature.
            return NewData.Raw.Data.ambientTemp;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.Data.engineRPM;
        }

        protected override TimeSpan GD_SessionTimeLeft()
        {
            // Time left comes from endET when it is set. Without it, a lap-limited session
            // (GD_TotalLaps above 0) gets 0 and any other session falls back to 3630 seconds; e.g.
            // endET 1800 and currentET 600 give 1200 s.
            int totalLaps = GD_TotalLaps();
            float defaultSessionLength = 3630f;
            float endET = NewData.Raw.Data.endET > 0 ? NewData.Raw.Data.endET : (totalLaps > 0 ? 0f : defaultSessionLength);
            float currentET = NewData.Raw.Data.currentET;
            return TimeSpan.FromSeconds(endET > 0 ? endET - currentET : 0f);
        }

        protected override string GD_SessionTypeName()
        {
            // The four practice, four qualify and four race values each collapse into one label;
            // any unlisted value gives an empty string.
            return NewData.Raw.Data.session switch
            {
                (int)AMS.rfSessionType.TESTDAY => "Test day",
                >= (int)AMS.rfSessionType.PRACTICE1 and <= (int)AMS.rfSessionType.PRACTICE4 => "Practice",
                >= (int)AMS.rfSessionType.QUALIFY1 and <= (int)AMS.rfSessionType.QUALIFY4 => "Qualify",
                (int)AMS.rfSessionType.WARMUP => "Warmup",
                >= (int)AMS.rfSessionType.RACE1 and <= (int)AMS.rfSessionType.RACE4 => "Race",
                _ => "",
            };
        }

        protected override double GD_SpeedKmh()
        {
            // Scaling by 3.6 turns m/s into km/h, e.g. 20 gives 72.
            return NewData.Raw.Data.speed * 3.6;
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

        protected override int GD_TotalLaps()
        {
            // Lap counts above 9999 are reported as 0, which GD_SessionTimeLeft treats as a
            // session without a lap count.
            return (NewData.Raw.Data.maxLaps > 9999) ? 0 : NewData.Raw.Data.maxLaps;
        }

        protected override string GD_TrackConfig()
        {
            return null;
        }

        protected override string GD_TrackName()
        {
            return getNameFromBytes(NewData.Raw.Data.trackName);
        }

        protected override double GD_Turbo()
        {
            return 0.0;
        }

        protected override double GD_TyreTemperatureFrontLeft()
        {
            // Averages the three tread readings, e.g. 353, 358 and 363 K give 358, which is 85
            // after subtracting 273.
            return NewData.Raw.Data.wheel[0].temperature.Average() - 273;
        }

        protected override double GD_TyreTemperatureFrontRight()
        {
            return NewData.Raw.Data.wheel[1].temperature.Average() - 273;
        }

        protected override double GD_TyreTemperatureRearLeft()
        {
            return NewData.Raw.Data.wheel[2].temperature.Average() - 273;
        }

        protected override double GD_TyreTemperatureRearRight()
        {
            return NewData.Raw.Data.wheel[3].temperature.Average() - 273;
        }

        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            // On left wheels index 2 is read as inner and index 0 as outer; the right-wheel
            // getters use the opposite order.
            return NewData.Raw.Data.wheel[0].temperature[2] - 273;
        }

        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return NewData.Raw.Data.wheel[0].temperature[1] - 273;
        }

        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return NewData.Raw.Data.wheel[0].temperature[0] - 273;
        }

        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return NewData.Raw.Data.wheel[1].temperature[0] - 273;
        }

        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return NewData.Raw.Data.wheel[1].temperature[1] - 273;
        }

        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return NewData.Raw.Data.wheel[1].temperature[2] - 273;
        }

        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return NewData.Raw.Data.wheel[2].temperature[2] - 273;
        }

        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return NewData.Raw.Data.wheel[2].temperature[1] - 273;
        }

        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return NewData.Raw.Data.wheel[2].temperature[0] - 273;
        }

        protected override double GD_TyreTemperatureRearRightInner()
        {
            return NewData.Raw.Data.wheel[3].temperature[0] - 273;
        }

        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return NewData.Raw.Data.wheel[3].temperature[1] - 273;
        }

        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return NewData.Raw.Data.wheel[3].temperature[2] - 273;
        }

        protected override double GD_TyreDirtFrontLeft()
        {
            return 0;
        }

        protected override double GD_TyreDirtFrontRight()
        {
            return 0;
        }

        protected override double GD_TyreDirtRearLeft()
        {
            return 0;
        }

        protected override double GD_TyreDirtRearRight()
        {
            return 0;
        }

        protected override double GD_TyreWearFrontLeft()
        {
            // Wear is scaled by 100, e.g. 0.85 gives 85.
            return NewData.Raw.Data.wheel[0].wear * 100;
        }

        protected override double GD_TyreWearFrontRight()
        {
            return NewData.Raw.Data.wheel[1].wear * 100;
        }

        protected override double GD_TyreWearRearLeft()
        {
            return NewData.Raw.Data.wheel[2].wear * 100;
        }

        protected override double GD_TyreWearRearRight()
        {
            return NewData.Raw.Data.wheel[3].wear * 100;
        }

        protected override double GD_TyrePressureFrontLeft()
        {
            // 0.000145038 is psi per pascal, so with the extra factor of 1000 a reading in
            // kilopascals comes out in psi, e.g. 180 gives about 26.1.
            return NewData.Raw.Data.wheel[0].pressure * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureFrontRight()
        {
            return NewData.Raw.Data.wheel[1].pressure * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureRearLeft()
        {
            return NewData.Raw.Data.wheel[2].pressure * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureRearRight()
        {
            return NewData.Raw.Data.wheel[3].pressure * 0.000145038 * 1000;
        }

        protected override AMS.WrapAMS GetNewRawData()
        {
            // Wraps the snapshot stored by IsGameRunning; lastData.Value throws when the last read
            // failed, so this depends on IsGameRunning having returned true. CurrentPlayer is the
            // first vehicle with isPlayer set, or a default entry if none is.
            return new AMS.WrapAMS()
            {
                Data = lastData.Value,
                CurrentPlayer = lastData.Value.vehicle.FirstOrDefault(i => i.isPlayer > 0)
            };
        }

        protected override bool IsGamePaused()
        {
            // An inRealtime value of zero or below counts as paused.
            return NewData.Raw.Data.inRealtime <= 0;
        }

        protected override bool IsGameRunning()
        {

            // After a failure, calls within 2000 ms return false without reading; lasttry is only
            // set on failure, so successful polls are never held back.
            if(lasttry.AddMilliseconds(2000) > DateTime.Now)
            {
                return false;
            }
            try
            {
                // The as cast yields null for any other type, and reading .data then throws into
                // the catch, which treats it like a failed read.
                var latest = datareader.ReadGameData(false) as AMSStructWrapper;
                lastData = latest.data;
            }
            catch
            {
                lastData = null;
                lasttry = DateTime.Now;
            }
            return lastData != null;
        }

        protected override void PreParseData()
        {
            // Needs a previous sample, so the first parse does nothing.
            if (data.OldData != null)
            {
                var realtimeCurrentLapTime = TimeSpanFromSeconds(NewData.Raw.Data.currentET - NewData.Raw.CurrentPlayer.lapStartET, null);
                // When the previous lap time exceeds the one computed now by less than a second,
                // it is lowered to just under the new value so the series never steps backwards. A
                // larger drop is left alone. For example, old 45.3 s and new 45.1 s give a diff of
                // -0.2 and the old value is rewritten, while old 90.0 s and new 0.2 s stay as they
                // are.
                if (data.OldData.CurrentLapTime > realtimeCurrentLapTime)
                {
                    var diff = (realtimeCurrentLapTime - data.OldData.CurrentLapTime).TotalSeconds;
                    if (Math.Abs(diff) < 1)
                    {
                        data.OldData.CurrentLapTime = realtimeCurrentLapTime - TimeSpan.FromMilliseconds(0.001);
                    }
                }
            }
        }
        protected override Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            // Lists the feedback channels this reader supplies; every other flag keeps its
            // default.
            return new Feedback.FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                RPM = true,
                Speed = true,
                WheelsRumble = true,
                WheelsOnKerbs = true,
                Yaw = true,
                Pitch = true,
                Roll = true,
                WheelsSlip = true,
                WheelsRPS = true,
                SuspensionVelocity = true,
                Sway = true,
                Surge = true,
                Heave = true,
                GroundSpeed = true,
                LocalVelocity = true,
                HasTrackLength = true,
                HasTrackProgression = true,
            };
        }

        protected override double? GD_GroundSpeedKmH()
        {
            // Passes the local velocity components to FeedbackData.ToSpeed and scales the result
            // by 3.6 for km/h.
            return Feedback.FeedbackData.ToSpeed(NewData.Raw.Data.localVel.x, NewData.Raw.Data.localVel.y, NewData.Raw.Data.localVel.z) * 3.6;
        }

        protected override Feedback.FeedbackData GD_FeedbackData()
        {
            var rtn = new Feedback.FeedbackData();
            // When the game is not running or there is no previous sample, the result keeps its
            // defaults apart from DefaultMaxSpeed, since suspension velocity needs two samples.
            rtn.DefaultMaxSpeed = 150;

            if (data.GameRunning && data.GameOldData!= null)
            {
                for (int i = 0; i < 4; i++)
                {
                    // Slip is the lost grip fraction minus 0.25, e.g. gripFract 1 gives -0.25 and
                    // 0.5 gives 0.25.
                    rtn.WheelSlip[i] = Math.Abs((1 - NewData.Raw.Data.wheel[i].gripFract)) - 0.25;
                    // Negated rotation times 57.29 converts radians per second to degrees per
                    // second, and dividing by 360 gives revolutions per second, e.g. -62.83 gives
                    // about 10.
                    rtn.WheelRPS[i] = ((-NewData.Raw.Data.wheel[i].rotation) * 57.29) / 360;
                    // Rumble is 1 when the surface type number lies between 2 and 5, as decided by
                    // the Between extension.
                    rtn.WheelRumble[i] = ((double)NewData.Raw.Data.wheel[i].surfaceType).Between(2, 5) ? 1 : 0;
                    // Suspension velocity is deflection change over the time between packets;
                    // identical packet times leave it at its default.
                    rtn.SuspensionVelocity[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : (NewData.Raw.Data.wheel[i].suspensionDeflection - OldData.Raw.Data.wheel[i].suspensionDeflection) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    // Fills SuspensionVelocityMs with the same deflection rate and the same guard
                    // for equal packet times.
                    rtn.SuspensionVelocityMs[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : (NewData.Raw.Data.wheel[i].suspensionDeflection - OldData.Raw.Data.wheel[i].suspensionDeflection) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    // Grass and sand count here; kerbs are flagged separately on the next line.
                    rtn.WheelInGrassOrGravel[i] = ((int)NewData.Raw.Data.wheel[i].surfaceType).In((int)GameReaderCommon.Feedback.SurfaceType.grass, (int)GameReaderCommon.Feedback.SurfaceType.sand);
                    rtn.WheelsOnKerbs[i] = NewData.Raw.Data.wheel[i].surfaceType == (int)GameReaderCommon.Feedback.SurfaceType.kerb;
                }
                // Velocity axes are reordered and signed as -z, -x, then y.
                rtn.LocalVelocity = new Feedback.LocalVelocity(-NewData.Raw.Data.localVel.z, -NewData.Raw.Data.localVel.x, NewData.Raw.Data.localVel.y);
               
                
            }

            return rtn;
        }

        protected override double GD_OrientationPitch()
        {
            // oriX, oriY and oriZ are the rows of the rotation matrix; each angle uses atan2 and
            // 57.296 degrees per radian.
            AMS.rfVec3[] mRotationMatrix = new[] { data.GameNewData.Raw.Data.oriX, data.GameNewData.Raw.Data.oriY, data.GameNewData.Raw.Data.oriZ };

            // Pitch sets the y row's z term against the length of the other two rows' z terms; the
            // negations inside the square root cancel.
            return ((float)Math.Atan2(-mRotationMatrix[1].z, Math.Sqrt(-mRotationMatrix[0].z * -mRotationMatrix[0].z + -mRotationMatrix[2].z * -mRotationMatrix[2].z))) * 57.296f;
        }

        protected override double GD_OrientationRoll()
        {
            AMS.rfVec3[] mRotationMatrix = new[] { data.GameNewData.Raw.Data.oriX, data.GameNewData.Raw.Data.oriY, data.GameNewData.Raw.Data.oriZ };

            // Roll uses the x terms the same way and is then negated.
            return -((float)Math.Atan2(mRotationMatrix[1].x, Math.Sqrt(mRotationMatrix[0].x * mRotationMatrix[0].x + mRotationMatrix[2].x * mRotationMatrix[2].x))) * 57.296f;
        }

        protected override double GD_OrientationYaw()
        {
            AMS.rfVec3[] mRotationMatrix = new[] { data.GameNewData.Raw.Data.oriX, data.GameNewData.Raw.Data.oriY, data.GameNewData.Raw.Data.oriZ };

            // Yaw is the negated heading from the z terms of the x and z rows, e.g. oriX.z 0 and
            // oriZ.z 1 give 0°, while oriX.z 1 and oriZ.z 0 give -90°.
            return -((float)Math.Atan2(mRotationMatrix[0].z, mRotationMatrix[2].z)) * 57.296f;
        }

        protected override double? GD_AccelerationSway()
        {
            // Acceleration axes map directly, x to sway, y to heave and z to surge, without the
            // sign changes used for velocity.
            return NewData.Raw.Data.localAccel.x;
        }

        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.Data.localAccel.y;
        }

        protected override double? GD_AccelerationSurge()
        {
            return NewData.Raw.Data.localAccel.z;
        }
    }
}
