/*
 * Turns rFactor 2 shared-memory snapshots into the generic game data that the base manager
 * consumes. IsGameRunning reads a raw snapshot into lastData and backs off for 2 s after a failed
 * read or a failed in-race check. GetNewRawData then builds a T from that snapshot: it picks the
 * player's scoring entry, matches its telemetry by mID, trims the vehicle arrays to their live
 * counts and interpolates the lap time. PreParseData compares each new sample with the previous
 * one, smooths small lap-time regressions and estimates ABS activity. The GD_ accessors read the
 * resulting T and convert units. The feedback methods and the CancelTC/CancelABS pulse helpers
 * keep timers and running maxima across calls.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using TaltaZa.Extensions;
using static CrewChiefV4.rFactor2.RF2GameStateMapper;
using static CrewChiefV4.rFactor2.rFactor2Constants;
using CrewChiefV4.rFactor2_V2;
using CrewChiefV4.rFactor2_V2.rFactor2Data;
using static CrewChiefV4.rFactor2_V2.RF2SharedMemoryReader;

namespace RfactorReader
{
    /// <summary>
    /// T must be an RF2.WrapV2 with a parameterless constructor, because GetDataSample and
    /// GetNewRawData create new instances of it and fill their fields.
    /// </summary>
    public class RF2ManagerBase<T> : GameManagerBase<T, RF2SharedMemoryReader> where T : RF2.WrapV2, new()
    {
        /// <summary>
        /// Start of the short window after a gear change during which CancelTC reports no traction
        /// control; null when no window is open. CancelABS also clears it.
        /// </summary>
        private DateTime? TCCancelStarted;
        /// <summary>
        /// Start of the current 66 ms ABS pulse cycle; null while idle.
        /// </summary>
        private DateTime? ABSActiveStarted;
        /// <summary>
        /// Start of the current 66 ms traction-control pulse cycle; null while idle.
        /// </summary>
        private DateTime? TCActiveStarted;
        /// <summary>
        /// Turns a steady active flag into a blinking one. While active it returns true for the
        /// first 30 ms of each cycle counted from ABSActiveStarted. Once more than 66 ms have
        /// passed, the start is dropped and the next active call begins a new cycle. An inactive
        /// call always returns false.
        /// </summary>
        protected bool CancelABS(bool active)
        {
            // Clears the traction-control gear-change window whenever ABS is inactive, so this
            // method also changes CancelTC's state.
            if (TCCancelStarted != null && !active)
            {
                TCCancelStarted = null;
            }
            if (active && ABSActiveStarted == null)
            {
                ABSActiveStarted = DateTime.UtcNow;
            }
            else
            {
                // Subtracting from a null start gives null, and GetValueOrDefault turns that into
                // zero, so an idle timer stays idle. A start left over from a recent active call
                // survives an inactive call for up to 66 ms, so quick re-activation continues the
                // same cycle.
                if ((DateTime.UtcNow - ABSActiveStarted).GetValueOrDefault().TotalMilliseconds > 66)
                {
                    ABSActiveStarted = null;
                }
            }
            if (active)
            {
                // Example: 10 ms into the cycle gives 10 % 66 = 10 < 30, so true. At 45 ms it is
                // false. Right after a reset the elapsed time reads as 0, so the result is true.
                return (DateTime.UtcNow - ABSActiveStarted).GetValueOrDefault().TotalMilliseconds % 66 < 30;
            }
            return false;
        }
        /// <summary>
        /// Same pulsing scheme as CancelABS with a 33 ms on-phase. Two suppressions come first:
        /// near a 60 km/h limiter speed, and for 50 ms after any gear change. A pending gear-change
        /// window also blocks output until it expires at 100 ms.
        /// </summary>
        protected bool CancelTC(bool active)
        {
            // With the speed limiter engaged and speed within 1 km/h of 60, returns false before
            // any timer is touched.
            if (NewData.Raw.CurrentPlayerTelemetry.mSpeedLimiter > 0 && Math.Abs(GD_SpeedKmh() - 60) < 1)
                return false;
            // Expires the gear-change window once it is older than 100 ms.
            if (TCCancelStarted != null)
            {
                if ((DateTime.UtcNow - TCCancelStarted.Value).TotalMilliseconds > 100)
                {
                    TCCancelStarted = null;
                }
            }
            // Gear strings such as "N", "R" or "3" are compared with the previous sample. When no
            // previous sample exists, the null never equals the gear, so the window also opens
            // then.
            if (data?.OldData?.Gear != GD_Gear())
            {
                TCCancelStarted = DateTime.UtcNow;
            }
            // For the first 50 ms after a gear change, the result is always false.
            if (TCCancelStarted != null)
            {
                if ((DateTime.UtcNow - TCCancelStarted.Value).TotalMilliseconds < 50)
                {
                    return false;
                }
            }
            // The window has existed for at least 50 ms here. An inactive flag closes it early,
            // but while active it stays until the 100 ms expiry above.
            if (TCCancelStarted != null && !active)
            {
                TCCancelStarted = null;
            }
            if (active && TCActiveStarted == null)
            {
                TCActiveStarted = DateTime.UtcNow;
            }
            else
            {
                // Same null handling and 66 ms restart as the ABS timer.
                if ((DateTime.UtcNow - TCActiveStarted).GetValueOrDefault().TotalMilliseconds > 66)
                {
                    TCActiveStarted = null;
                }
            }
            if (active)
            {
                // Example: active, cycle at 20 ms and no gear window, so true. If the gear changed
                // 70 ms ago, the window is still set and the result is false even though the 50 ms
                // block has passed.
                return (DateTime.UtcNow - TCActiveStarted).GetValueOrDefault().TotalMilliseconds % 66 < 33 && TCCancelStarted == null;
            }
            return false;
        }

        /// <summary>
        /// NotAvailable members return fixed neutral values (null, 0 or false) because this reader
        /// fills nothing for them.
        /// </summary>
        [NotAvailable]
        public override bool? GD_PushToPassActive() { return null; }

        [NotAvailable]
        protected override double GD_Handbrake() { return 0; }

        [NotAvailable]
        protected override int? GD_EngineMap() { return null; }

        protected override int GD_MaxGears() => NewData.Raw.CurrentPlayerTelemetry.mMaxGears;

        /// <summary>
        /// Maps any positive starter value to 1 and everything else to 0.
        /// </summary>
        protected override int GD_EngineIgnitionOn() => NewData.Raw.CurrentPlayerTelemetry.mIgnitionStarter > 0 ? 1 : 0;

        [NotAvailable]
        public override int GD_TurnIndicatorLeft() => 0;

        [NotAvailable]
        public override int GD_TurnIndicatorRight() => 0;

        [NotAvailable]
        protected override double GD_ERSMax() => 0;

        [NotAvailable]
        protected override double GD_ERSStored() => 0;

        /// <summary>
        /// Cache of car numbers keyed by the full vehicle name string, filled lazily by
        /// GetCarNumber. Entries are only added here.
        /// </summary>
        Dictionary<string, string> CarNumbers = new Dictionary<string, string>();

        /// <summary>
        /// Creates the reader but, unlike the parameterless constructor, subscribes no events, so
        /// MaxGripFract is not reset on lap, restart or state change. The gamecode argument is not
        /// used.
        /// </summary>
        public RF2ManagerBase(string gamecode)
        {
            datareader = new RF2SharedMemoryReader();
        }
        /// <summary>
        /// Each of the three subscribed events resets MaxGripFract, so wheel-slip capability is
        /// detected again from scratch.
        /// </summary>
        public RF2ManagerBase()
        {
            datareader = new RF2SharedMemoryReader();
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
        /// A zero mInRealtime is treated as being in the menus; any other value counts as driving.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return NewData.Raw.Data.mInRealtime == 0;
        }
        /// <summary>
        /// Uses the mLapDist of the scoring info, which is the track length, whereas a vehicle's
        /// mLapDist is its distance into the current lap.
        /// </summary>
        protected override double GD_TrackLength()
        {
            return NewData.Raw.Data.mLapDist;
        }
        /// <summary>
        /// Example: 1500 m into a 5000 m lap gives 0.3. Returns -1 when the track length is not
        /// positive, so callers can tell the value is unknown.
        /// </summary>
        protected override double GD_TrackPositionPercent()
        {
            if (NewData.Raw.Data.mLapDist > 0)
                return NewData.Raw.CurrentPlayer.mLapDist / NewData.Raw.Data.mLapDist;
            else
                return -1;
        }
        /// <summary>
        /// Trims both vehicle arrays to their live counts in place through ref, so the caller's
        /// value is changed as well as returned. Example: a 128-slot array with mNumVehicles 20
        /// keeps the first 20 entries.
        /// </summary>
        protected override T Serialize(ref T value)
        {
            if (value.Scoring.mVehicles != null)
                value.Scoring.mVehicles = value.Scoring.mVehicles.Take(value.Scoring.mScoringInfo.mNumVehicles).ToArray();
            if (value.telemetry.mVehicles != null)
                value.telemetry.mVehicles = value.telemetry.mVehicles.Take(value.telemetry.mNumVehicles).ToArray();
            return value;
        }
        /// <summary>
        /// Maps 0 to "N" and -1 to "R". Any other value, including other negatives, is printed as
        /// its number.
        /// </summary>
        public static string GetGear(int gear)
        {
            if (gear == 0)
                return "N";
            if (gear == -1)
                return "R";
            return gear.ToString();
        }
        /// <summary>
        /// Decodes with UTF-8 unless told otherwise, keeps only the text before the first NUL and
        /// trims it. Example: bytes of "Spa\0junk" give "Spa". Null or empty input gives "".
        /// </summary>
        public static string getNameFromBytes(byte[] bytes, Encoding encoding = null)
        {
            if (bytes == null || bytes.Length == 0)
                return "";
            return (encoding ?? Encoding.UTF8).GetString(bytes).Split('\0').First().Trim();
        }

        public override void Exit()
        {
        }

        /// <summary>
        /// Builds a blank T whose nested arrays have fixed sizes: three orientation rows, four
        /// wheels with three temperature slots each, three graphics offsets and eight dent bytes.
        /// </summary>
        public override T GetDataSample()
        {
            var wheelSample = new rF2Wheel
            {
                mTemperature = new double[3],
                mTireInnerLayerTemperature = new double[3]
            };


            return new T()
            {
                extended = new rF2Extended(),
                Data = new rF2ScoringInfo()
                {
                    mSectorFlag = new sbyte[3],
                },
                telemetry = new rF2Telemetry(),
                CurrentPlayer = new rF2VehicleScoring(),
                CurrentPlayerTelemetry = new rF2VehicleTelemetry()
                {
                    mOri = new rF2Vec3[3],
                    mPos = new rF2Vec3(),
                    mLocalVel = new rF2Vec3(),
                    mLocalAccel = new rF2Vec3(),
                    mLocalRot = new rF2Vec3(),
                    mLocalRotAccel = new rF2Vec3(),
                    mLastImpactPos = new rF2Vec3(),
                    mPhysicsToGraphicsOffset = new float[3],
                    mWheels = new[]
                    {
                        wheelSample, wheelSample, wheelSample, wheelSample
                    },
                    mDentSeverity = new byte[8]

                },
                forceFeedback = new rF2ForceFeedback(),
            };
        }
        /// <summary>
        /// Last lap-time value passed to Interpolate and the UTC moment it last changed.
        /// </summary>
        TimeSpan? lastTime;
        DateTime lastDateReceived;
        /// <summary>
        /// When the same value arrives repeatedly, adds the wall-clock time since it last changed,
        /// capped at 500 ms. Example: 30.000 s received, then the same value 120 ms later gives
        /// 30.120 s. After 800 ms without change it gives 30.500 s. A new value resets the clock.
        /// </summary>
        public TimeSpan Interpolate(TimeSpan currentValue)
        {
            if (lastTime == null || lastTime != currentValue)
            {
                lastTime = currentValue;
                lastDateReceived = DateTime.UtcNow;
            }
            return lastTime.Value + TimeSpan.FromMilliseconds(Math.Min((DateTime.UtcNow - lastDateReceived).TotalMilliseconds, 500));

        }
        /// <summary>
        /// True only when the player's scoring entry has the player flag and its mID appears among
        /// lastData's telemetry vehicles. Any false result sets lasttry, which makes IsGameRunning
        /// skip reads for the next 2 s.
        /// </summary>
        public override bool IsGameInRace()
        {
            var result = NewData.Raw.CurrentPlayer.mIsPlayer > 0 && lastData.telemetry.mVehicles.Any(i => i.mID == NewData.Raw.CurrentPlayer.mID); ;
            if (!result)
            {
                lasttry = DateTime.UtcNow;
            }
            return result;
        }
        protected override double GD_AirTemperature() { return NewData.Raw.Data.mAmbientTemp; }

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest() { return null; }

        protected override TimeSpan GD_BestLapTime() { return TimeSpanFromSeconds((float)NewData.Raw.CurrentPlayer.mBestLapTime); }

        /// <summary>
        /// The unfiltered pedal fraction is multiplied by 100 to give a percentage; the same
        /// scaling is used for clutch and throttle.
        /// </summary>
        protected override double GD_Brake() => NewData.Raw.CurrentPlayerTelemetry.mUnfilteredBrake * 100;

        /// <summary>
        /// Reports the front share of brake bias. Example: a rear bias of 0.44 gives 56.
        /// </summary>
        protected override double? GD_BrakeBias() => 100 - NewData.Raw.CurrentPlayerTelemetry.mRearBrakeBias * 100;

        /// <summary>
        /// Wheel indexes are 0 front-left, 1 front-right, 2 rear-left and 3 rear-right across every
        /// wheel accessor. Subtracting 273 converts Kelvin to Celsius.
        /// </summary>
        protected override double GD_BrakeTemperatureFrontLeft() => NewData.Raw.CurrentPlayerTelemetry.mWheels[0].mBrakeTemp - 273;

        protected override double GD_BrakeTemperatureFrontRight() => NewData.Raw.CurrentPlayerTelemetry.mWheels[1].mBrakeTemp - 273;

        protected override double GD_BrakeTemperatureRearLeft() => NewData.Raw.CurrentPlayerTelemetry.mWheels[2].mBrakeTemp - 273;

        protected override double GD_BrakeTemperatureRearRight() => NewData.Raw.CurrentPlayerTelemetry.mWheels[3].mBrakeTemp - 273;

        /// <summary>
        /// The z axis is negated here, as it is for opponent coordinates in GD_Opponents, so player
        /// and opponent positions share one convention.
        /// </summary>
        protected override double[] GD_CarCoordinates()
        {
            return new[] {
            NewData.Raw.CurrentPlayerTelemetry.mPos.x,
            NewData.Raw.CurrentPlayerTelemetry.mPos.y,
            -NewData.Raw.CurrentPlayerTelemetry.mPos.z
        };
        }

        [NotAvailable]
        protected override double GD_CarDamage1() { return 0; }

        [NotAvailable]
        protected override double GD_CarDamage2() { return 0; }

        [NotAvailable]
        protected override double GD_CarDamage3() { return 0; }

        [NotAvailable]
        protected override double GD_CarDamage4() { return 0; }

        [NotAvailable]
        protected override double GD_CarDamage5() { return 0; }

        /// <summary>
        /// Keeps the vehicle name up to the first ':', removes every "#digits" run and trims.
        /// Example: "GT3 Car #12:Team" becomes "GT3 Car".
        /// </summary>
        protected override string GD_CarModel() { return Regex.Replace(getNameFromBytes(NewData.Raw.CurrentPlayer.mVehicleName).Split(':').First(), "#[0-9]*", "").Trim(); }

        protected override double GD_Clutch() => NewData.Raw.CurrentPlayerTelemetry.mUnfilteredClutch * 100;

        protected override int GD_CompletedLaps() { return NewData.Raw.CurrentPlayer.mTotalLaps; }

        /// <summary>
        /// TimeInterpolation is computed in GetNewRawData from session time minus the lap start
        /// time.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime() { return NewData.Raw.TimeInterpolation; }

        /// <summary>
        /// Sector 0 is reported as 3; any other value is passed through unchanged.
        /// </summary>
        protected override int GD_CurrentSectorIndex()
        {
            if (NewData.Raw.CurrentPlayer.mSector != 0)
                return NewData.Raw.CurrentPlayer.mSector;

            return 3;
        }

        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest() { return null; }

        [NotAvailable]
        protected override double? GD_DeltaToSessionBest() { return null; }

        /// <summary>
        /// DRS counts as available only when the legal status equals 2.
        /// </summary>
        protected override int GD_DRSAvailable() => NewData.Raw.CurrentPlayerTelemetry.mRearFlapLegalStatus == 2 ? 1 : 0;

        protected override int GD_DRSEnabled() => NewData.Raw.CurrentPlayerTelemetry.mRearFlapActivated;

        [NotAvailable]
        protected override double GD_OilPressure() { return 0; }

        protected override double GD_OilTemperature() { return NewData.Raw.CurrentPlayerTelemetry.mEngineOilTemp; }

        protected override double GD_WaterTemperature() { return NewData.Raw.CurrentPlayerTelemetry.mEngineWaterTemp; }

        protected override double GD_EngineTorque() => NewData.Raw.CurrentPlayerTelemetry.mEngineTorque;

        /// <summary>
        /// Moment of the last failed read or failed in-race check; IsGameRunning waits 2 s after it
        /// before reading again.
        /// </summary>
        DateTime lasttry;
        /// <summary>
        /// Latest snapshot read by IsGameRunning. GetNewRawData and IsGameInRace dereference it, so
        /// a successful read must come first.
        /// </summary>
        RF2StructWrapper lastData;

        /// <summary>
        /// Reports the black flag for both DQ and DNF finish states.
        /// </summary>
        protected override int GD_Flag_Black() => NewData.Raw.CurrentPlayer.mFinishStatus == (int)FinishStatus.DQ || NewData.Raw.CurrentPlayer.mFinishStatus == (int)FinishStatus.DNF ? 1 : 0;

        protected override int GD_Flag_Blue() => NewData.Raw.CurrentPlayer.mFlag == 6 ? 1 : 0;
        /// <summary>
        /// UTC moment the game phase last switched into GreenFlag. Its default value is far in the
        /// past, so no green is shown before the first switch.
        /// </summary>
        DateTime lastGreen;
        /// <summary>
        /// Reports green for 5 s after the phase changes into GreenFlag between two consecutive
        /// samples, rather than for as long as the phase lasts.
        /// </summary>
        protected override int GD_Flag_Green()
        {
            if (data.NewData != null && data.OldData != null)
            {
                if (NewData.Raw.Data.mGamePhase == (int)RF2GamePhase.GreenFlag && OldData.Raw.Data.mGamePhase != (int)RF2GamePhase.GreenFlag)
                    lastGreen = DateTime.UtcNow;
            }
            return (DateTime.UtcNow - lastGreen).TotalSeconds < 5 ? 1 : 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Checkered() => 0;

        [NotAvailable]
        protected override int GD_Flag_Orange() => 0;
        [NotAvailable]
        protected override int GD_Flag_White() => 0;
        /// <summary>
        /// Yellow is reported when any sector flag is in the Pending state.
        /// </summary>
        protected override int GD_Flag_Yellow() => NewData.Raw.Data.mSectorFlag.Any(i => i == (int)rF2YellowFlagState.Pending) ? 1 : 0;

        protected override double GD_Fuel() { return NewData.Raw.CurrentPlayerTelemetry.mFuel; }

        protected override double GD_Throttle() => NewData.Raw.CurrentPlayerTelemetry.mUnfilteredThrottle * 100;

        protected override string GD_Gear() => GetGear(NewData.Raw.CurrentPlayerTelemetry.mGear);

        protected override int GD_IsInPit() { return NewData.Raw.CurrentPlayer.mInPits > 0 ? 1 : 0; }

        /// <summary>
        /// Uses the same mInPits test as GD_IsInPit, so pit and pit lane are always equal for the
        /// player.
        /// </summary>
        protected override int GD_IsInPitLane() => NewData.Raw.CurrentPlayer.mInPits > 0 ? 1 : 0;

        protected override TimeSpan GD_LastLapTime() { return TimeSpanFromSeconds((float)NewData.Raw.CurrentPlayer.mLastLapTime); }

        protected override double GD_MaxFuel() { return NewData.Raw.CurrentPlayerTelemetry.mFuelCapacity; }

        protected override double GD_MaxRpm() => NewData.Raw.CurrentPlayerTelemetry.mEngineMaxRPM;

        [NotAvailable]
        protected override double GD_MaxTurbo() => 0;

        /// <summary>
        /// Maps the Sector3 constant to 3, Sector1 to 2, and Sector2 or any unknown value to 1.
        /// </summary>
        public int ToSector(int sector)
        {
            switch (sector)
            {
                case (int)rF2Sector.Sector3:
                    return 3;
                case (int)rF2Sector.Sector1:
                    return 2;
                case (int)rF2Sector.Sector2:
                    return 1;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Spectating means no scoring entry carries the player flag.
        /// </summary>
        public override bool IsSpectating()
        {
            return !NewData.Raw.Scoring.mVehicles.Any(i => i.mIsPlayer > 0);
        }
        /// <summary>
        /// Takes the live scoring entries, orders them by place and pairs each with the first
        /// telemetry entry that has the same mID. Sector times are passed in milliseconds.
        /// CurrentLap is completed laps plus one. CurrentLapHighPrecision adds the lap fraction, so
        /// 5 completed laps and 2500 m of a 5000 m track give 5.5. GaptoLeader is null for a lapped
        /// car whose time gap reads zero. Speed is the local velocity magnitude times 3.6.
        /// </summary>
        protected override List<Opponent> GD_Opponents()
        {
            var opponents = NewData.Raw.Scoring.mVehicles.Take(NewData.Raw.Scoring.mScoringInfo.mNumVehicles).OrderBy(i => i.mPlace).Select(scoring =>
            {
                var telemetry = NewData.Raw.telemetry.mVehicles.FirstOrDefault(j => scoring.mID == j.mID);
                var vehicleName = getNameFromBytes(scoring.mVehicleName);
                var tpos = telemetry.mPos;
                var result = new Opponent()
                {
                    Coordinates = new[] { tpos.x, tpos.y, -tpos.z },
                    Name = getNameFromBytes(scoring.mDriverName),
                    TeamName = getNameFromBytes(scoring.mPitGroup),
                    CarName = Regex.Replace(vehicleName.Split(':').First(), "#[0-9]*", "").Trim(),
                    CarClass = getNameFromBytes(scoring.mVehicleClass),
                    Position = scoring.mPlace,
                    IsPlayer = scoring.mIsPlayer > 0,
                    BestLapTime = TimeSpanFromSeconds((float)scoring.mBestLapTime),
                    CarNumber = GetCarNumber(vehicleName),
                    CurrentLap = scoring.mTotalLaps + 1,
                    LastLapTime = TimeSpanFromSeconds(Math.Max(0, (float)scoring.mLastLapTime)),
                    TrackPositionPercent = scoring.mLapDist / NewData.Raw.Data.mLapDist,
                    CurrentLapHighPrecision = scoring.mTotalLaps + scoring.mLapDist / NewData.Raw.Data.mLapDist,
                    GaptoLeader = scoring.mLapsBehindLeader > 0 && scoring.mTimeBehindLeader == 0 ? (double?)null : (scoring.mTimeBehindLeader),
                    LapsToLeader = scoring.mLapsBehindLeader,
                    PitRequested = scoring.mPitState == 1,
                    DidNotFinish = scoring.mFinishStatus == (int)FinishStatus.DNF,
                    DidNotQualify = scoring.mFinishStatus == (int)FinishStatus.DQ,

                    BestLapSectorTimes = SectorTimes.FromTimes(scoring.mBestSector1 * 1000, scoring.mBestSector2 * 1000, scoring.mBestLapTime * 1000),
                    LastLapSectorTimes = SectorTimes.FromTimes(scoring.mLastSector1 * 1000, scoring.mLastSector2 * 1000, scoring.mLastLapTime * 1000),
                    CurrentLapSectorTimes = SectorTimes.FromTimes(scoring.mCurSector1 * 1000, scoring.mCurSector2 * 1000),
                    CurrentLapTime = TimeSpan.FromMilliseconds(Math.Max(0, (NewData.Raw.Data.mCurrentET - scoring.mLapStartET) * 1000)),
                    IsCarInGarage = scoring.mInGarageStall > 0,
                    Speed = Math.Sqrt(
                        scoring.mLocalVel.x * scoring.mLocalVel.x +
                        scoring.mLocalVel.y * scoring.mLocalVel.y +
                        scoring.mLocalVel.z * scoring.mLocalVel.z) * 3.6,
                };
                // A car counts as in the pit lane when it is in its garage stall or the top bit of
                // its telemetry mCurrentSector is set.
                result.IsCarInPitLane = result.IsCarInGarage == true || (telemetry.mCurrentSector & 0x80000000) > 0;
                // Being in the pit box additionally needs pit state 3 and a speed under 5 km/h
                // while in the pit lane; the garage alone is also enough.
                result.IsCarInPit = result.IsCarInGarage == true || (result.IsCarInPitLane && scoring.mPitState == 3 && result.Speed < 5);
                result.FrontTyreCompound = GetCompound(getNameFromBytes(telemetry.mFrontTireCompoundName));
                result.RearTyreCompound = GetCompound(getNameFromBytes(telemetry.mRearTireCompoundName));
                // The game code joins the compound index and its raw name, for example "1-Soft",
                // so compounds with equal names but different indexes stay distinct.
                result.FrontTyreCompoundGameCode = telemetry.mFrontTireCompoundIndex.ToString() + "-" + getNameFromBytes(telemetry.mFrontTireCompoundName);
                result.RearTyreCompoundGameCode = telemetry.mRearTireCompoundIndex.ToString() + "-" + getNameFromBytes(telemetry.mRearTireCompoundName);
                // Keeps the raw scoring and telemetry entries so consumers can read fields not
                // mapped above.
                result.ExtraData = new List<object>() { scoring, telemetry };

                return result;
            }).ToList();
            return opponents;
        }
        /// <summary>
        /// Case-insensitive tests run in the order wet, dry, hard, soft, medium, and the first
        /// match wins. For example, "Soft Wet" gives "W". An unmatched name is returned unchanged.
        /// </summary>
        protected string GetCompound(string compoundName)
        {
            if (compoundName.ToLower().Contains("wet"))
            {
                return "W";
            }
            if (compoundName.ToLower().Contains("dry"))
            {
                return "D";
            }
            if (compoundName.ToLower().Contains("hard"))
            {
                return "H";
            }
            if (compoundName.ToLower().Contains("soft"))
            {
                return "S";
            }
            if (compoundName.ToLower().Contains("medium"))
            {
                return "M";
            }
            return compoundName;
        }
        /// <summary>
        /// Returns the digits after the first '#' and caches them per vehicle name. Example: "Car
        /// #23" gives "23". A name without '#', or with '#' followed by no digits, gives "", and
        /// that empty result is cached too.
        /// </summary>
        protected string GetCarNumber(string carName)
        {
            string carNumber = "";
            if (!CarNumbers.TryGetValue(carName, out carNumber))
            {
                Match match = Regex.Match(carName, @"#([0-9]*)");
                if (match.Success)
                {
                    carNumber = match.Groups[1].Value;
                }
                CarNumbers[carName] = carNumber;
            }
            return carNumber;
        }
        protected override int GD_PitLimiterOn() => NewData.Raw.CurrentPlayerTelemetry.mSpeedLimiter <= 0 ? 0 : 1;

        protected override int GD_Position() { return NewData.Raw.CurrentPlayer.mPlace; }

        protected override double GD_RoadTemperature() { return NewData.Raw.Data.mTrackTemp; }

        protected override double GD_Rpms() { return NewData.Raw.CurrentPlayerTelemetry.mEngineRPM; }

        /// <summary>
        /// The end time comes from mEndET when positive. Otherwise it is 0 for lap-limited
        /// sessions, which yields zero time left, and 3630 s for the rest. The current time is the
        /// player's elapsed time, or the scoring mCurrentET when that is zero. Example: end 3600
        /// and current 1200 gives 2400 s. A current time past the end gives a negative span.
        /// </summary>
        protected override TimeSpan GD_SessionTimeLeft()
        {
            var sessionlength = GD_TotalLaps();

            var endTime = (float)NewData.Raw.Scoring.mScoringInfo.mEndET > 0
                ? (float)NewData.Raw.Scoring.mScoringInfo.mEndET
                : sessionlength > 0 ? 0 : 60 * 60 + 30;

            var currentTime = (float)NewData.Raw.CurrentPlayerTelemetry.mElapsedTime;
            if (currentTime == 0)
            {
                currentTime = (float)NewData.Raw.Scoring.mScoringInfo.mCurrentET;
            }

            return TimeSpan.FromSeconds(endTime > 0 ? endTime - currentTime : 0);
        }

        /// <summary>
        /// Each group of numbered sessions collapses to one label; unknown values give "".
        /// </summary>
        protected override string GD_SessionTypeName()
        {
            switch (NewData.Raw.Scoring.mScoringInfo.mSession)
            {
                case (int)ESession.TrainingDay:
                    return "Test day";
                case (int)ESession.PracHour1:
                case (int)ESession.PracHour2:
                case (int)ESession.PracHour3:
                case (int)ESession.PracHour4:
                    return "Practice";
                case (int)ESession.QualHour1:
                case (int)ESession.QualHour2:
                case (int)ESession.QualHour3:
                case (int)ESession.QualHour4:
                    return "Qualify";
                case (int)ESession.WarmUp:
                    return "Warmup";
                case (int)ESession.Race1:
                case (int)ESession.Race2:
                case (int)ESession.Race3:
                case (int)ESession.Race4:
                    return "Race";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Magnitude of the player's local velocity vector in metres per second; GD_SpeedKmh
        /// multiplies it by 3.6.
        /// </summary>
        private double getVehicleSpeed()
        {
            return Math.Sqrt(NewData.Raw.CurrentPlayerTelemetry.mLocalVel.x * NewData.Raw.CurrentPlayerTelemetry.mLocalVel.x +
                NewData.Raw.CurrentPlayerTelemetry.mLocalVel.y * NewData.Raw.CurrentPlayerTelemetry.mLocalVel.y +
                NewData.Raw.CurrentPlayerTelemetry.mLocalVel.z *
                           NewData.Raw.CurrentPlayerTelemetry.mLocalVel.z);
        }


        protected override double GD_SpeedKmh() => getVehicleSpeed() * 3.6;

        /// <summary>
        /// Traction control is inferred from the gap between the raw throttle and the throttle the
        /// game applies. Example: unfiltered 0.9 and filtered 0.7 give 0.2, which lies in the 0.1
        /// to 0.3 band, and CancelTC then turns it into a pulsing flag.
        /// </summary>
        [Computed]
        protected override int GD_TCActive() => CancelTC((-NewData.Raw.CurrentPlayerTelemetry.mFilteredThrottle + NewData.Raw.CurrentPlayerTelemetry.mUnfilteredThrottle).Between(0.1, 0.3)) ? 1 : 0;

        protected override int GD_TCLevel() => NewData.Raw.extended.mPhysics.mTractionControl;

        /// <summary>
        /// Reads the per-wheel ABSForce estimates that GuessABS writes during PreParseData; any
        /// wheel above 0.05 counts as ABS active.
        /// </summary>
        [Computed]
        protected override int GD_ABSActive() => NewData.Raw.physicsGuessing.ABSForce.Any(i => i > 0.05) ? 1 : 0;

        protected override int GD_ABSLevel() => NewData.Raw.extended.mPhysics.mAntiLockBrakes;

        /// <summary>
        /// A max-laps value of 0 or less, or 1000 or more, is treated as not lap-limited and
        /// reported as 0.
        /// </summary>
        protected override int GD_TotalLaps()
        {
            if (NewData.Raw.Scoring.mScoringInfo.mMaxLaps <= 0 || NewData.Raw.Scoring.mScoringInfo.mMaxLaps >= 1000)
            {
                return 0;
            }

            return NewData.Raw.Scoring.mScoringInfo.mMaxLaps;
        }

        [NotAvailable]
        protected override string GD_TrackConfig() { return null; }

        /// <summary>
        /// The track name is decoded with Encoding.Default, unlike the UTF-8 default used for other
        /// names.
        /// </summary>
        protected override string GD_TrackName() { return getNameFromBytes(NewData.Raw.Data.mTrackName, Encoding.Default); }

        /// <summary>
        /// Dividing pascals by 100000 gives bar.
        /// </summary>
        protected override double GD_Turbo() => NewData.Raw.CurrentPlayerTelemetry.mTurboBoostPressure / 100000;

        /// <summary>
        /// Averages the three tread temperatures in Kelvin and then converts to Celsius.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeft() => NewData.Raw.CurrentPlayerTelemetry.mWheels[0].mTemperature.Average() - 273.15f;

        protected override double GD_TyreTemperatureFrontRight() => NewData.Raw.CurrentPlayerTelemetry.mWheels[1].mTemperature.Average() - 273.15f;

        protected override double GD_TyreTemperatureRearLeft() => NewData.Raw.CurrentPlayerTelemetry.mWheels[2].mTemperature.Average() - 273.15f;

        protected override double GD_TyreTemperatureRearRight() => NewData.Raw.CurrentPlayerTelemetry.mWheels[3].mTemperature.Average() - 273.15f;

        /// <summary>
        /// Left wheels read index 2 as inner and 0 as outer, while right wheels read 0 as inner and
        /// 2 as outer.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftInner() => NewData.Raw.CurrentPlayerTelemetry.mWheels[0].mTemperature[2] - 273.15f;

        protected override double GD_TyreTemperatureFrontLeftMiddle() => NewData.Raw.CurrentPlayerTelemetry.mWheels[0].mTemperature[1] - 273.15f;

        protected override double GD_TyreTemperatureFrontLeftOuter() => NewData.Raw.CurrentPlayerTelemetry.mWheels[0].mTemperature[0] - 273.15f;

        protected override double GD_TyreTemperatureFrontRightInner() => NewData.Raw.CurrentPlayerTelemetry.mWheels[1].mTemperature[0] - 273.15f;

        protected override double GD_TyreTemperatureFrontRightMiddle() => NewData.Raw.CurrentPlayerTelemetry.mWheels[1].mTemperature[1] - 273.15f;

        protected override double GD_TyreTemperatureFrontRightOuter() => NewData.Raw.CurrentPlayerTelemetry.mWheels[1].mTemperature[2] - 273.15f;

        protected override double GD_TyreTemperatureRearLeftInner() => NewData.Raw.CurrentPlayerTelemetry.mWheels[2].mTemperature[2] - 273.15f;

        protected override double GD_TyreTemperatureRearLeftMiddle() => NewData.Raw.CurrentPlayerTelemetry.mWheels[2].mTemperature[1] - 273.15f;

        protected override double GD_TyreTemperatureRearLeftOuter() => NewData.Raw.CurrentPlayerTelemetry.mWheels[2].mTemperature[0] - 273.15f;

        protected override double GD_TyreTemperatureRearRightInner() => NewData.Raw.CurrentPlayerTelemetry.mWheels[3].mTemperature[0] - 273.15f;

        protected override double GD_TyreTemperatureRearRightMiddle() => NewData.Raw.CurrentPlayerTelemetry.mWheels[3].mTemperature[1] - 273.15f;

        protected override double GD_TyreTemperatureRearRightOuter() => NewData.Raw.CurrentPlayerTelemetry.mWheels[3].mTemperature[2] - 273.15f;

        /// <summary>
        /// Multiplying by 0.145038 converts kPa to psi. Example: 180 kPa gives about 26.1 psi.
        /// </summary>
        protected override double GD_TyrePressureFrontLeft() => NewData.Raw.CurrentPlayerTelemetry.mWheels[0].mPressure * 0.000145038 * 1000;

        protected override double GD_TyrePressureFrontRight() => NewData.Raw.CurrentPlayerTelemetry.mWheels[1].mPressure * 0.000145038 * 1000;

        protected override double GD_TyrePressureRearLeft() => NewData.Raw.CurrentPlayerTelemetry.mWheels[2].mPressure * 0.000145038 * 1000;

        protected override double GD_TyrePressureRearRight() => NewData.Raw.CurrentPlayerTelemetry.mWheels[3].mPressure * 0.000145038 * 1000;

        [NotAvailable]
        protected override double GD_TyreDirtFrontLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtFrontRight() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtRearLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtRearRight() => 0;

        /// <summary>
        /// The wear fraction is multiplied by 100 to give a percentage.
        /// </summary>
        protected override double GD_TyreWearFrontLeft() => NewData.Raw.CurrentPlayerTelemetry.mWheels[0].mWear * 100;

        protected override double GD_TyreWearFrontRight() => NewData.Raw.CurrentPlayerTelemetry.mWheels[1].mWear * 100;

        protected override double GD_TyreWearRearLeft() => NewData.Raw.CurrentPlayerTelemetry.mWheels[2].mWear * 100;

        protected override double GD_TyreWearRearRight() => NewData.Raw.CurrentPlayerTelemetry.mWheels[3].mWear * 100;
        /// <summary>
        /// Returns null unless the sector time is strictly positive; the negated test also returns
        /// null for NaN.
        /// </summary>
        protected override TimeSpan? GD_Sector1Time()
        {

            if (!(NewData.Raw.CurrentPlayer.mCurSector1 > 0))
                return null;
            return TimeSpan.FromSeconds(NewData.Raw.CurrentPlayer.mCurSector1);
        }

        protected override TimeSpan? GD_Sector2Time()
        {
            if (!(NewData.Raw.CurrentPlayer.mCurSector2 > 0))
                return null;
            return TimeSpan.FromSeconds(NewData.Raw.CurrentPlayer.mCurSector2);
        }

        /// <summary>
        /// Requires lastData to be set by a successful IsGameRunning. The player is the first
        /// scoring entry with the player flag, and its telemetry is the entry with the same mID.
        /// The resizes cut the arrays to their live counts. Example: 128 slots with mNumVehicles 20
        /// leave 20 entries.
        /// </summary>
        protected override T GetNewRawData()
        {
            T res = new T()
            {
                Data = lastData.scoring.mScoringInfo,
                CurrentPlayer = lastData.scoring.mVehicles.FirstOrDefault(i => i.mIsPlayer > 0),
                Scoring = lastData.scoring,
                extended = lastData.extended,
                telemetry = lastData.telemetry,
                rules = lastData.rules,
                forceFeedback = lastData.forceFeedback,
                graphics = lastData.graphics,
            };
            res.CurrentPlayerTelemetry = lastData.telemetry.mVehicles.FirstOrDefault(i => i.mID == res.CurrentPlayer.mID);
            // Lap time is session time minus the player's lap start time, smoothed between
            // unchanged updates by Interpolate.
            res.TimeInterpolation = Interpolate(TimeSpanFromSeconds((float)(res.Data.mCurrentET - res.CurrentPlayer.mLapStartET)));
            Array.Resize(ref res.telemetry.mVehicles, res.telemetry.mNumVehicles);
            Array.Resize(ref res.Scoring.mVehicles, res.Scoring.mScoringInfo.mNumVehicles);
            Array.Resize(ref res.rules.mParticipants, res.rules.mTrackRules.mNumParticipants);
            return res;
        }

        DateTime lastEtChange;
        /// <summary>
        /// Paused means mCurrentET has not changed for more than 1 s. On the first sample the clock
        /// is reset and not paused is reported.
        /// </summary>
        protected override bool IsGamePaused()
        {
            if (data.OldData == null)
            {
                lastEtChange = DateTime.UtcNow;
                return false;
            }
            if (NewData.Raw.Data.mCurrentET != OldData.Raw.Data.mCurrentET)
                lastEtChange = DateTime.UtcNow;

            return (DateTime.UtcNow - lastEtChange).TotalSeconds > 1;
        }

        /// <summary>
        /// Skips reading for 2 s after lasttry. A GameDataCorruptionException keeps the previous
        /// snapshot. Any other exception clears lastData and starts the 2 s backoff.
        /// </summary>
        protected override bool IsGameRunning()
        {
            if (lasttry.AddMilliseconds(2000) > DateTime.UtcNow)
                return false;
            try
            {
                var res = datareader.ReadGameData(false) as RF2StructWrapper;
                lastData = res;

            }
            catch (GameDataCorruptionException)
            {

            }
            catch (Exception)
            {
                lastData = null;
                lasttry = DateTime.UtcNow;
            }
            return lastData != null;
        }

        /// <summary>
        /// Runs only when a previous sample exists. A lap time that falls back by less than 1 s is
        /// treated as jitter: the old value is set 1 µs below the new one, so the time never
        /// appears to go backwards. Larger drops are left alone so a real lap reset is still seen.
        /// GuessABS then fills the per-wheel estimates, followed by the summary values.
        /// </summary>
        protected override void PreParseData()
        {
            if (data.OldData != null)
            {
                var NewTime = NewData.Raw.TimeInterpolation;
                if (data.OldData.CurrentLapTime > NewTime)
                {

                    if (Math.Abs((NewTime - data.OldData.CurrentLapTime).TotalSeconds) < 1)
                    {
                        SimHub.Logging.Current.Debug("API Time error fixed");
                        data.OldData.CurrentLapTime = NewTime - TimeSpan.FromMilliseconds(0.001);
                    }
                }
                GuessABS();
                NewData.Raw.physicsGuessing.ThrottleDelta = -NewData.Raw.CurrentPlayerTelemetry.mFilteredThrottle + NewData.Raw.CurrentPlayerTelemetry.mUnfilteredThrottle;
                NewData.Raw.physicsGuessing.ABSForceMax = NewData.Raw.physicsGuessing.ABSForce.Max();
                // Negated so that the largest shortfall of actual brake pressure compared with
                // expected pressure becomes the largest positive number.
                NewData.Raw.physicsGuessing.BrakePressureVsExpectedDeltaMax = -NewData.Raw.physicsGuessing.BrakePressureVsExpectedDelta.Max();
            }
        }
        /// <summary>
        /// Runs only above 5 km/h with the brake over 2% now and over 0.2 raw in the previous
        /// sample. Front wheels expect pedal × (1 − rear bias) and rear wheels pedal × rear bias.
        /// Example: rear bias 0.4 and pedal 0.8 give a front expectation of 0.48. An actual
        /// pressure of 0.3 gives a delta of −0.18, below −0.1, so the force is 0.18 / 0.48 = 0.375.
        /// It is then raised to the relative gap between raw and filtered pedal if that gap is
        /// larger.
        /// </summary>
        protected virtual void GuessABS()
        {
            if (data.OldData != null)
            {
                if (GD_SpeedKmh() > 5 && GD_Brake() > 2 && OldData.Raw.CurrentPlayerTelemetry.mUnfilteredBrake > 0.2)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        var WheelResistance = NewData.Raw.CurrentPlayerTelemetry.mRearBrakeBias;
                        if (i < 2)
                            WheelResistance = 1 - WheelResistance;
                        var ActualBrake = GetBrakePressure(i);
                        var ExpectedBrakePressureWithoutTC = GetMUnfilteredBrake() * WheelResistance;
                        if (ExpectedBrakePressureWithoutTC > 0)
                        {
                            NewData.Raw.physicsGuessing.ExpectedBrakePressureWithoutABS[i] = ExpectedBrakePressureWithoutTC;
                            NewData.Raw.physicsGuessing.BrakePressureVsExpectedDelta[i] = ActualBrake - ExpectedBrakePressureWithoutTC;
                            if (NewData.Raw.physicsGuessing.BrakePressureVsExpectedDelta[i] < -0.1)
                            {
                                NewData.Raw.physicsGuessing.ABSForce[i] = Math.Max(0, Math.Abs(ActualBrake - ExpectedBrakePressureWithoutTC) / ExpectedBrakePressureWithoutTC);
                            }
                        }
                        // Skips the pedal-gap ratio at a very small pedal value, so the division
                        // by it stays away from zero.
                        if (GetMUnfilteredBrake() > 0.02)
                        {
                            NewData.Raw.physicsGuessing.ABSForce[i] = Math.Max((GetMUnfilteredBrake() - GetMFilteredBrake()) / GetMUnfilteredBrake(), NewData.Raw.physicsGuessing.ABSForce[i]);
                        }

                    }
                }
            }
        }
        /// <summary>
        /// The brake readers are virtual so derived classes can supply other pedal or pressure
        /// sources to GuessABS.
        /// </summary>
        protected virtual double GetMFilteredBrake()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mFilteredBrake;
        }
        protected virtual double GetMUnfilteredBrake()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mUnfilteredBrake;
        }
        protected virtual double GetBrakePressure(int i)
        {
            return NewData.Raw.CurrentPlayerTelemetry.mWheels[i].mBrakePressure;
        }
        /// <summary>
        /// While running above 1 km/h, it keeps running maxima of wheel grip fraction and absolute
        /// suspension deflection; otherwise it resets them to 0. Wheel slip is advertised only once
        /// some grip fraction above 0 has been seen, and suspension velocity only once a non-zero
        /// deflection has been seen.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            if (data?.NewData != null && data.OldData != null)
            {
                if (data?.GameRunning == true && data?.GameNewData?.SpeedKmh > 1 && data?.GameOldData != null)
                    MaxGripFract = Math.Max(MaxGripFract, data?.GameNewData?.Raw?.CurrentPlayerTelemetry.mWheels?.Max(i => i.mGripFract) ?? 0);
                else
                    MaxGripFract = 0;

                if (data?.GameRunning == true && data?.NewData?.SpeedKmh > 1 && data?.GameOldData != null)
                    MaxSuspDeflection = Math.Max(MaxSuspDeflection, Math.Abs(data?.GameNewData?.Raw?.CurrentPlayerTelemetry.mWheels?.Max(i => i.mSuspensionDeflection) ?? 0));
                else
                    MaxSuspDeflection = 0;

            }
            return new FeedbackCapabilities()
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
                WheelsSlip = MaxGripFract > 0,
                WheelsSpeed = true,
                SuspensionVelocity = MaxSuspDeflection != 0,
                SuspensionVelocityPartial = true,
                WheelsRPS = true,
                Sway = true,
                Surge = true,
                Heave = true,
                GroundSpeed = true,
                LocalVelocity = true,
                TCActive = true,
                ABSActive = true,
                HasTrackLength = true,
                HasTrackProgression = true,
            };

        }

        protected override double? GD_GroundSpeedKmH()
        {
            return FeedbackData.ToSpeed(NewData.Raw.CurrentPlayerTelemetry.mLocalVel.x, NewData.Raw.CurrentPlayerTelemetry.mLocalVel.y, NewData.Raw.CurrentPlayerTelemetry.mLocalVel.z) * 3.6;
        }

        /// <summary>
        /// Running maxima updated by GD_GetFeedbackCapabilities; MaxGripFract is also reset by the
        /// lap, restart and state-change handlers.
        /// </summary>
        protected double MaxGripFract = 0;
        protected double MaxSuspDeflection = 0;
        /// <summary>
        /// Fills per-wheel values only when the game runs and a previous sample exists; otherwise
        /// it returns zero-filled defaults. Slip is 1 minus grip fraction. Rumble is set for
        /// surface codes from Grass through Kerb.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            var result = new FeedbackData()
            {
                DefaultMaxSpeed = 150
            };
            if (data.GameRunning && data.GameOldData != null)
            {

                for (int i = 0; i < 4; i++)
                {
                    result.WheelSlip[i] = 1 - NewData.Raw.CurrentPlayerTelemetry.mWheels[i].mGripFract;
                    // Dividing the negated rotation by 2π gives revolutions per second. Example:
                    // −62.83 rad/s gives 10 rps, and with a 33 cm radius CalculateSpeed gives
                    // about 20.7 m/s, or 74.6 km/h.
                    result.WheelRPS[i] = -NewData.Raw.CurrentPlayerTelemetry.mWheels[i].mRotation / 6.28319;
                    result.WheelSpeed[i] = CalculateSpeed(result.WheelRPS[i], NewData.Raw.CurrentPlayerTelemetry.mWheels[i].mStaticUndeflectedRadius / 100.0) * 3.6;
                    result.WheelRumble[i] = NewData.Raw.CurrentPlayerTelemetry.mWheels[i].mSurfaceType.Between((byte)rF2SurfaceType.Grass, (byte)rF2SurfaceType.Kerb) ? 1 : 0;
                    // Deflection change divided by the packet time gap. Identical packet times
                    // leave it at its default.
                    result.SuspensionVelocity[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : (NewData.Raw.CurrentPlayerTelemetry.mWheels[i].mSuspensionDeflection - OldData.Raw.CurrentPlayerTelemetry.mWheels[i].mSuspensionDeflection) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    // Stores the same deflection-rate value a second time in the Ms field.
                    result.SuspensionVelocityMs[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : (NewData.Raw.CurrentPlayerTelemetry.mWheels[i].mSuspensionDeflection - OldData.Raw.CurrentPlayerTelemetry.mWheels[i].mSuspensionDeflection) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    result.WheelInGrassOrGravel[i] = ((int)NewData.Raw.CurrentPlayerTelemetry.mWheels[i].mSurfaceType).In((int)rF2SurfaceType.Grass, (int)rF2SurfaceType.Gravel);
                    result.WheelsOnKerbs[i] = NewData.Raw.CurrentPlayerTelemetry.mWheels[i].mSurfaceType == (byte)rF2SurfaceType.Kerb;
                }
                // Remaps the game axes into the feedback convention: negated z becomes the first
                // component, negated x the second and y the third.
                result.LocalVelocity = new LocalVelocity(
                    -NewData.Raw.CurrentPlayerTelemetry.mLocalVel.z,
                    -NewData.Raw.CurrentPlayerTelemetry.mLocalVel.x,
                    +NewData.Raw.CurrentPlayerTelemetry.mLocalVel.y
                );
            }
            return result;
        }

        /// <summary>
        /// One revolution covers the circumference 2πr, so speed is the circumference times
        /// revolutions per second, in metres per second when r is in metres.
        /// </summary>
        protected static double CalculateSpeed(double rps, double radius)
        {
            return 2 * Math.PI * rps * radius;
        }

        /// <summary>
        /// Multiplying by 57.296 converts radians to degrees. Pitch is the angle between the
        /// negated z of row 1 and the combined z of rows 0 and 2.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
            var values = data.GameNewData.Raw.CurrentPlayerTelemetry.mOri;

            return (float)Math.Atan2(-values[1].z, Math.Sqrt(-values[0].z * -values[0].z + -values[2].z * -values[2].z)) * 57.296f;
        }

        protected override double GD_OrientationRoll()
        {
            var values = data.GameNewData.Raw.CurrentPlayerTelemetry.mOri;
            // Roll uses the x components in the same arrangement as pitch, without the negation.
            return (float)Math.Atan2(values[1].x, Math.Sqrt(values[0].x * values[0].x + values[2].x * values[2].x)) * 57.296f;
        }

        protected override double GD_OrientationYaw()
        {
            var values = data.GameNewData.Raw.CurrentPlayerTelemetry.mOri;
            // Yaw is the atan2 of the z components of rows 0 and 2, converted to degrees.
            return (float)Math.Atan2(values[0].z, values[2].z) * 57.296f;
        }

        /// <summary>
        /// A session reset is reported whenever session time goes backwards between two consecutive
        /// samples.
        /// </summary>
        protected override bool HasSessionReset()
        {
            if (data.OldData != null)
            {
                if (OldData.Raw.Data.mCurrentET > NewData.Raw.Data.mCurrentET)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sway, heave and surge read the local acceleration's x, y and z axes respectively,
        /// unconverted.
        /// </summary>
        protected override double? GD_AccelerationSway()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mLocalAccel.x;
        }

        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mLocalAccel.y;
        }

        protected override double? GD_AccelerationSurge()
        {
            return NewData.Raw.CurrentPlayerTelemetry.mLocalAccel.z;
        }
    }

}
