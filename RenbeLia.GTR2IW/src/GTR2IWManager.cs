/*
 * Adapts the GTR2 shared-memory reader to the game-manager base class by answering each GD_ getter
 * from the current WrapV2 snapshot. IsGameRunning reads a raw wrapper into lastData, and
 * GetNewRawData builds a WrapV2 from whatever that read last stored, picking out the player's
 * scoring, telemetry and extended-scoring entries. Every getter then reads NewData, and a few also
 * compare it with OldData. Failed reads, and frames where the player flag is not set, start a
 * two-second window in which IsGameRunning returns false without reading. State kept across frames
 * covers the interpolated lap time, the green-flag moment, the last ET change used for pause
 * detection, a car-number cache, and running grip and suspension maxima that decide which feedback
 * channels are advertised.
 */
using GameReaderCommon;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using GameReaderCommon.Feedback;
using TaltaZa.Extensions;
using RfactorReader;
using GTR2SharedMemory.GTR2Data;
using System.Text.RegularExpressions;

namespace RenbeLia.GTR2IW{
    public class GTR2IWManager : GameManagerBase<WrapV2, GTR2SharedMemoryReader>
    {
        /// <summary>
        /// Raw wrapper from the most recent successful read in IsGameRunning; GetNewRawData builds
        /// every snapshot from it.
        /// </summary>
        private GTR2SharedMemoryReader.GTR2StructWrapper lastData;
        /// <summary>
        /// Wall-clock moment when Interpolate last saw a new lap-time value; the time added on top
        /// is measured from here.
        /// </summary>
        private DateTime lastDateReceived;
        /// <summary>
        /// Last raw lap time passed to Interpolate; null until the first call, which forces that
        /// call to take the new value.
        /// </summary>
        private TimeSpan? lastTime;
        /// <summary>
        /// Start of the two-second back-off in IsGameRunning, set after a failed read or when
        /// IsGameInRace finds no player flag.
        /// </summary>
        private DateTime lasttry;
        /// <summary>
        /// Moment mGamePhase last changed to 5; it starts at DateTime.MinValue, so GD_Flag_Green
        /// returns 0 until a real transition.
        /// </summary>
        private DateTime lastGreen;
        /// <summary>
        /// Highest wheel grip fraction seen while moving; cleared by the lap, restart and
        /// state-change handlers and by GD_GetFeedbackCapabilities when not moving.
        /// </summary>
        private double MaxGripFract;
        /// <summary>
        /// Wall-clock moment mCurrentET last changed; IsGamePaused reports a pause once this is
        /// more than a second old.
        /// </summary>
        private DateTime lastEtChange;

        /// <summary>
        /// Every NotAvailable override in this class returns a fixed zero or null instead of
        /// reading the snapshot.
        /// </summary>
        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return 0;
        }

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        [NotAvailable]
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

        [NotAvailable]
        protected override double GD_ERSMax()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_ERSStored()
        {
            return 0;
        }
        /// <summary>
        /// Cache from full vehicle name to the number parsed out of it, so the regex runs once per
        /// distinct name; entries are never removed.
        /// </summary>
        private  Dictionary<string, string> CarNumbers = new Dictionary<string, string>();
        /// <summary>
        /// Creates the reader but subscribes no handlers, so on instances built this way
        /// MaxGripFract is reset only by GD_GetFeedbackCapabilities.
        /// </summary>
        public GTR2IWManager(String gamecode)
        {
            datareader = new GTR2SharedMemoryReader();
        }
        /// <summary>
        /// Subscribes the three handlers below, each of which clears MaxGripFract, so slip support
        /// is judged afresh after each lap, restart or game-state change.
        /// </summary>
        public GTR2IWManager()
        {
            datareader = new GTR2SharedMemoryReader();

            NewLap += RF2Manager_NewLap;
            SessionRestart += RF2Manager_SessionRestart;
            GameStateChanged += RF2Manager_GameStateChanged;
        }

        private void RF2Manager_GameStateChanged(bool running, IGameManager manager)
        {
            MaxGripFract = 0;
        }

        private void RF2Manager_SessionRestart(IGameManager manager)
        {
            MaxGripFract = 0;
        }

        private void RF2Manager_NewLap(int completedLapNumber, bool testLap, IGameManager manager)
        {
            MaxGripFract = 0;
        }

