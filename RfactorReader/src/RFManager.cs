/*
 * Maps the rFactor 1 shared-memory struct onto the common GD_ getters of GameManagerBase.
 * IsGameRunning reads the struct through RF1SharedMemoryReader and keeps it in lastData, waiting
 * 2000 ms before retrying after a failed read. GetNewRawData wraps lastData and picks the player's
 * vehicle, and the getters then read NewData.Raw; the green flag, suspension velocity and lap-time
 * smoothing also compare it with OldData. GetNewRawData depends on IsGameRunning having stored a
 * value first, because lastData.Value throws InvalidOperationException when lastData is null. The
 * three small subclasses add no code and reuse every mapping under their own type names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CrewChiefV4.rFactor1;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using log4net;
using rFactor1Data;
using RfactorReader.RF1;
using TaltaZa.Extensions;

namespace RfactorReader
{
    /// <summary>
    /// Empty subclass; it inherits all of RFManager's behaviour and carries the same
    /// install-package attribute.
    /// </summary>
    [GamePakInstallManager("_Addons\\GamePlugins\\RFactor1\\install.pak", null, null)]
    public class StockCarExtremeManager : RFManager
    {
        public StockCarExtremeManager()
        {
        }
    }

    [GamePakInstallManager("_Addons\\GamePlugins\\RFactor1\\install.pak", null, null)]
    public class FormulaTruck2013Manager : RFManager
    {
        public FormulaTruck2013Manager()
        {
        }
    }

    [GamePakInstallManager("_Addons\\GamePlugins\\RFactor1\\install.pak", null, null)]
    public class CopaPetrobrasDeMarcasManager : RFManager
    {
        public CopaPetrobrasDeMarcasManager()
        {
        }
    }

    [GamePakInstallManager("_Addons\\GamePlugins\\RFactor1\\install.pak", null, null)]
    public class RFManager : GameManagerBase<Wrap, RF1SharedMemoryReader>
    {
        /// <summary>
        /// Latest struct read in IsGameRunning. It is null after a failed read, and GetNewRawData
        /// must not run in that state.
        /// </summary>
        private rfShared? lastData;
        /// <summary>
        /// Time of the last failed read. IsGameRunning skips reading for 2000 ms after it; a
        /// successful read does not change it.
        /// </summary>
        private DateTime lasttry;
        /// <summary>
        /// Moment the green phase started, stamped by GD_Flag_Green. Its default value is
        /// DateTime.MinValue, so the flag stays 0 until the first transition.
        /// </summary>
        private DateTime lastGreen;

        /// <summary>
        /// Getters marked NotAvailable return constants, apart from GD_Flag_Green, which computes a
        /// value.
        /// </summary>
        [NotAvailable]
        public override bool? GD_PushToPassActive()
        {
            return null;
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
        protected override int GD_Flag_Orange()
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
        /// The lapDist of the shared block is used as the track length. GD_TrackPositionPercent and
        /// the opponent list divide by it.
        /// </summary>
        protected override double GD_TrackLength()
        {
            return NewData.Raw.Data.lapDist;
        }

        /// <summary>
        /// Divides the player's lap distance by the track length. For example, 1500 / 5000 gives
        /// 0.3. The method returns -1 when the track length is 0 or below, so no division by zero
        /// happens here.
        /// </summary>
        protected override double GD_TrackPositionPercent()
        {
            if (NewData.Raw.Data.lapDist > 0)
                return NewData.Raw.CurrentPlayer.lapDist / NewData.Raw.Data.lapDist;
            return -1;
        }

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        public RFManager()
            : base()
        {
            // The reader created here is the one IsGameRunning polls.
            datareader = new RF1SharedMemoryReader();

        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        /// <summary>
        /// Maps 0 to "N" and -1 to "R"; any other value prints as its number, so 3 gives "3" and -2
        /// gives "-2".
        /// </summary>
        public static string GetGear(int gear)
        {
            if (gear == 0) return "N";
            if (gear == -1) return "R";

            return gear.ToString();
        }

        /// <summary>
        /// Decodes a fixed-size byte buffer as UTF-8, then strips trailing NUL padding and
        /// surrounding whitespace. For example, the bytes of "Monza" followed by three zeros give
        /// "Monza".
        /// </summary>
        public static string getNameFromBytes(byte[] name)
        {
            return Encoding.UTF8.GetString(name).TrimEnd((Char)0).Trim();
        }

        public override void Exit()
        {
        }

        /// <summary>
        /// Builds a sample with four wheels, each holding a 3-element temperature array, because
        /// the tyre getters average the array and index 0 to 2. It also has two empty vehicle
        /// slots.
        /// </summary>
        public override Wrap GetDataSample()
        {
            var wheel = new rfWheel[4];
            for (int i = 0; i < 4; i++)
            {
                wheel[i].temperature = new float[3];
            }

            return new Wrap() { Data = new rfShared() { wheel = wheel, vehicle = new rfVehicleInfo[2] }, CurrentPlayer= new rfVehicleInfo() };
        }

        protected override TimeSpan? GD_Sector1Time()
        {
            return TimeSpanFromSeconds(NewData.Raw.CurrentPlayer.curSector1, TimeSpan.Zero);
        }

        protected override TimeSpan? GD_Sector2Time()
        {
            return TimeSpanFromSeconds(NewData.Raw.CurrentPlayer.curSector2, TimeSpan.Zero);
        }

        /// <summary>
        /// A sector value of 0 is reported as 3 and other values pass through, so 0 gives 3 and 2
        /// gives 2.
        /// </summary>
        protected override int GD_CurrentSectorIndex()
        {
            if (NewData.Raw.CurrentPlayer.sector == 0)
                return 3;
            return NewData.Raw.CurrentPlayer.sector;
        }

        /// <summary>
        /// True when the player flag is set or the player's vehicleName holds any non-zero byte. A
        /// null name counts as empty. When no vehicle is flagged, CurrentPlayer is the default
        /// struct, so the result is false.
        /// </summary>
        public override bool IsGameInRace()
        {
            return NewData.Raw.CurrentPlayer.isPlayer > 0 || !(NewData.Raw.CurrentPlayer.vehicleName?.All(i => i == 0) ?? true);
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
            return TimeSpanFromSeconds(NewData.Raw.CurrentPlayer.bestLapTime);
        }

        protected override double GD_Brake()
        {
            // Scales the unfiltered pedal value by 100, so 0.35 becomes 35. Clutch and throttle
            // use the same scaling.
            return NewData.Raw.Data.unfilteredBrake * 100;
        }

        [NotAvailable]
        protected override double? GD_BrakeBias()
        {
            return null;
        }

        protected override double GD_BrakeTemperatureFrontLeft()
        {
            // Converts to Celsius by subtracting 273. Indices 0 to 3 serve front left, front
            // right, rear left and rear right throughout this class.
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
            // The z component is negated. Opponent coordinates and LocalVelocity use the same
            // flip, so all positions share one sign convention.
            return new double[] { NewData.Raw.Data.pos.x, NewData.Raw.Data.pos.y, -NewData.Raw.Data.pos.z };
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
            // Keeps the vehicle name up to the first colon, so "Car A:Team" gives "Car A". A name
            // without a colon is returned whole.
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
            // Lap time is the session clock currentET minus the player's lapStartET. PreParseData
            // repeats this formula to smooth the previous frame's value.
            return TimeSpanFromSeconds((float)NewData.Raw.Data.currentET - NewData.Raw.CurrentPlayer.lapStartET);
        }

        protected override double? GD_DeltaToAllTimeBest()
        {
            return null;
        }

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
            return 0f;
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
        protected override int GD_Flag_Green()
        {
            // Detects the frame where gamePhase changes to GreenFlag while the previous frame was
            // not green, and records that moment.
            if (data != null && NewData != null && OldData != null && NewData.Raw.Data.gamePhase == (int)GamePhase.GreenFlag && OldData.Raw.Data.gamePhase != (int)GamePhase.GreenFlag)
                lastGreen = DateTime.UtcNow;

            // Reports 1 for five seconds after the recorded change and 0 otherwise.
            return (DateTime.UtcNow -lastGreen).TotalSeconds< 5 ? 1:0;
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

        protected override int GD_Flag_Yellow()
        {
            // Yellow is set when any entry of sectorFlag equals 1; other values are ignored.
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
            // Pit and pit lane both come from the same inPits field, so the two getters always
            // agree.
            return NewData.Raw.CurrentPlayer.inPits > 0?1:0;
        }

        protected override int GD_IsInPitLane()
        {
            return NewData.Raw.CurrentPlayer.inPits > 0 ? 1 : 0;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.CurrentPlayer.lastLapTime);
        }

        [NotAvailable]
        protected override double GD_MaxFuel()
        {
            return 100;
        }

        protected override double GD_MaxRpm()
        {
            // Values of 100 or below are reported as 0; for example, 90 gives 0 and 8000 gives
            // 8000.
            return NewData.Raw.Data.engineMaxRPM>100?NewData.Raw.Data.engineMaxRPM:0;
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }

        protected override List<Opponent> GD_Opponents()
        {
            // Keeps vehicles with control greater than 0 or the player flag set, so the player
            // appears in the list with IsPlayer true. Entries with neither are skipped.
            return NewData.Raw.Data.vehicle.Where(i => i.control > 0 || i.isPlayer > 0).Select(i =>
            {
                var opp = new Opponent();
                opp.Coordinates = new double[] { i.pos.x, i.pos.y, -i.pos.z };
                opp.Name = getNameFromBytes(i.driverName);
                opp.CarName = getNameFromBytes(i.vehicleName);
                opp.CarClass = getNameFromBytes(i.vehicleClass);
                opp.Position = i.place;
                opp.IsPlayer = i.isPlayer > 0;
                opp.BestLapTime = TimeSpanFromSeconds(i.bestLapTime, TimeSpan.Zero);
                opp.IsCarInPit = i.inPits > 0;
                opp.IsCarInPitLane = i.inPits > 0;
                opp.LastLapTime = TimeSpanFromSeconds(i.lastLapTime, TimeSpan.Zero);
                // totalLaps is also the completed-lap count in GD_CompletedLaps, so the lap in
                // progress is that value plus 1.
                opp.CurrentLap = i.totalLaps + 1;
                opp.TrackPositionPercent = (i.lapDist / NewData.Raw.Data.lapDist);
                // Times in seconds are multiplied by 1000 before being passed to
                // SectorTimes.FromTimes. The best and last laps pass two sectors and the full lap;
                // the current lap passes only its two sectors.
                opp.BestLapSectorTimes=SectorTimes.FromTimes((i.bestSector1  * 1000), (i.bestSector2  * 1000), (i.bestLapTime * 1000));
                opp.LastLapSectorTimes=SectorTimes.FromTimes((i.lastSector1  * 1000), (i.lastSector2  * 1000), (i.lastLapTime  * 1000));
                opp.CurrentLapSectorTimes =SectorTimes.FromTimes((i.curSector1  * 1000), (i.curSector2 * 1000));

                // Takes the magnitude of the local velocity vector and multiplies by 3.6, so 30
                // gives 108.
                opp.Speed = Math.Sqrt((i.localVel.x * i.localVel.x) + (i.localVel.y * i.localVel.y) + (i.localVel.z * i.localVel.z))*3.6;
                return opp;
            }).ToList();
        }

        protected override int GD_PitLimiterOn()
        {
            // The pit limiter is reported as on exactly when the car is in the pits.
            return GD_IsInPit();
        }

        protected override int GD_Position()
        {
            return NewData.Raw.CurrentPlayer.place;
        }

        protected override double GD_RoadTemperature()
        {
            // Road temperature reuses the ambient temperature, so it equals GD_AirTemperature.
            return NewData.Raw.Data.ambientTemp;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.Data.engineRPM;
        }

        protected override TimeSpan GD_SessionTimeLeft()
        {
            // Time left starts from endET when that is positive. Otherwise it is 0 for a race with
            // a lap limit, or a 3630-second default when there is no limit.
            var laps  = GD_TotalLaps();
            var defaultRaceTime = 3630f;
            var v = NewData.Raw.Data.endET > 0 ? NewData.Raw.Data.endET : (laps > 0 ? 0 : defaultRaceTime);
            // Values above int.MaxValue are treated as having no end time.
            if (v > 2147483647)
                v = 0;
            var has = v > 0;
            var cur = NewData.Raw.Data.currentET;
            // For example, endET 1800 and currentET 600 give 20 minutes. A zero end value yields
            // TimeSpan.Zero rather than a negative time.
            return TimeSpan.FromSeconds(has ? (v- cur)  : 0);
        }

        protected override string GD_SessionTypeName()
        {

            // Several numbered sessions collapse into one name. A value that matches no case falls
            // through to an empty string.
            switch ((GameSession)NewData.Raw.Data.session)
            {
                case GameSession.TestDay:
                    return "Test day";
                case GameSession.PracticeOne:
                case GameSession.PracticeTwo:
                case GameSession.PracticeThree:
                case GameSession.PracticeFour:
                    return "Practice";
                case GameSession.QualifyOne:
                case GameSession.QualifyTwo:
                case GameSession.QualifyThree:
                case GameSession.QualifyFour:
                    return "Qualify";
                case GameSession.WarmUp:
                    return "Warmup";
                case GameSession.RaceOne:
                case GameSession.RaceTwo:
                case GameSession.RaceThree:
                case GameSession.RaceFour:
                    return "Race";

            }
            return "";
        }

        protected override double GD_SpeedKmh()
        {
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
            // A maxLaps above 9999 is treated as having no lap limit and gives 0; 20 gives 20.
            if (NewData.Raw.Data.maxLaps <= 9999)
                return NewData.Raw.Data.maxLaps;
            return 0;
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
            return 0;
        }

        protected override double GD_TyreTemperatureFrontLeft()
        {
            // Averages the three temperature readings of the wheel, then subtracts 273.
            return  NewData.Raw.Data.wheel[0].temperature.Average() - 273;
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


        /// <summary>
        /// On the left wheels, inner is index 2 and outer is index 0. The right wheels use the
        /// opposite order, with inner at 0 and outer at 2.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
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

        /// <summary>
        /// Right wheels reverse the left-side indexing: inner is index 0 and outer is index 2.
        /// </summary>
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
            // Scales wear by 100, so 0.85 becomes 85.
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
            // Multiplying by 0.000145038 × 1000 (0.145038) converts kPa to psi; 200 becomes about
            // 29.0.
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

        protected override Wrap GetNewRawData()
        {
            // CurrentPlayer is the first vehicle whose isPlayer is positive, or a default struct
            // when none is flagged.
            return new Wrap()
            {
                Data = lastData.Value,
                CurrentPlayer = lastData.Value.vehicle.FirstOrDefault(i => i.isPlayer > 0)
            };
        }

        protected override bool IsGamePaused()
        {
            // The game counts as paused whenever inRealtime is 0 or below.
            return NewData.Raw.Data.inRealtime <= 0;
        }

        protected override bool IsGameRunning()
        {
            // Within 2000 ms after a failed read, the method returns false without touching the
            // reader.
            if (lasttry.AddMilliseconds(2000) > DateTime.UtcNow)
                return false;
            try
            {
                var r = datareader.ReadGameData(false);
                // When the result is not an RF1StructWrapper, e is null and the next line throws.
                // The catch below then handles it as a failed read.
                var e = (r as RF1SharedMemoryReader.RF1StructWrapper);
                lastData = e.data;
            }
            catch
            {
                lastData = null;
                // Only failures stamp lasttry, so after a success the reader is polled on every
                // call.
                lasttry = DateTime.UtcNow;
            }
            return lastData.HasValue;
        }

        protected override void PreParseData()
        {
            // Smooths the previous frame's lap time when the newly computed time is slightly
            // lower. For example, an old 45.30 s against a new 45.25 s resets the old value to
            // just under 45.25. Drops of 1 s or more, such as at a lap start, are left unchanged.
            if (data.OldData != null)
            {
                var LapTimePrevious = TimeSpanFromSeconds((float)NewData.Raw.Data.currentET - NewData.Raw.CurrentPlayer.lapStartET);
                if (data.OldData.CurrentLapTime > LapTimePrevious)
                {
                    if (Math.Abs((LapTimePrevious - data.OldData.CurrentLapTime).TotalSeconds) < 1)
                        data.OldData.CurrentLapTime = LapTimePrevious - TimeSpan.FromMilliseconds(0.001);
                }
            }
        }

        protected override GameReaderCommon.Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            // Every feedback channel listed is reported as available except WheelsSpeed.
            return new GameReaderCommon.Feedback.FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                RPM = true,
                Speed= true,
                WheelsRumble= true,
                WheelsOnKerbs = true,
                Yaw=true,
                Pitch=true,
                Roll=true,
                WheelsSlip=true,
                WheelsSpeed=false,
                SuspensionVelocity = true,
                WheelsRPS=true,
                Sway=true,
                Surge=true,
                Heave=true,
                GroundSpeed=true,
                LocalVelocity=true,
                HasTrackLength=true,
                HasTrackProgression=true,
            };
        }

        protected override double? GD_GroundSpeedKmH()
        {
            // Computes ground speed from the full local velocity vector and converts it to km/h by
            // multiplying by 3.6.
            return FeedbackData.ToSpeed(NewData.Raw.Data.localVel.x, NewData.Raw.Data.localVel.y, NewData.Raw.Data.localVel.z) * 3.6;
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // Starts from defaults with DefaultMaxSpeed 150. These defaults are returned unchanged
            // unless the game is running and a previous frame exists.
            FeedbackData ret = new FeedbackData()
            {
                DefaultMaxSpeed = 150
            };
            if (this.data.GameRunning && this.data.GameOldData != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    // Slip is 1 minus gripFract, so a grip of 0.8 gives 0.2.
                    ret.WheelSlip[i] = 1 - NewData.Raw.Data.wheel[i].gripFract;
                    // Multiplying by 57.29 converts to degrees, and dividing by 360 gives turns.
                    // The sign is flipped, so a rotation of -6.283 gives about 1.0.
                    ret.WheelRPS[i] = -NewData.Raw.Data.wheel[i].rotation * 57.29 / 360;
                    // Velocity is the deflection change divided by the time between packets. Two
                    // packets with equal PacketTime leave it at its default.
                    ret.SuspensionVelocity[i] = this.data.NewData.PacketTime == this.data.OldData.PacketTime ? 0 : ((NewData.Raw.Data.wheel[i].suspensionDeflection - OldData.Raw.Data.wheel[i].suspensionDeflection) / (this.data.NewData.PacketTime - this.data.OldData.PacketTime).TotalSeconds);
                    // Uses the same formula as the line above, so both velocity arrays hold
                    // identical values.
                    ret.SuspensionVelocityMs[i] = this.data.NewData.PacketTime == this.data.OldData.PacketTime ? 0 : ((NewData.Raw.Data.wheel[i].suspensionDeflection - OldData.Raw.Data.wheel[i].suspensionDeflection) / (this.data.NewData.PacketTime - this.data.OldData.PacketTime).TotalSeconds);
                    // The rumble, grass/gravel and kerb flags all derive from the wheel's
                    // surfaceType code; a value of 5 is also reported as a kerb.
                    ret.WheelRumble[i] = ((double)NewData.Raw.Data.wheel[i].surfaceType).Between(2, 5) ? 1 : 0;
                    ret.WheelInGrassOrGravel[i] = ((int)NewData.Raw.Data.wheel[i].surfaceType).In(2, 4);
                    ret.WheelsOnKerbs[i] = NewData.Raw.Data.wheel[i].surfaceType == 5;
                }
                // Built from -z, -x and y of the local velocity, so it shares the z sign flip used
                // for coordinates.
                ret.LocalVelocity = new LocalVelocity(-NewData.Raw.Data.localVel.z, -NewData.Raw.Data.localVel.x, NewData.Raw.Data.localVel.y);
            }
            return ret;
        }

        protected override double GD_OrientationPitch()
        {
            // The local array hides the data field, so the field is reached through this.data.
            var data = new[] { this.data.GameNewData.Raw.Data.oriX, this.data.GameNewData.Raw.Data.oriY, this.data.GameNewData.Raw.Data.oriZ };
            // Pitch is the atan2 of -oriY.z against the horizontal length formed by oriX.z and
            // oriZ.z, converted to degrees with 57.296.
            return (float)Math.Atan2(-data[1].z, Math.Sqrt(-data[0].z * -data[0].z + -data[2].z * -data[2].z)) * 57.296f;
        }

        protected override double GD_OrientationRoll()
        {

            var data = new[] { this.data.GameNewData.Raw.Data.oriX, this.data.GameNewData.Raw.Data.oriY, this.data.GameNewData.Raw.Data.oriZ };
            // Roll uses the x components in the same way as pitch uses z, but without the sign
            // flips.
            return (float)Math.Atan2(data[1].x, Math.Sqrt(data[0].x * data[0].x + data[2].x * data[2].x)) * 57.296f;
        }

        protected override double GD_OrientationYaw()
        {
            var data = new[] { this.data.GameNewData.Raw.Data.oriX, this.data.GameNewData.Raw.Data.oriY, this.data.GameNewData.Raw.Data.oriZ };
            // Yaw is atan2(oriX.z, oriZ.z) in degrees, so oriX.z 0 with oriZ.z 1 gives 0.
            return (float)Math.Atan2(data[0].z, data[2].z) * 57.296f;
        }

        protected override double? GD_AccelerationSway()
        {
            // The acceleration components are passed through without the sign changes applied to
            // velocity and coordinates.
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
