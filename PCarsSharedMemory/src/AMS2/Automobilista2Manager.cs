/*
 * Turns each raw shared-memory snapshot from an AMS2Reader into the common telemetry values that
 * GameManagerBase asks for through its GD_ overrides. The constructor starts the reader,
 * GetNewRawData pulls a struct from it, and Exit stops it. Most getters read NewData directly,
 * while suspension velocity, lap validity, sector tracking and last-lap splits compare NewData
 * with OldData. Every player-specific value is looked up through GetParticipantIndex, which
 * remembers the viewed driver's name in oldplayerName so the player can be found again if the
 * viewed index changes. Opponents keep their sector progress between frames through
 * AMS2Opponent.LastKnownSector.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using PCarsSharedMemory.AMS2.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using TaltaZa;
using static PCarsSharedMemory.AMS2.Enums;
using PCarsSharedMemory.AMS2.Reader;

namespace PCarsSharedMemory.AMS2
{
    public class Automobilista2Manager : GameManagerBase<AMS2APIStruct, AMS2Reader>
    {
        /// <summary>
        /// Name of the participant last resolved through mViewedParticipantIndex.
        /// GetParticipantIndex sets it only on its normal path and searches for it when the viewed
        /// index stops matching the previous frame. It stays null until the first successful
        /// lookup.
        /// </summary>
        string oldplayerName = null;

        /// <summary>
        /// The reader is created and started here, so data can be read as soon as the manager
        /// exists. Exit is the matching call that stops it.
        /// </summary>
        public Automobilista2Manager()
        {
            this.datareader = new AMS2Reader();
            this.datareader.Start();
        }

        /// <summary>
        /// Maps the raw gear number to a display string. 0 becomes "N" and -1 becomes "R". Any
        /// other value is printed as is, so 3 gives "3" and an unexpected -2 gives "-2".
        /// </summary>
        public static string GetGear(int gear)
        {
            if (gear == 0)
            {
                return "N";
            }
            else if (gear == -1)
            {
                return "R";
            }
            return gear.ToString();
        }

        [NotAvailable]
        public override bool? GD_PushToPassActive()
        {
            return null;
        }
        /// <summary>
        /// Stops the reader started in the constructor. After this, GetNewRawData has nothing live
        /// to pull from.
        /// </summary>
        public override void Exit()
        {
            this.datareader.Stop();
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
        /// Builds a blank struct with every array preallocated: 3 entries for vector fields, 4 for
        /// per-wheel fields and 2 for wings. Code that indexes these arrays on a sample therefore
        /// does not hit a null array.
        /// </summary>
        public override AMS2APIStruct GetDataSample()
        {
            return new AMS2APIStruct()
            {
                mOrientation = new float[3],
                mLocalVelocity = new float[3],
                mWorldVelocity = new float[3],
                mAngularVelocity = new float[3],
                mLocalAcceleration = new float[3],
                mWorldAcceleration = new float[3],

                mExtentsCentre = new float[3],
                mTyreFlags = new uint[4],
                mTerrain = new uint[4],
                mTyreY = new float[4],
                mTyreRPS = new float[4],
                mTyreSlipSpeed = new float[4],
                mTyreTemp = new float[4],
                mTyreGrip = new float[4],
                mTyreHeightAboveGround = new float[4],
                mTyreLateralStiffness = new float[4],
                mTyreWear = new float[4],
                mBrakeDamage = new float[4],
                mSuspensionDamage = new float[4],
                mBrakeTempCelsius = new float[4],
                mTyreTreadTemp = new float[4],
                mTyreLayerTemp = new float[4],
                mTyreCarcassTemp = new float[4],
                mTyreRimTemp = new float[4],
                mTyreInternalAirTemp = new float[4],
                mWheelLocalPositionY = new float[4],
                mSuspensionTravel = new float[4],
                mSuspensionVelocity = new float[4],
                mAirPressure = new float[4],
                mTyreCompound = new PCarsTyreCompoundStruct[4],
                mRideHeight = new float[4],
                mTyreTempRight = new float[4],
                mTyreTempCenter = new float[4],
                mTyreTempLeft = new float[4],
                mWings = new float[2]
            };
        }

        /// <summary>
        /// Counts as in race if either in-game flag's bits are present in mGameState, or if the raw
        /// state is 4 or higher. HasFlag tests bit inclusion rather than equality.
        /// </summary>
        public override bool IsGameInRace()
        {
            return ((eGameState)NewData.Raw.mGameState).HasFlag(eGameState.GAME_INGAME_PAUSED) ||
                ((eGameState)NewData.Raw.mGameState).HasFlag(eGameState.GAME_INGAME_PLAYING) ||
                NewData.Raw.mGameState >= 4;
        }

        protected override int GD_ABSActive()
        {
            return ((eCarFlags)NewData.Raw.mCarFlags).HasFlag(eCarFlags.CAR_ABS) ? 1 : 0;
        }

        /// <summary>
        /// Negative settings are clamped to 0, so a raw -1 reports level 0.
        /// </summary>
        protected override int GD_ABSLevel()
        {
            return Math.Max(this.NewData.Raw.mAntiLockSetting, 0);
        }

        /// <summary>
        /// The local acceleration vector is split by axis: index 1 is heave, index 2 is surge and
        /// index 0 is sway.
        /// </summary>
        protected override double? GD_AccelerationHeave()
        {
            return this.NewData.Raw.mLocalAcceleration[1];
        }

        protected override double? GD_AccelerationSurge()
        {
            return this.NewData.Raw.mLocalAcceleration[2];
        }

        protected override double? GD_AccelerationSway()
        {
            return this.NewData.Raw.mLocalAcceleration[0];
        }

        protected override double GD_AirTemperature()
        {
            return this.NewData.Raw.mAmbientTemperature;
        }

        protected override TimeSpan? GD_AllTimeBest()
        {
            return TimeSpanFromSeconds(this.NewData.Raw.mPersonalFastestLapTime, TimeSpan.Zero);
        }

        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpanFromSeconds(this.NewData.Raw.mSessionFastestLapTime, TimeSpan.Zero);
        }

        protected override double GD_Brake()
        {
            return this.NewData.Raw.mBrake * 100.0;
        }

        /// <summary>
        /// Reports the share opposite to the raw fraction, as a percentage rounded to one decimal.
        /// For example, a raw 0.42 gives 100 - 42 = 58.0.
        /// </summary>
        protected override double? GD_BrakeBias()
        {
            return Math.Round(100f - this.NewData.Raw.mBrakeBias * 100f, 1);
        }

        protected override double GD_BrakeTemperatureFrontLeft()
        {
            return NewData.Raw.mBrakeTempCelsius[0];
        }

        protected override double GD_BrakeTemperatureFrontRight()
        {
            return NewData.Raw.mBrakeTempCelsius[1];
        }

        protected override double GD_BrakeTemperatureRearLeft()
        {
            return NewData.Raw.mBrakeTempCelsius[2];
        }

        protected override double GD_BrakeTemperatureRearRight()
        {
            return NewData.Raw.mBrakeTempCelsius[3];
        }

        /// <summary>
        /// Returns null when there is no player index or when the three position components sum to
        /// zero, which treats an unset position as unknown. The Z axis is negated, the same as for
        /// opponents, so (10, 2, 30) becomes [10, 2, -30].
        /// </summary>
        protected override double[] GD_CarCoordinates()
        {
            var idx = this.GetParticipantIndex();
            if (idx >= 0 && this.NewData.Raw.mParticipantData[idx].mWorldPosition.Sum() != 0)
            {
                return new double[]
                {
                    this.NewData.Raw.mParticipantData[idx].mWorldPosition[0],
                    this.NewData.Raw.mParticipantData[idx].mWorldPosition[1],
                    -this.NewData.Raw.mParticipantData[idx].mWorldPosition[2]
                };
            }
            return null;
        }

        protected override double GD_CarDamage1()
        {
            return this.NewData.Raw.mEngineDamage * 100f;
        }

        protected override double GD_CarDamage2()
        {
            return this.NewData.Raw.mAeroDamage * 100f;
        }

        /// <summary>
        /// The four per-wheel brake damage values are averaged and scaled to a percentage. For
        /// example, 0.2, 0, 0, 0 averages to 0.05 and reports 5.
        /// </summary>
        protected override double GD_CarDamage3()
        {
            return this.NewData.Raw.mBrakeDamage.Average() * 100f;
        }

        protected override double GD_CarDamage4()
        {
            return this.NewData.Raw.mSuspensionDamage.Average() * 100f;
        }

        [NotAvailable]
        protected override double GD_CarDamage5()
        {
            return 0;
        }

        protected override string GD_CarModel()
        {
            return this.NewData.Raw.mCarName;
        }

        protected override double GD_Clutch()
        {
            return this.NewData.Raw.mClutch * 100f;
        }

        /// <summary>
        /// The raw lap counter is the lap being driven, so one is subtracted. A raw lap 3 reports 2
        /// completed laps. With no player index the result is 0.
        /// </summary>
        protected override int GD_CompletedLaps()
        {
            var idx = this.GetParticipantIndex();
            if (idx >= 0)
                return (int)this.NewData.Raw.mParticipantData[idx].mCurrentLap - 1;
            return 0;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            return TimeSpanFromSeconds(this.NewData.Raw.mCurrentTime, TimeSpan.Zero);
        }

        /// <summary>
        /// Makes the sector index 1-based and clamps negative raw sectors to 0 first. Raw 0 gives 1
        /// and raw 2 gives 3. A result of 0 means no player index was found, which the sector-time
        /// getters treat as "no split yet".
        /// </summary>
        protected override int GD_CurrentSectorIndex()
        {
            var idx = this.GetParticipantIndex();
            if (idx >= 0)
                return Math.Max(0, this.NewData.Raw.mParticipantData[idx].mCurrentSector) + 1;
            return 0;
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

        /// <summary>
        /// Both DRS getters test bits of the same mDrsState field, so available and active can be
        /// reported at the same time.
        /// </summary>
        protected override int GD_DRSAvailable()
        {
            return ((eDrsState)NewData.Raw.mDrsState).HasFlag(eDrsState.DRS_AVAILABLE_NOW) ? 1 : 0;
        }

        protected override int GD_DRSEnabled()
        {
            return ((eDrsState)NewData.Raw.mDrsState).HasFlag(eDrsState.DRS_ACTIVE) ? 1 : 0;
        }

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        protected override double GD_EngineTorque()
        {
            return this.NewData.Raw.mEngineTorque;
        }

        /// <summary>
        /// A fixed ceiling of 100 against which mBoostAmount in GD_ERSStored is read.
        /// </summary>
        protected override double GD_ERSMax()
        {
            return 100f;
        }

        protected override double GD_ERSStored()
        {
            return this.NewData.Raw.mBoostAmount;
        }

        /// <summary>
        /// Builds motion and haptic feedback from the current frame. The fields that need a
        /// previous frame are filled only when the game is running and an old frame exists.
        /// Otherwise only DefaultMaxSpeed and OnTrack are set.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            bool couldRun = data.GameRunning && data.GameOldData != null;
            FeedbackData result = new FeedbackData()
            {
                DefaultMaxSpeed = 150,
                OnTrack = NewData.Raw.mPitMode != (uint)ePitMode.PIT_MODE_IN_PIT && NewData.Raw.mRaceState <= (uint)eRaceState.RACESTATE_FINISHED
            };

            if (couldRun)
            {
                // The world velocity vector goes through FeedbackData.ToSpeed and the result is
                // multiplied by 3.6, the m/s to km/h factor also used by GD_SpeedKmh.
                result.GroundSpeed = FeedbackData.ToSpeed(data.GameNewData.Raw.mWorldVelocity) * 3.6;
                result.TCActive = GD_TCActive();
                result.ABSActive = GD_ABSActive();
                // The local velocity axes are reordered and negated, so raw (x, y, z) is passed as
                // (-z, -x, -y).
                result.LocalVelocity = new LocalVelocity(-this.NewData.Raw.mLocalVelocity[2], -this.NewData.Raw.mLocalVelocity[0], -this.NewData.Raw.mLocalVelocity[1]);
                for (int i = 0; i < 4; i++)
                {

                    // Suspension velocity is the change in tyre height between the two frames
                    // divided by the elapsed packet time. Equal timestamps give 0 to avoid
                    // dividing by zero. For example, a change of 0.002 over 0.01 s gives 0.2 in
                    // SuspensionVelocityMs and 200 here, because this field is also scaled by
                    // 1000.
                    result.SuspensionVelocity[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : (data.GameNewData.Raw.mTyreY[i] - data.GameOldData.Raw.mTyreY[i]) /
                        (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds * 1000.0;
                    result.SuspensionVelocityMs[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : (data.GameNewData.Raw.mTyreY[i] - data.GameOldData.Raw.mTyreY[i]) /
                        (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;                    
                }

                for (int i = 0; i < 4; i++)
                {
                    // The raw slip speed is scaled down by 10, and the wheel RPS below is
                    // sign-flipped. Both are kept per wheel in the same 0..3 order as the raw
                    // arrays.
                    result.WheelSlip[i] = data.GameNewData.Raw.mTyreSlipSpeed[i] / 10;
                }
                for (int i = 0; i < 4; i++)
                {
                    result.WheelRPS[i] = -data.GameNewData.Raw.mTyreRPS[i];
                }

                for (int i = 0; i < 4; i++)
                {
                    // The terrain is classified by the text of its enum member name. A raw value
                    // with no matching member prints as a number, matches none of the words, and
                    // counts as smooth.
                    string terrain = ((eTerrain)data.GameNewData.Raw.mTerrain[i]).ToString();
                    // Rumble strips, grass and gravel all give rumble, but only rumble strips mark
                    // the wheel as on a kerb.
                    result.WheelRumble[i] = terrain.Contains("RUMBLE") || terrain.Contains("GRASS") || terrain.Contains("GRAVEL") ? 1 : 0;
                    result.WheelsOnKerbs[i] = terrain.Contains("RUMBLE");
                }
            }

            return result;
        }

        protected override int GD_Flag_Black()
        {
            return NewData.Raw.mHighestFlagColour == (uint)eFlagColors.FLAG_COLOUR_BLACK ? 1 : 0;
        }

        protected override int GD_Flag_Blue()
        {
            return NewData.Raw.mHighestFlagColour == (uint)eFlagColors.FLAG_COLOUR_BLUE ? 1 : 0;
        }

        protected override int GD_Flag_Checkered()
        {
            return NewData.Raw.mHighestFlagColour == (uint)eFlagColors.FLAG_COLOUR_CHEQUERED ? 1 : 0;
        }

        protected override int GD_Flag_Green()
        {
            return NewData.Raw.mHighestFlagColour == (uint)eFlagColors.FLAG_COLOUR_GREEN ? 1 : 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }

        /// <summary>
        /// Both white flag variants, final lap and slow car, report as white. Only the single
        /// highest flag colour is checked, so at most one flag getter reports 1 at a time.
        /// </summary>
        protected override int GD_Flag_White()
        {
            return NewData.Raw.mHighestFlagColour == (uint)eFlagColors.FLAG_COLOUR_WHITE_FINAL_LAP || NewData.Raw.mHighestFlagColour == (uint)eFlagColors.FLAG_COLOUR_WHITE_SLOW_CAR ? 1 : 0;
        }

        /// <summary>
        /// Single and double yellow both count as yellow.
        /// </summary>
        protected override int GD_Flag_Yellow()
        {
            return NewData.Raw.mHighestFlagColour == (uint)eFlagColors.FLAG_COLOUR_YELLOW || NewData.Raw.mHighestFlagColour == (uint)eFlagColors.FLAG_COLOUR_DOUBLE_YELLOW ? 1 : 0;
        }

        /// <summary>
        /// The raw level is a fraction of the tank, so it is multiplied by capacity. For example,
        /// 0.5 of a 100 tank gives 50.
        /// </summary>
        protected override double GD_Fuel()
        {
            return this.NewData.Raw.mFuelLevel * this.NewData.Raw.mFuelCapacity;
        }

        protected override string GD_Gear()
        {
            return GetGear(this.NewData.Raw.mGear);
        }

        /// <summary>
        /// Declares which FeedbackData fields this manager fills. GearGrinding and WheelsSpeed are
        /// false because GD_FeedbackData never sets them.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new FeedbackCapabilities
            {
                Brake = true,
                Gear = true,
                GearGrinding = false,
                RPM = true,
                WheelsRumble = true,
                WheelsOnKerbs = true,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSlip = true,
                WheelsRPS = true,
                WheelsSpeed = false,
                Yaw = true,
                Pitch = true,
                Roll = true,
                ABSActive = true,
                TCActive = true,
                Sway = true,
                Surge = true,
                Heave = true,
                GroundSpeed = true,
                LocalVelocity = true,
                HasTrackLength = true,
                HasTrackProgression = true,
            };
        }

        protected override double GD_Handbrake()
        {
            return this.NewData.Raw.mHandBrake * 100f;
        }

        /// <summary>
        /// Both the pit box and the garage count as in pit. Compare GD_IsInPitLane, which leaves
        /// out the garage but includes driving in and out.
        /// </summary>
        protected override int GD_IsInPit()
        {
            if (this.NewData.Raw.mPitMode == (uint)ePitMode.PIT_MODE_IN_PIT || this.NewData.Raw.mPitMode == (uint)ePitMode.PIT_MODE_IN_GARAGE)
            {
                return 1;
            }
            return 0;
        }

        protected override int GD_IsInPitLane()
        {
            switch ((ePitMode)this.NewData.Raw.mPitMode)
            {
                case ePitMode.PIT_MODE_DRIVING_INTO_PITS:
                case ePitMode.PIT_MODE_IN_PIT:
                case ePitMode.PIT_MODE_DRIVING_OUT_OF_PITS:
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// The raw invalidation flag is returned as is. Before that, ResetLapInvalidatedStatus is
        /// called at the two moments a new lap timer begins, which needs OldData to detect.
        /// </summary>
        protected override bool GD_IsLapValid()
        {
            if (OldData != null)
            {
                // The lap timer has just started from zero or less, for example leaving the pits
                // or at the start.
                if (OldData.Raw.mCurrentTime <= 0.0 &&
                    NewData.Raw.mCurrentTime > 0)
                {
                    ResetLapInvalidatedStatus();
                }

                // The lap time went backwards, which happens when a new lap begins. For example,
                // 92.4 followed by 0.3 triggers the reset.
                if (OldData.Raw.mCurrentTime > NewData.Raw.mCurrentTime)
                {
                    ResetLapInvalidatedStatus();
                }
            }

            return !NewData.Raw.mLapInvalidated;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromSeconds(this.NewData.Raw.mLastLapTime, TimeSpan.Zero);
        }

        protected override double GD_MaxFuel()
        {
            return this.NewData.Raw.mFuelCapacity;
        }

        protected override int GD_MaxGears()
        {
            return this.NewData.Raw.mNumGears;
        }

        protected override double GD_MaxRpm()
        {
            return this.NewData.Raw.mMaxRPM;
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }

        /// <summary>
        /// Converts the kPa reading with the usual kPa-to-psi factor, so 400 kPa reports about
        /// 58.0.
        /// </summary>
        protected override double GD_OilPressure()
        {
            return this.NewData.Raw.mOilPressureKPa * 0.145038;
        }

        protected override double GD_OilTemperature()
        {
            return this.NewData.Raw.mOilTempCelsius;
        }

        /// <summary>
        /// Builds one AMS2Opponent for each active participant among the first mNumParticipants
        /// slots, including the player, who is flagged with IsPlayer. Sector progress and last-lap
        /// splits are carried over from OldData by matching Id against the participant name.
        /// Duplicate names therefore share the first match.
        /// </summary>
        protected override List<Opponent> GD_Opponents()
        {
            var opps = new List<Opponent>();
            var playerIdx = this.GetParticipantIndex();

            for (int i = 0; i < this.NewData.Raw.mNumParticipants; i++)
            {
                if (this.NewData.Raw.mParticipantData[i].mIsActive)
                {
                    string name = PC2Helper.getNameFromBytes(this.NewData.Raw.mParticipantData[i].mName);

                    // Starts from the previous frame's LastKnownSector for this name. A driver not
                    // seen before starts at 0.
                    var lastKnownSector = ((OldData?.Opponents?.OfType<AMS2Opponent>()?.FirstOrDefault(o => (o.Id == name)))?.LastKnownSector) ?? 0;

                    // A changed split time means that sector was just written. The checks run 3,
                    // then 2, then 1, so if several change in the same frame the lowest sector
                    // wins. For example, if sectors 1 and 3 both change, LastKnownSector ends at
                    // 1.
                    if (OldData?.Raw.mCurrentSector1Times != null)
                    {
                        if (NewData.Raw.mCurrentSector3Times[i] != OldData.Raw.mCurrentSector3Times[i])
                        {
                            lastKnownSector = 3;
                        }
                        if (NewData.Raw.mCurrentSector2Times[i] != OldData.Raw.mCurrentSector2Times[i])
                        {
                            lastKnownSector = 2;
                        }
                        if (NewData.Raw.mCurrentSector1Times[i] != OldData.Raw.mCurrentSector1Times[i])
                        {
                            lastKnownSector = 1;
                        }
                    }

                    // Current-lap splits include sector 1 only once LastKnownSector is at least 2,
                    // and sector 2 only once it is at least 3. For example, at 2 only the sector 1
                    // time is passed. All split times are multiplied by 1000 into milliseconds,
                    // and the raw sector 3 time is kept in ExtraData.
                    var opponent = new AMS2Opponent
                    {
                        LastKnownSector = lastKnownSector,
                        Coordinates = new double[]
                        {
                            this.NewData.Raw.mParticipantData[i].mWorldPosition[0],
                            this.NewData.Raw.mParticipantData[i].mWorldPosition[1],
                            -this.NewData.Raw.mParticipantData[i].mWorldPosition[2]
                        },
                        Name = name,
                        CarName = this.NewData.Raw.mCarNames[i].value,
                        Position = (int)this.NewData.Raw.mParticipantData[i].mRacePosition,
                        IsPlayer = i == playerIdx,
                        BestLapTime = TimeSpanFromSeconds(this.NewData.Raw.mFastestLapTimes[i], TimeSpan.Zero),
                        CarClass = this.NewData.Raw.mCarClassNames[i].value,
                        IsCarInPit = this.NewData.Raw.mPitModes[i] == (uint)ePitMode.PIT_MODE_IN_PIT,
                        IsCarInGarage = this.NewData.Raw.mPitModes[i] == (uint)ePitMode.PIT_MODE_IN_GARAGE,
                        IsCarInPitLane = this.NewData.Raw.mPitModes[i] != (uint)ePitMode.PIT_MODE_NONE,
                        LastLapTime = TimeSpanFromSeconds(this.NewData.Raw.mLastLapTimes[i], TimeSpan.Zero),
                        Speed = this.NewData.Raw.mSpeeds[i] * 3.6,
                        CurrentLap = (int)this.NewData.Raw.mParticipantData[i].mCurrentLap,
                        TrackPositionPercent = this.NewData.Raw.mParticipantData[i].mCurrentLapDistance / this.NewData.Raw.mTrackLength,
                        BestLapSectorTimes = SectorTimes.FromMillisecondsSplits(new double?[] {
                            this.NewData.Raw.mFastestSector1Times[i] * 1000,
                            this.NewData.Raw.mFastestSector2Times[i] * 1000,
                            this.NewData.Raw.mFastestSector3Times[i] * 1000 }),
                        PitRequested = this.NewData.Raw.mPitSchedules[i] != (uint)ePitSchedule.PIT_SCHEDULE_NONE,
                        DidNotFinish = this.NewData.Raw.mRaceStates[i] >= (uint)eRaceState.RACESTATE_DISQUALIFIED,

                        CurrentLapSectorTimes = SectorTimes.FromMillisecondsSplits(new double?[]
                        {
                            lastKnownSector >= 2 ? (this.NewData.Raw.mCurrentSector1Times[i] * 1000) : null,
                            lastKnownSector >= 3 ? (this.NewData.Raw.mCurrentSector2Times[i] * 1000) : null,                            
                        }),
                        ExtraData = new List<object>() { this.NewData.Raw.mCurrentSector3Times[i] }
                };

                    // LastLapSectorTimes is set only when the previous frame had opponents. On the
                    // first frame it stays at the Opponent default.
                    if (OldData?.Opponents != null)
                    {
                        var oldOpponent = OldData?.Opponents?.FirstOrDefault(o => o.Id == name);
                        if (oldOpponent?.CurrentLapSectorTimes != null &&
                            opponent.CurrentLap != oldOpponent.CurrentLap)
                        {
                            // When the lap number changes, the previous frame's current-lap splits
                            // become last-lap splits, with the full last lap time stored as sector
                            // 3. They are cloned through JSON first, so the old opponent's object
                            // is not changed by StoreStectorTime.
                            var sectorTimes = TaltaZa.JsonExtensions.JsonClone(oldOpponent.CurrentLapSectorTimes);
                            sectorTimes.StoreStectorTime(3, opponent.LastLapTime);
                            sectorTimes.SectorsCount = 3;
                            opponent.LastLapSectorTimes = sectorTimes;
                        }
                        else
                        {
                            // With no lap change, the previous last-lap splits are carried
                            // forward. A name not seen before gets an empty SectorTimes.
                            opponent.LastLapSectorTimes = oldOpponent?.LastLapSectorTimes ?? new SectorTimes();
                        }
                    }
                    opps.Add(opponent);
                }
            }

            return opps;
        }

        /// <summary>
        /// Orientation is in radians and indexed as pitch 0, yaw 1 and roll 2. Each getter converts
        /// its component to degrees.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
            return GeometryUtilities.RadianToDegree(this.NewData.Raw.mOrientation[0]);
        }

        protected override double GD_OrientationRoll()
        {
            return GeometryUtilities.RadianToDegree(this.NewData.Raw.mOrientation[2]);
        }

        protected override double GD_OrientationYaw()
        {
            return GeometryUtilities.RadianToDegree(this.NewData.Raw.mOrientation[1]);
        }

        protected override int GD_PitLimiterOn()
        {
            return ((eCarFlags)NewData.Raw.mCarFlags).HasFlag(eCarFlags.CAR_SPEED_LIMITER) ? 1 : 0;
        }

        protected override int GD_Position()
        {
            var idx = this.GetParticipantIndex();
            if (idx >= 0)
                return (int)this.NewData.Raw.mParticipantData[idx].mRacePosition;
            return 0;
        }

        protected override double GD_RoadTemperature()
        {
            return this.NewData.Raw.mTrackTemperature;
        }

        protected override double GD_Rpms()
        {
            return this.NewData.Raw.mRPM;
        }

        /// <summary>
        /// A sector 1 split exists only once the player is past sector 1, meaning index 2 or
        /// higher, and the raw time is positive. Otherwise the result is null.
        /// </summary>
        protected override TimeSpan? GD_Sector1Time()
        {
            if (this.GD_CurrentSectorIndex() > 1)
            {
                return this.NewData.Raw.mCurrentSector1Time > 0 ?
                    TimeSpan.FromSeconds(this.NewData.Raw.mCurrentSector1Time) : null;
            }
            return null;
        }

        /// <summary>
        /// Returns the time elapsed at the end of sector 2, not the sector's own time. For example,
        /// 30.5 plus 28.2 gives 58.7 s. This needs index 3 and a positive sector 2 time.
        /// </summary>
        protected override TimeSpan? GD_Sector2Time()
        {
            if (this.GD_CurrentSectorIndex() > 2)
            {
                return this.NewData.Raw.mCurrentSector2Time > 0 ?
                    TimeSpan.FromSeconds(this.NewData.Raw.mCurrentSector2Time + this.NewData.Raw.mCurrentSector1Time) : null;
            }
            return null;
        }

        /// <summary>
        /// Negative remaining time is clamped to zero before conversion.
        /// </summary>
        protected override TimeSpan GD_SessionTimeLeft()
        {
            return TimeSpanFromSeconds(Math.Max(this.NewData.Raw.mEventTimeRemaining, 0), null);
        }

        /// <summary>
        /// Uses the enum member name with "SESSION_" removed, so a member named SESSION_X reports
        /// as "X". A value with no member reports its number.
        /// </summary>
        protected override string GD_SessionTypeName()
        {
            return ((eSessionState)NewData.Raw.mSessionState).ToString().Replace("SESSION_", "");
        }

        protected override double GD_SpeedKmh()
        {
            return this.data.GameNewData.Raw.mSpeed * 3.6;
        }

        protected override int GD_TCActive()
        {
            return  ((eCarFlags)NewData.Raw.mCarFlags).HasFlag(eCarFlags.CAR_TC) ? 1 : 0;
        }

        protected override int GD_TCLevel()
        {
            return Math.Max(0, this.NewData.Raw.mTractionControlSetting);
        }

        protected override double GD_Throttle()
        {
            return this.NewData.Raw.mThrottle * 100.0;
        }

        protected override int GD_TotalLaps()
        {
            return (int)this.NewData.Raw.mLapsInEvent;
        }

        protected override string GD_TrackConfig()
        {
            return this.NewData.Raw.mTrackVariation;
        }

        protected override double GD_TrackLength()
        {
            return this.NewData.Raw.mTrackLength;
        }

        protected override string GD_TrackName()
        {
            return this.NewData.Raw.mTrackLocation;
        }

        /// <summary>
        /// Divides the player's distance into the lap by the track length. For example, 1250 of
        /// 5000 gives 0.25. The result is -1 when the length is not positive or no player index is
        /// found.
        /// </summary>
        protected override double GD_TrackPositionPercent()
        {
            var trackLength = this.GD_TrackLength();
            if (trackLength > 0)
            {
                var idx = this.GetParticipantIndex();
                if (idx >= 0)
                    return this.NewData.Raw.mParticipantData[idx].mCurrentLapDistance / trackLength;
                return -1;
            }
            return -1;
        }

        /// <summary>
        /// Divides the raw boost pressure by 100000, so a raw 150000 reports 1.5.
        /// </summary>
        protected override double GD_Turbo()
        {
            return this.NewData.Raw.mTurboBoostPressure / 100000;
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
        /// The four tyre pressure getters use the same factor as oil pressure, written as
        /// 0.000145038 × 1000. A raw 200 reports about 29.01.
        /// </summary>
        protected override double GD_TyrePressureFrontLeft()
        {
            return NewData.Raw.mAirPressure[0] * 0.000145038 * 1000.0;
        }

        protected override double GD_TyrePressureFrontRight()
        {
            return NewData.Raw.mAirPressure[1] * 0.000145038 * 1000.0;
        }

        protected override double GD_TyrePressureRearLeft()
        {
            return NewData.Raw.mAirPressure[2] * 0.000145038 * 1000.0;
        }

        protected override double GD_TyrePressureRearRight()
        {
            return NewData.Raw.mAirPressure[3] * 0.000145038 * 1000.0;
        }

        protected override double GD_TyreTemperatureFrontLeft()
        {
            return this.NewData.Raw.mTyreTemp[0];
        }

        /// <summary>
        /// For the left-side wheels, indices 0 and 2, Inner reads mTyreTempRight and Outer reads
        /// mTyreTempLeft.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return this.NewData.Raw.mTyreTempRight[0];
        }

        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return this.NewData.Raw.mTyreTempCenter[0];
        }

        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return this.NewData.Raw.mTyreTempLeft[0];
        }

        protected override double GD_TyreTemperatureFrontRight()
        {
            return this.NewData.Raw.mTyreTemp[1];
        }

        /// <summary>
        /// For the right-side wheels, indices 1 and 3, the mapping is mirrored: Inner reads
        /// mTyreTempLeft and Outer reads mTyreTempRight.
        /// </summary>
        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return this.NewData.Raw.mTyreTempLeft[1];
        }

        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return this.NewData.Raw.mTyreTempCenter[1];
        }

        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return this.NewData.Raw.mTyreTempRight[1];
        }

        protected override double GD_TyreTemperatureRearLeft()
        {
            return this.NewData.Raw.mTyreTemp[2];
        }

        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return this.NewData.Raw.mTyreTempRight[2];
        }

        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return this.NewData.Raw.mTyreTempCenter[2];
        }

        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return this.NewData.Raw.mTyreTempLeft[2];
        }

        protected override double GD_TyreTemperatureRearRight()
        {
            return this.NewData.Raw.mTyreTemp[3];
        }

        protected override double GD_TyreTemperatureRearRightInner()
        {
            return this.NewData.Raw.mTyreTempLeft[3];
        }

        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return this.NewData.Raw.mTyreTempCenter[3];
        }

        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return this.NewData.Raw.mTyreTempRight[3];
        }

        /// <summary>
        /// The raw wear is turned into remaining tread as a percentage. For example, a raw 0.25
        /// reports 75. The other three wheels use the same formula.
        /// </summary>
        protected override double GD_TyreWearFrontLeft()
        {
            return (100 - this.NewData.Raw.mTyreWear[0] * 100);
        }

        protected override double GD_TyreWearFrontRight()
        {
            return (100 - this.NewData.Raw.mTyreWear[1] * 100);
        }

        protected override double GD_TyreWearRearLeft()
        {
            return (100 - this.NewData.Raw.mTyreWear[2] * 100);
        }

        protected override double GD_TyreWearRearRight()
        {
            return (100 - this.NewData.Raw.mTyreWear[3] * 100);
        }

        protected override double GD_WaterTemperature()
        {
            return this.NewData.Raw.mWaterTempCelsius;
        }

        protected override AMS2APIStruct GetNewRawData()
        {
            return this.datareader.GetData();
        }
        protected override bool IsGameInMenus()
        {
            return false;
        }

        /// <summary>
        /// Paused is also reported when no participant is being viewed, meaning the viewed index is
        /// negative.
        /// </summary>
        protected override bool IsGamePaused()
        {
            return NewData.Raw.mViewedParticipantIndex < 0 || ((eGameState)NewData.Raw.mGameState).HasFlag(eGameState.GAME_INGAME_PAUSED);
        }

        protected override bool IsGameRunning()
        {
            return this.CheckGameRunning();
        }

        /// <summary>
        /// In addition to the base test, staying on the same lap number across frames counts as the
        /// previous-lap case.
        /// </summary>
        protected override bool IsPreviousLapTest()
        {
            return base.IsPreviousLapTest() || data.NewData.CurrentLap == data.OldData.CurrentLap;
        }

        /// <summary>
        /// Replaces missing per-wheel tyre temperature arrays with four zeros. Without this, the
        /// inner, middle and outer temperature getters would throw when indexing a null array.
        /// </summary>
        protected override void PreParseData()
        {
            if (NewData.Raw.mTyreTempLeft == null)
            {
                NewData.Raw.mTyreTempLeft = new float[4];
            }
            if (NewData.Raw.mTyreTempCenter == null)
            {
                NewData.Raw.mTyreTempCenter = new float[4];
            }
            if (NewData.Raw.mTyreTempRight == null)
            {
                NewData.Raw.mTyreTempRight = new float[4];
            }
        }

        bool CheckGameRunning()
        {
            return datareader.IsRunning;
        }

        /// <summary>
        /// Returns the array index of the player, or -1. The normal path trusts
        /// mViewedParticipantIndex and records that participant's name. If, compared with the
        /// previous frame, the index is out of range or points to a differently named driver, the
        /// cached name is searched for instead. Any exception while indexing is logged and turned
        /// into -1.
        /// </summary>
        private int GetParticipantIndex()
        {
            try
            {
                //Avoid problem with wrong mViewedParticipantIndex when switching back from depth view of recording
                if (data.OldData != null &&
                    (NewData.Raw.mParticipantData.Length <= NewData.Raw.mViewedParticipantIndex ||
                    NewData.Raw.mParticipantData[NewData.Raw.mViewedParticipantIndex].GetName() != OldData.Raw.mParticipantData[OldData.Raw.mViewedParticipantIndex].GetName()))
                {
                    // Searches for the last confirmed name. Because oldplayerName is not updated
                    // on this path, it keeps looking for the same driver until the viewed index
                    // matches again.
                    if (oldplayerName != null)
                    {
                        for (int i = 0; i < NewData.Raw.mParticipantData.Length; i++)
                        {
                            if (NewData.Raw.mParticipantData[i].GetName() == oldplayerName)
                            {
                                return i;
                            }
                        }
                    }
                    // Reached when no name has been cached yet or the cached name is not in the
                    // array.
                    return -1;
                }
                // Guards the first frame, when there is no OldData, against a viewed index beyond
                // the array.
                if (NewData.Raw.mViewedParticipantIndex > NewData.Raw.mParticipantData.Length)
                {
                    return -1;
                }
                // Caches the name only after the index has been accepted, for use by the recovery
                // search above.
                oldplayerName = NewData.Raw.mParticipantData[NewData.Raw.mViewedParticipantIndex].GetName();
                return NewData.Raw.mViewedParticipantIndex;
            }
            catch (Exception ex)
            {
                // Logs the raw viewed index with the exception, then falls through to return -1.
                SimHub.Logging.Current.Info($"Error when finding current opponent NewData.Raw.mViewedParticipantIndex {NewData.Raw.mViewedParticipantIndex} {ex.ToString()}");
            }
            return -1;
        }

        /// <summary>
        /// Opponent type that carries sector progress between frames for GD_Opponents.
        /// </summary>
        public class AMS2Opponent : Opponent
        {
            /// <summary>
            /// The most recent sector whose split time changed for this driver, with 0 meaning none
            /// seen yet. It controls which current-lap splits are reported.
            /// </summary>
            public int LastKnownSector;
        }
    }    
}