        /// <summary>
        /// A zero mInRealtime flag counts as being in the menus; any nonzero value counts as
        /// driving.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return NewData.Raw.Data.mInRealtime == 0;
        }

        /// <summary>
        /// Track length comes from mLapDist in the session scoring info, the same value
        /// GD_TrackPositionPercent divides by.
        /// </summary>
        protected override double GD_TrackLength()
        {
            return NewData.Raw.Data.mLapDist;
        }

        /// <summary>
        /// Player lap distance over track length, for example 1500 / 5000 = 0.3; a track length of
        /// zero or less gives -1 instead of dividing.
        /// </summary>
        protected override double GD_TrackPositionPercent()
        {
            return NewData.Raw.Data.mLapDist > 0
                ? NewData.Raw.CurrentPlayer.mLapDist / NewData.Raw.Data.mLapDist
                : -1;
        }

        /// <summary>
        /// Returns the snapshot as it is, with no conversion.
        /// </summary>
        protected override WrapV2 Serialize(ref WrapV2 value)
        {
            return value;
        }
        /// <summary>
        /// 0 maps to "N" and -1 to "R"; any other value, including other negatives, is printed as
        /// its number, so -2 becomes "-2".
        /// </summary>
        public static string GetGear(int gear)
        {
            if (gear == 0)
                return "N";
            else if (gear == -1)
                return "R";
            else
                return gear.ToString();
        }
        /// <summary>
        /// Decodes a fixed-size byte field with the platform's default encoding, stopping at the
        /// first zero byte; a null array gives "".
        /// </summary>
        public static string getNameFromBytes(byte[] bytes)
        {
            if (bytes == null)
                return "";
            // With no zero byte the whole array is decoded; otherwise only the bytes before it, so
            // 'A','B',0,'C' gives "AB".
            var nullIdx = Array.IndexOf(bytes, (byte)0);
            if (nullIdx < 0)
                return Encoding.Default.GetString(bytes);
            else
                return Encoding.Default.GetString(bytes, 0, nullIdx);
        }
        public override void Exit()
        {
           
        }

        /// <summary>
        /// Returns a snapshot whose parts are all default-constructed structs; TimeInterpolation is
        /// left at its default.
        /// </summary>
        public override WrapV2 GetDataSample()
        {
            return new WrapV2
            {
                CurrentPlayer = new GTR2SharedMemory.GTR2Data.GTR2VehicleScoring(),
                CurrentPlayerTelemetry = new GTR2SharedMemory.GTR2Data.GTR2VehicleTelemetry(),
                CurrentPlayerExtentdedScoring = new GTR2SharedMemory.GTR2Data.GTR2ExtendedVehicleScoring(),
                Scoring = new GTR2SharedMemory.GTR2Data.GTR2Scoring(),
                Extended = new GTR2SharedMemory.GTR2Data.GTR2Extended(),
                telemetry = new GTR2SharedMemory.GTR2Data.GTR2Telemetry(),
                Data = new GTR2SharedMemory.GTR2Data.GTR2ScoringInfo()
            };
        }

        /// <summary>
        /// Smooths a lap time that only updates in steps by adding the wall time since it last
        /// changed, capped at 500 ms.
        /// </summary>
        public TimeSpan Interpolate(TimeSpan currentValue)
        {
            if (!lastTime.HasValue || lastTime.Value != currentValue)
            {
                lastTime = currentValue;
                lastDateReceived = DateTime.Now;
            }
            // If the raw value stays 12.0 s, a call 300 ms later returns 12.3 s, and a call 800 ms
            // later returns 12.5 s because of the cap.
            return lastTime.Value + TimeSpan.FromMilliseconds(Math.Min((DateTime.Now - lastDateReceived).TotalMilliseconds, 500));
        }

        /// <summary>
        /// Decided by the player flag on CurrentPlayer, the entry GetNewRawData picked as the first
        /// vehicle with mIsPlayer above zero.
        /// </summary>
        public override bool IsGameInRace()
        {
            var ret = NewData.Raw.CurrentPlayer.mIsPlayer > 0;
            // A frame with no player also restarts the back-off window, so IsGameRunning then
            // returns false for the next two seconds.
            if(!ret)
                lasttry = DateTime.Now;
            return ret;
        }

        protected override double GD_AirTemperature()
        {
            return NewData.Raw.Data.mAmbientTemp;
        }

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return null;
        }

        /// <summary>
        /// mBestLapTime is in seconds and goes through the base class TimeSpanFromSeconds helper,
        /// as the last-lap time does.
        /// </summary>
        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.CurrentPlayer.mBestLapTime);
        }

        /// <summary>
        /// The unfiltered brake value is multiplied by 100, so 0.25 becomes 25; throttle and clutch
        /// are scaled the same way.
        /// </summary>
        protected override double GD_Brake()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mUnfilteredBrake*100;
        }
        [NotAvailable]
        protected override double? GD_BrakeBias()
        {
            return 0;
        }

        /// <summary>
        /// Brake temperatures subtract 273 to go from kelvin to Celsius; wheel indices 0 to 3 are
        /// front-left, front-right, rear-left and rear-right here and in the other wheel getters.
        /// </summary>
        protected override double GD_BrakeTemperatureFrontLeft()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheel[0].mBrakeTemp-273;
        }

        protected override double GD_BrakeTemperatureFrontRight()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheel[1].mBrakeTemp - 273;
        }

        protected override double GD_BrakeTemperatureRearLeft()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheel[2].mBrakeTemp - 273;
        }

        protected override double GD_BrakeTemperatureRearRight()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheel[3].mBrakeTemp - 273;
        }

        /// <summary>
        /// The z component is negated, as it also is for opponent coordinates in GD_Opponents.
        /// </summary>
        protected override double[] GD_CarCoordinates()
        {
            return new double[]{
              NewData.Raw.CurrentPlayerTelemetry.mPos.x,
              NewData.Raw.CurrentPlayerTelemetry.mPos.y,
              -NewData.Raw.CurrentPlayerTelemetry.mPos.z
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

        /// <summary>
        /// Keeps the text before the first ':', removes every '#' and the digits after it, then
        /// trims, so "Alpha GT #23: Team" gives "Alpha GT".
        /// </summary>
        protected override string GD_CarModel()
        {
            return (Regex.Replace(getNameFromBytes(NewData.Raw.CurrentPlayer.mVehicleName).Split(':').First(), "#[0-9]*", "")).Trim();
        }

        protected override double GD_Clutch()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mUnfilteredClutch * 100;
        }

        protected override int GD_CompletedLaps()
        {
            return this.NewData.Raw.CurrentPlayer.mTotalLaps;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            // Current lap time is the interpolated value that GetNewRawData stored on the
            // snapshot, not a raw field.
            return NewData.Raw.TimeInterpolation;
        }
    
        /// <summary>
        /// A raw sector of 0 is reported as 3, while 1 and 2 pass through unchanged.
        /// </summary>
        protected override int GD_CurrentSectorIndex()
        {
            return this.NewData.Raw.CurrentPlayer.mSector!=0 ? this.NewData.Raw.CurrentPlayer.mSector:3;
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

        protected override double GD_OilTemperature()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mEngineOilTemp;
        }

        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mEngineWaterTemp;
        }

        [NotAvailable]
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

        /// <summary>
        /// Reports 1 for five seconds after mGamePhase changes to 5 between OldData and NewData,
        /// and 0 otherwise.
        /// </summary>
        protected override int GD_Flag_Green()
        {
            if (data.NewData != null && data.OldData != null)
            {
                // The change is only checked when both snapshots exist, so the first frame after
                // start cannot set lastGreen.
                if (this.NewData.Raw.Data.mGamePhase==5 && this.OldData.Raw.Data.mGamePhase!=5)
                    lastGreen = DateTime.Now;
            }
            return (DateTime.Now - lastGreen).TotalSeconds < 5 ? 1 : 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Checkered()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_White()
        {
            return 0;
        }

        /// <summary>
        /// Returns 1 when any entry of mSectorFlag equals 1, otherwise 0.
        /// </summary>
        protected override int GD_Flag_Yellow()
        {
            if(NewData.Raw.Data.mSectorFlag.Any(i => i==1))
                return 1;
            return 0;
        }

        protected override double GD_Fuel()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mFuel;
        }

        protected override double GD_Throttle()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mUnfilteredThrottle*100;
        }

        protected override string GD_Gear()
        {
            return GetGear(this.NewData.Raw.CurrentPlayerTelemetry.mGear);
        }

        protected override int GD_IsInPit()
        {
            return this.NewData.Raw.CurrentPlayer.mInPits > 0 ? 1 : 0;
        }

        /// <summary>
        /// Reads the same mInPits flag as GD_IsInPit, so both return the same value.
        /// </summary>
        protected override int GD_IsInPitLane()
        {
            return this.NewData.Raw.CurrentPlayer.mInPits > 0 ? 1 : 0;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.CurrentPlayer.mLastLapTime);
        }

        protected override double GD_MaxFuel()
        {
            // Fuel capacity comes from the extended scoring entry GetNewRawData chose by the
            // player's mID.
            return this.NewData.Raw.CurrentPlayerExtentdedScoring.mFuelCapacityLiters;
        }

        protected override double GD_MaxRpm()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mEngineMaxRPM;
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }
        
        /// <summary>
        /// Maps 0 to 3, 1 to 2 and 2 to 1; any other value gives 1.
        /// </summary>
        public int ToSector(int sector)
        {
            switch (sector)
            {
                case 0: return 3;
                case 1: return 2;
                case 2: return 1;
            }
            return 1;
        }

        /// <summary>
        /// Scans the whole mVehicles array, not only the first mNumVehicles entries, and reports
        /// spectating when no entry carries the player flag.
        /// </summary>
        public override bool IsSpectating()
        {
            return !NewData.Raw.Scoring.mVehicles.Any(i => i.mIsPlayer > 0);
        }

        /// <summary>
        /// Builds one Opponent per active vehicle, player included, ordered by race position.
        /// </summary>
        protected override List<Opponent> GD_Opponents()
        {
            double lasttimebehindleader = 0;
            // Only the first mNumVehicles entries are active, so the rest of the fixed-size array
            // is dropped before sorting by mPlace.
            var list = NewData.Raw.Scoring.mVehicles.Take(NewData.Raw.Scoring.mScoringInfo.mNumVehicles).OrderBy(i =>i.mPlace).Select(i => {
                var vehicleName = getNameFromBytes(i.mVehicleName);
                // Looks the position up again by mID in the full array and takes the first match;
                // if nothing matched, the default struct would give the origin.
                GTR2SharedMemory.GTR2Data.GTR2Vec3 carcoordinates=NewData.Raw.Scoring.mVehicles.FirstOrDefault(j => i.mID == j.mID).mPos;
                // Best and last sector values are cumulative, so each sector is the difference
                // from the previous mark: marks of 30.1, 65.4 and a 100.0 lap give 30.1, 35.3 and
                // 34.6. CurrentLap adds 1 to completed laps. GaptoLeader is null for a lapped car
                // whose time gap reads 0. Speed is the length of the local velocity vector.
                var ret = new Opponent
                {
                    Coordinates = new double[] {
                       carcoordinates.x,carcoordinates.y,-carcoordinates.z},
                    Name = getNameFromBytes(i.mDriverName),
                    CarName = (Regex.Replace(vehicleName.Split(':').First(), "#[0-9]*", "")).Trim(),
                    CarClass = getNameFromBytes(i.mVehicleClass),
                    Position = i.mPlace,
                    IsPlayer=i.mIsPlayer>0,
                    BestLapTime = TimeSpanFromSeconds(i.mBestLapTime),
                    IsCarInPit = i.mInPits>0,
                    IsCarInPitLane = i.mInPits>0,
                    CarNumber = GetCarNumber(vehicleName),
                    CurrentLap = i.mTotalLaps+1,
                    LastLapTime=TimeSpanFromSeconds(Math.Max(0,i.mLastLapTime)),
                    TrackPositionPercent=i.mLapDist/NewData.Raw.Data.mLapDist,
                    GaptoLeader= i.mLapsBehindLeader>0 && i.mTimeBehindLeader==0 ? (double?)null : i.mTimeBehindLeader,
                    LapsToLeader = i.mLapsBehindLeader,
                    BestLapSector1=Math.Round(i.mBestSector1,3),
                    BestLapSector2 = Math.Round(i.mBestSector2-Math.Max(0,i.mBestSector1),3),
                    BestLapSector3 = Math.Round(Math.Max(0, i.mBestLapTime) - Math.Max(0, i.mBestSector2),3),
                    LastLapSector1 = Math.Round(i.mLastSector1,3),
                    LastLapSector2 = Math.Round(i.mLastSector2 - Math.Max(0, i.mLastSector1),3),
                    LastLapSector3 = Math.Round(Math.Max(0, i.mLastLapTime) - Math.Max(0, i.mLastSector2),3),
                    Speed =Math.Sqrt((i.mLocalVel.x* i.mLocalVel.x + i.mLocalVel.y *i.mLocalVel.y + i.mLocalVel.z* i.mLocalVel.z))
                };
                lasttimebehindleader = i.mTimeBehindLeader;
                return ret;
            }).ToList();
            var count = list.Count;
            return list;  
        }
          /// <summary>
          /// Returns the digits after the first '#' in the name, caching the result, including ""
          /// when there is none.
          /// </summary>
          private string GetCarNumber(string carName)
        {
            String carnumber = "";
            // A cache hit returns the stored number without running the regex again.
            if (!CarNumbers.TryGetValue(carName, out carnumber))
            {
                // The digit group may be empty, so a name containing a bare '#' yields "".
                Match m = Regex.Match((carName), @"#([0-9]*)");

                if (m.Success)
                    carnumber = m.Groups[1].Value;
                // Failed matches are cached too, so later frames return "" for that name straight
                // away.
                CarNumbers[carName] = carnumber;
            }
            return carnumber;
        }

        [NotAvailable]
        protected override int GD_PitLimiterOn()
        {
            return 0;
        }

        protected override int GD_Position()
        {
            return NewData.Raw.CurrentPlayer.mPlace;
        }

        protected override double GD_RoadTemperature()
        {
            return NewData.Raw.Data.mTrackTemp;
        }

		protected override double GD_Rpms()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mEngineRPM;
        }

        /// <summary>
        /// Uses the session end time when it is set; otherwise lap-limited sessions get 0 and the
        /// rest assume a 3600-second session.
        /// </summary>
        protected override TimeSpan GD_SessionTimeLeft()
        {
            var totalLaps = GD_TotalLaps();
            var defaultSessionLength = 3600;

            // Example: with no end time and GD_TotalLaps 0 the total is 3600; with mEndET 1800 and
            // 600 s elapsed the result is 1200 s.
            var totalTime = NewData.Raw.Scoring.mScoringInfo.mEndET > 0 ? (float)NewData.Raw.Scoring.mScoringInfo.mEndET :(totalLaps > 0 ? 0 : defaultSessionLength);
            var elapsedTime = (float)NewData.Raw.Extended.mTimedRaceTotalSeconds;
            // The timed-race counter is preferred, and the current session ET is used while that
            // counter still reads 0.
            if (elapsedTime == 0)
                elapsedTime = (float)NewData.Raw.Scoring.mScoringInfo.mCurrentET;
            // A total of 0 gives zero time left; the difference is not clamped, so elapsed time
            // past the total gives a negative span.
            return TimeSpan.FromSeconds(totalTime > 0 ? totalTime - elapsedTime : 0);
        }

        /// <summary>
        /// Session codes 0 to 13 fall into five names; any other value gives "".
        /// </summary>
        protected override string GD_SessionTypeName()
        {
            switch(NewData.Raw.Data.mSession)
            {
                case 0:  return "Test day"; //SESSION_TEST_DAY = 0
                case 1:case 2:
                case 3:case 4: return "Practice";//SESSION_PRACTICE1 = 1
                case 5:case 6:
                case 7:case 8: return "Qualify";//SESSION_QUAL1 = 5
                case 9: return "Warmup";//SESSION_WARMUP = 9
                case 10:case 11:
                case 12:case 13: return "Race";//SESSION_RACE1 = 10
                default: return "";
            }
        }
        /// <summary>
        /// Length of the player's local velocity vector, in the units of mLocalVel.
        /// </summary>
        private double getVehicleSpeed()
        {
            return Math.Sqrt(NewData.Raw.CurrentPlayerTelemetry.mLocalVel.x * NewData.Raw.CurrentPlayerTelemetry.mLocalVel.x +
                                            NewData.Raw.CurrentPlayerTelemetry.mLocalVel.y * NewData.Raw.CurrentPlayerTelemetry.mLocalVel.y +
                                            NewData.Raw.CurrentPlayerTelemetry.mLocalVel.z * NewData.Raw.CurrentPlayerTelemetry.mLocalVel.z);
        }

        /// <summary>
        /// The factor 3.6 turns metres per second into km/h, so 50 gives 180.
        /// </summary>
        protected override double GD_SpeedKmh()
        {
            return getVehicleSpeed()*3.6;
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
        protected override int GD_ABSActive()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_ABSLevel()
        {
            return 0;
        }

        /// <summary>
        /// Lap limits of zero or less, or of 1000 and above, are treated as no lap limit and
        /// reported as 0.
        /// </summary>
        protected override int GD_TotalLaps()
        {
            return NewData.Raw.Data.mMaxLaps<=0 || NewData.Raw.Data.mMaxLaps>=1000 ? 0 : NewData.Raw.Data.mMaxLaps;
        }

        [NotAvailable]
        protected override string GD_TrackConfig()
        {
            return null;
        }

        protected override string GD_TrackName()
        {
            return getNameFromBytes(NewData.Raw.Data.mTrackName);
        }

        [NotAvailable]
        protected override double GD_Turbo()
        {
            return 0;
        }

        /// <summary>
        /// Each whole-tyre temperature is the mean of that wheel's three readings minus 273.15.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeft()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[0].mTemperature.Average() - 273.15f;
        }

        protected override double GD_TyreTemperatureFrontRight()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[1].mTemperature.Average() -273.15f;
        }

        protected override double GD_TyreTemperatureRearLeft()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[2].mTemperature.Average() - 273.15f;
        }

        protected override double GD_TyreTemperatureRearRight()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[3].mTemperature.Average() - 273.15f;
        }

        /// <summary>
        /// Left wheels use index 2 for inner and 0 for outer, while right wheels use 0 for inner
        /// and 2 for outer; index 1 is always the middle.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[0].mTemperature[2] - 273.15f;
        }

        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[0].mTemperature[1] - 273.15f;
        }

        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[0].mTemperature[0] - 273.15f;
        }

        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[1].mTemperature[0] -  273.15f;
        }

        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[1].mTemperature[1] -  273.15f;
        }

        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[1].mTemperature[2] -  273.15f;
        }

        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[2].mTemperature[2] -  273.15f;
        }

        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[2].mTemperature[1] -  273.15f;
        }

        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[2].mTemperature[0] -  273.15f;
        }

        protected override double GD_TyreTemperatureRearRightInner()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[3].mTemperature[0] -  273.15f;
        }

        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[3].mTemperature[1] -  273.15f;
        }

        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[3].mTemperature[2] -  273.15f;
        }

        /// <summary>
        /// The extra factor of 1000 treats mPressure as kilopascals, so 200 becomes about 29.0 psi;
        /// the other three wheels use the same formula.
        /// </summary>
        protected override double GD_TyrePressureFrontLeft()
        {
            //1 pascal = 0.000145038 psi
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[0].mPressure * 0.000145038 *1000;
        }

        protected override double GD_TyrePressureFrontRight()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[1].mPressure * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureRearLeft()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[2].mPressure * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureRearRight()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[3].mPressure * 0.000145038 * 1000;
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

        /// <summary>
        /// Wear is multiplied by 100, so 0.9 is reported as 90.
        /// </summary>
        protected override double GD_TyreWearFrontLeft()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[0].mWear*100;
        }

        protected override double GD_TyreWearFrontRight()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[1].mWear * 100;
        }

        protected override double GD_TyreWearRearLeft()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[2].mWear * 100;
        }

        protected override double GD_TyreWearRearRight()
        {
            return this.NewData.Raw.CurrentPlayerTelemetry.mWheel[3].mWear * 100;
        }

        /// <summary>
        /// A sector-one time of zero or less gives null rather than a zero TimeSpan; sector two is
        /// handled the same way.
        /// </summary>
        protected override TimeSpan? GD_Sector1Time()
        {
            var sector1 = NewData.Raw.CurrentPlayer.mCurSector1 > 0 ? TimeSpan.FromSeconds(NewData.Raw.CurrentPlayer.mCurSector1) : (TimeSpan?)null;
            return sector1;
        }

        protected override TimeSpan? GD_Sector2Time()
        {
            var sector2 = NewData.Raw.CurrentPlayer.mCurSector2 > 0 ? TimeSpan.FromSeconds(NewData.Raw.CurrentPlayer.mCurSector2) : (TimeSpan?)null;
            return sector2;
        }

        /// <summary>
        /// Builds the snapshot from lastData, so it relies on IsGameRunning having stored a read
        /// first.
        /// </summary>
        protected override WrapV2 GetNewRawData()
        {
            // Takes the first vehicle flagged as the player; with none, the default struct is used
            // and its mID of 0 selects the first extended entry.
            GTR2SharedMemory.GTR2Data.GTR2VehicleScoring mscoring=lastData.scoring.mVehicles.FirstOrDefault(i => i.mIsPlayer > 0);
            var ret= new WrapV2
            {
                Data = lastData.scoring.mScoringInfo,
                CurrentPlayer = mscoring,
                Scoring = lastData.scoring,
                telemetry = lastData.telemetry,
                Extended = lastData.extended
            };
            ret.CurrentPlayerTelemetry = lastData.telemetry.mPlayerTelemetry;
            // Extended scoring is indexed by the player's mID, so it assumes IDs are valid
            // positions in mExtendedVehicleScoring.
            ret.CurrentPlayerExtentdedScoring = lastData.extended.mExtendedVehicleScoring[ret.CurrentPlayer.mID];
            // Lap time is session ET minus the ET at which the lap began, smoothed by Interpolate
            // between scoring updates.
            ret.TimeInterpolation = Interpolate(TimeSpanFromSeconds(ret.Data.mCurrentET - ret.CurrentPlayer.mLapStartET));
            return ret;

        }

        /// <summary>
        /// Counts the game as paused when session ET has not changed for more than a second.
        /// </summary>
        protected override bool IsGamePaused()
        {
            //Paused game stops changing ET
            if (data.OldData==null)
            {
                lastEtChange = DateTime.Now;
                return false;
            }
            // Any ET change, in either direction, refreshes lastEtChange.
            if(NewData.Raw.Data.mCurrentET!=OldData.Raw.Data.mCurrentET)
                lastEtChange = DateTime.Now;
            return (DateTime.Now - lastEtChange).TotalSeconds > 1;
        }

        /// <summary>
        /// Reads shared memory on every call except during the two-second window after lasttry,
        /// when it returns false at once.
        /// </summary>
        protected override bool IsGameRunning()
        {
            if (lasttry.AddMilliseconds(2000) > DateTime.Now)
                return false;
            try
            {
                // A successful read replaces lastData; a result that is not a GTR2StructWrapper
                // becomes null through the 'as' cast.
                var data2 = datareader.ReadGameData(false) as GTR2SharedMemoryReader.GTR2StructWrapper;
                lastData = data2;
            }
            catch (GameDataCorruptionException )
            {
              
            }
            catch
            {
                // Any other exception clears the data and starts the back-off, whereas a
                // corruption exception keeps the previous lastData and running state.
                lastData = null;
                lasttry = DateTime.Now;
            }
            return lastData != null;
        }

        protected override void PreParseData()
        {
        }

        /// <summary>
        /// Largest absolute suspension deflection seen while moving; zero means suspension velocity
        /// is not advertised.
        /// </summary>
        public double MaxSuspDeflection { get; private set; }

        /// <summary>
        /// Updates the running maxima each frame and advertises wheel slip and suspension velocity
        /// only once nonzero values have been seen.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            // Only frames above 1 km/h with an earlier snapshot count; any other frame clears the
            // maximum, so slip support is judged again after each stop.
            if (data.GameRunning && NewData?.SpeedKmh>1 && data.OldData != null)
                MaxGripFract = Math.Max(MaxGripFract, NewData.Raw.CurrentPlayerTelemetry.mWheel.Max(i => i.mGripFract));
            else
                MaxGripFract = 0;

            // The largest deflection across the four wheels is taken before Abs, so a wheel with a
            // larger negative deflection does not count.
            if (data.GameRunning && data.NewData.SpeedKmh > 1 && data.OldData != null)
                MaxSuspDeflection = Math.Max(MaxSuspDeflection, Math.Abs(NewData.Raw.CurrentPlayerTelemetry.mWheel.Max(i => i.mSuspensionDeflection)));
            else
                MaxSuspDeflection = 0;

            return new FeedbackCapabilities
            {
                Brake = true,
                Gear = true,
                RPM = true,
                Speed = true,
                WheelsRumble = true,
                YawPitchRoll = true,
                WheelsSlip = MaxGripFract > 0,
                WheelsSpeed = false,
                SuspensionVelocity = MaxSuspDeflection != 0,
                WheelsRPS = true,
                Sway=true
            };
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // Channels not filled below keep whatever FeedbackData sets by default.
            FeedbackData data = new FeedbackData { DefaultMaxSpeed = 150 };
            // Per-wheel data is filled only while running above 1 km/h with an earlier snapshot,
            // because suspension velocity needs OldData.
            if (this.data.GameRunning && this.data.NewData.SpeedKmh>1 && (this.data.GameOldData != null))
            {
                for (int i = 0; i < 4; i++)
                {
                    // Slip is one minus the grip fraction, so full grip gives 0 and a grip
                    // fraction of 0.3 gives 0.7.
                    data.WheelSlip[i] = 1-NewData.Raw.CurrentPlayerTelemetry.mWheel[i].mGripFract;
                    // Multiplying by 360/(2π) and dividing by 360 is the same as dividing by 2π,
                    // so -62.83 rad/s gives 10 revolutions per second.
                    data.WheelRPS[i] = -NewData.Raw.CurrentPlayerTelemetry.mWheel[i].mRotation *(360 / (2 * Math.PI))/360; //radians per second*(360/(2*pi))==degree per second/360=>rps
                    data.WheelRumble[i] = ((double)NewData.Raw.CurrentPlayerTelemetry.mWheel[i].mSurfaceType).Between(2, 5) ? 1 : 0; //Dirt
                    // Velocity is the change in deflection divided by the time between packets. If
                    // two packets share a timestamp, it is left at its default.
                    data.SuspensionVelocity[i] = this.data.NewData.PacketTime == this.data.OldData.PacketTime ? 0 : (NewData.Raw.CurrentPlayerTelemetry.mWheel[i].mSuspensionDeflection - OldData.Raw.CurrentPlayerTelemetry.mWheel[i].mSuspensionDeflection) / (this.data.NewData.PacketTime - this.data.OldData.PacketTime).TotalSeconds;
                    // Uses the integer surface type with the In extension against 2 and 4,
                    // separately from the rumble range above.
                    data.WheelInGrassOrGravel[i] = ((int)NewData.Raw.CurrentPlayerTelemetry.mWheel[i].mSurfaceType).In(2, 4);
                }
            }
            return data;
        }

        /// <summary>
        /// Pitch in degrees from the Y row's z against the length of the X and Z rows' z values;
        /// 57.296 converts radians to degrees.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
            GTR2SharedMemory.GTR2Data.GTR2Vec3[] orientation = new GTR2SharedMemory.GTR2Data.GTR2Vec3[] {data.GameNewData.Raw.CurrentPlayerTelemetry.mOriX,
    data.GameNewData.Raw.CurrentPlayerTelemetry.mOriY,
    data.GameNewData.Raw.CurrentPlayerTelemetry.mOriZ };
            // The angle is cast to float before scaling; with the identity orientation this gives
            // atan2(0, 1) = 0.
            double rawX = (float)Math.Atan2(-orientation[1].z, Math.Sqrt(-orientation[0].z * -orientation[0].z + -orientation[2].z * -orientation[2].z)) * 57.296f;
            return rawX;
        }

        /// <summary>
        /// Roll uses the x components the same way, with the Y row's x over the length of the X and
        /// Z rows' x; the identity orientation gives 0.
        /// </summary>
        protected override double GD_OrientationRoll()
        {
            GTR2SharedMemory.GTR2Data.GTR2Vec3[] orientation = new GTR2SharedMemory.GTR2Data.GTR2Vec3[] {data.GameNewData.Raw.CurrentPlayerTelemetry.mOriX,
    data.GameNewData.Raw.CurrentPlayerTelemetry.mOriY,
    data.GameNewData.Raw.CurrentPlayerTelemetry.mOriZ };
            double z = (float)Math.Atan2((double)orientation[1].x, Math.Sqrt((double)orientation[0].x * (double)orientation[0].x + (double)orientation[2].x * (double)orientation[2].x)) * 57.296f;
            return z;
        }

        /// <summary>
        /// Yaw is atan2 of the X row's z against the Z row's z, so the identity orientation gives
        /// atan2(0, 1) = 0 degrees.
        /// </summary>
        protected override double GD_OrientationYaw()
        {
            GTR2SharedMemory.GTR2Data.GTR2Vec3[] orientation = new GTR2SharedMemory.GTR2Data.GTR2Vec3[] {data.GameNewData.Raw.CurrentPlayerTelemetry.mOriX,
    data.GameNewData.Raw.CurrentPlayerTelemetry.mOriY,
    data.GameNewData.Raw.CurrentPlayerTelemetry.mOriZ };
            double y = (float)Math.Atan2((double)orientation[0].z, (double)orientation[2].z) * 57.296f;
            return y;
        }
        /// <summary>
        /// Acceleration channels pass local acceleration straight through: x as sway, y as heave
        /// and z as surge.
        /// </summary>
        protected override double? GD_AccelerationSway()
        {
            return (double)NewData.Raw.CurrentPlayerTelemetry.mLocalAccel.x;
        }
        protected override double? GD_AccelerationHeave()
        {
            return (double)NewData.Raw.CurrentPlayerTelemetry.mLocalAccel.y;
        }
        protected override double? GD_AccelerationSurge()
        {
            return (double)NewData.Raw.CurrentPlayerTelemetry.mLocalAccel.z;
        }
    }
}
