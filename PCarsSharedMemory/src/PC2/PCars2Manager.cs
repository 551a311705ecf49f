/*
 * Turns each raw shared-memory telemetry sample from the racing game into the values the base game
 * manager asks for. The constructor starts a PCars2Reader, GetNewRawData pulls each raw struct
 * from it, and the base class exposes the current and previous samples as NewData and OldData. The
 * GD_ methods read those samples and rescale them: fractions to percent, m/s to km/h, radians to
 * degrees, Kelvin to Celsius and kPa to psi. GetParticipantIndex finds the viewed car in the
 * participant array, remembering its name in oldplayerName, and the position, lap, sector,
 * coordinate and opponent methods all depend on it. Lap validity, suspension velocity and opponent
 * sector tracking compare the new sample with the old one, and Exit stops the reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using PCarsSharedMemory.PC2.Enums;
using PCarsSharedMemory.PC2.Models;
using PCarsSharedMemory.PC2.Reader;
using static SimHub.Logging;
using TaltaZa;

namespace PCarsSharedMemory.PC2
{
    /// <summary>
    /// Game manager bound to PCars2APIStruct samples read by PCars2Reader; every override reads
    /// from NewData or, where a change over time is needed, from OldData too.
    /// </summary>
    public class PCars2Manager : GameManagerBase<PCars2APIStruct, PCars2Reader>
    {
        /// <summary>
        /// Name of the viewed participant, stored by GetParticipantIndex whenever the viewed index
        /// still points at the same driver. It is used to find that driver again by name when the
        /// viewed index no longer matches.
        /// </summary>
        string oldplayerName;
        /// <summary>
        /// Marked NotAvailable and returns a fixed null; the other NotAvailable members in this
        /// class likewise return null or 0.
        /// </summary>
        [NotAvailable]
        public override bool? GD_PushToPassActive()
        {
            return null;
        }

        /// <summary>
        /// Local acceleration components map by index: 0 is sway, 1 is heave and 2 is surge. They
        /// are passed through without conversion.
        /// </summary>
        protected override double? GD_AccelerationSway()
        {
            return NewData.Raw.mLocalAcceleration[0];
        }

        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.mLocalAcceleration[1];
        }
        protected override double? GD_AccelerationSurge()
        {
            return NewData.Raw.mLocalAcceleration[2];
        }

        /// <summary>
        /// Fixed maximum of 100, so the mBoostAmount returned by GD_ERSStored is read against a 100
        /// scale.
        /// </summary>
        protected override double GD_ERSMax()
        {

            return 100;
        }
        /// <summary>
        /// Uses the previous sample to spot the start of a new lap timer. Both a jump from zero or
        /// below to above zero and any drop in mCurrentTime call the base ResetLapInvalidatedStatus
        /// before the game's own mLapInvalidated flag is inverted. For example, old 92.4 s and new
        /// 0.1 s takes the second branch. With no OldData, only the flag is read.
        /// </summary>
        protected override bool GD_IsLapValid()
        {
            if (OldData != null)
            {
                if (OldData.Raw.mCurrentTime <= 0 && NewData.Raw.mCurrentTime > 0)
                {
                    ResetLapInvalidatedStatus();
                }
                if (OldData.Raw.mCurrentTime > NewData.Raw.mCurrentTime)
                {
                    ResetLapInvalidatedStatus();
                }
            }
            return !NewData.Raw.mLapInvalidated;
        }
        protected override double GD_ERSStored()
        {

            return NewData.Raw.mBoostAmount;
        }
        /// <summary>
        /// The handbrake fraction is scaled to percent, so 0.5 becomes 50.
        /// </summary>
        protected override double GD_Handbrake()
        {

            return NewData.Raw.mHandBrake * 100;
        }

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }

        protected override int GD_MaxGears()
        {

            return NewData.Raw.mNumGears;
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
        /// Never reports menus; IsGameInRace treats the in-menu-time-ticking game state and above
        /// as in race.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return false;
        }

        /// <summary>
        /// Adds one case to the base test: the lap counter is the same in the new and the old
        /// sample.
        /// </summary>
        protected override bool IsPreviousLapTest()
        {
            return base.IsPreviousLapTest() || data.NewData.CurrentLap == data.OldData.CurrentLap;
        }
        /// <summary>
        /// The reader is started at construction, so it is running before the first GetNewRawData
        /// call; Exit stops it.
        /// </summary>
        public PCars2Manager()
        {
            datareader = new PCars2Reader();
            datareader.Start();
        }

        /// <summary>
        /// Maps 0 to "N" and -1 to "R". Any other value is printed as its number, so 3 gives "3"
        /// and -2 gives "-2".
        /// </summary>
        public static string GetGear(int gear)
        {
            if (gear == 0)
            {
                return "N";
            }

            if (gear == -1)
            {
                return "R";
            }

            return gear.ToString();
        }

        /// <summary>
        /// Stops the reader started in the constructor.
        /// </summary>
        public override void Exit()
        {
            datareader.Stop();
        }

        /// <summary>
        /// Orientation components are radians, and index 0 is pitch, 2 is roll and 1 is yaw. For
        /// example, 0.1 rad becomes about 5.73 degrees.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.mOrientation[0]);
        }

        protected override double GD_OrientationRoll()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.mOrientation[2]);
        }

        protected override double GD_OrientationYaw()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.mOrientation[1]);
        }

        /// <summary>
        /// Builds an empty sample whose vector arrays have 3 entries, one per axis. The per-wheel
        /// arrays have 4 entries and the wing array has 2, so code that indexes these arrays on a
        /// sample finds them allocated.
        /// </summary>
        public override PCars2APIStruct GetDataSample()
        {
            PCars2APIStruct pCars2APIStruct = new PCars2APIStruct();
            pCars2APIStruct.mOrientation = new float[3];
            pCars2APIStruct.mLocalVelocity = new float[3];
            pCars2APIStruct.mWorldVelocity = new float[3];
            pCars2APIStruct.mAngularVelocity = new float[3];
            pCars2APIStruct.mLocalAcceleration = new float[3];
            pCars2APIStruct.mWorldAcceleration = new float[3];
            pCars2APIStruct.mExtentsCentre = new float[3];
            pCars2APIStruct.mTyreFlags = new uint[4];
            pCars2APIStruct.mTerrain = new uint[4];
            pCars2APIStruct.mTyreY = new float[4];
            pCars2APIStruct.mTyreRPS = new float[4];
            pCars2APIStruct.mTyreSlipSpeed = new float[4];
            pCars2APIStruct.mTyreTemp = new float[4];
            pCars2APIStruct.mTyreGrip = new float[4];
            pCars2APIStruct.mTyreHeightAboveGround = new float[4];
            pCars2APIStruct.mTyreLateralStiffness = new float[4];
            pCars2APIStruct.mTyreWear = new float[4];
            pCars2APIStruct.mBrakeDamage = new float[4];
            pCars2APIStruct.mSuspensionDamage = new float[4];
            pCars2APIStruct.mBrakeTempCelsius = new float[4];
            pCars2APIStruct.mTyreTreadTemp = new float[4];
            pCars2APIStruct.mTyreLayerTemp = new float[4];
            pCars2APIStruct.mTyreCarcassTemp = new float[4];
            pCars2APIStruct.mTyreRimTemp = new float[4];
            pCars2APIStruct.mTyreInternalAirTemp = new float[4];
            pCars2APIStruct.mWheelLocalPositionY = new float[4];
            pCars2APIStruct.mSuspensionTravel = new float[4];
            pCars2APIStruct.mSuspensionVelocity = new float[4];
            pCars2APIStruct.mAirPressure = new float[4];
            pCars2APIStruct.mTyreCompound = new PCarsTyreCompoundStruct[4];

            pCars2APIStruct.mWings = new float[2];

            return pCars2APIStruct;
        }

        /// <summary>
        /// These flags describe what GD_FeedbackData fills in; gear grinding and wheel speed are
        /// declared as not provided.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new FeedbackCapabilities() { Brake = true, Gear = true, GearGrinding = false, RPM = true, WheelsRumble=true, WheelsOnKerbs = true, Speed = true, SuspensionVelocity = true, WheelsSlip = true, WheelsRPS = true ,WheelsSpeed = false,Yaw=true,Pitch=true,Roll=true,ABSActive=true,TCActive=true,Sway=true,Surge=true,Heave=true,GroundSpeed=true,LocalVelocity=true,HasTrackLength=true,HasTrackProgression=true};
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // The per-wheel values below need both a running game and a previous sample, because
            // suspension velocity compares the two. The separate OnTrack flag on the result is set
            // even when this is false.
            var onTrack = (data.GameRunning && data.GameOldData != null);
            // OnTrack is true when the car is not in the pit box and the race state is at most
            // finished.
            var feedback = new FeedbackData() { DefaultMaxSpeed=150 ,OnTrack = NewData.Raw.mPitMode!= (uint)ePitMode.PIT_MODE_IN_PIT && NewData.Raw.mRaceState<=(uint)eRaceState.RACESTATE_FINISHED};
            if(onTrack)
            {
                // Ground speed is the world velocity magnitude times 3.6, the m/s to km/h factor;
                // 50 gives 180.
                feedback.GroundSpeed = FeedbackData.ToSpeed(data.GameNewData.Raw.mWorldVelocity)*3.6;
                // Local velocity is rebuilt from the z, x and y components in that order, each
                // with its sign flipped.
                feedback.LocalVelocity = new LocalVelocity(-NewData.Raw.mLocalVelocity[2],-NewData.Raw.mLocalVelocity[0],-NewData.Raw.mLocalVelocity[1]);
                
                feedback.TCActive = GD_TCActive();
                feedback.ABSActive = GD_ABSActive();
                
                for (int index = 0; index < 4; index++)
                {
                    
                    // Velocity is the change in tyre height divided by the time between packets.
                    // If both packets carry the same time it is left at its default. Multiplying
                    // by 1000 gives mm/s, for example 0.002 m over 0.01 s gives 200 mm/s.
                    feedback.SuspensionVelocity[index] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : (data.GameNewData.Raw.mTyreY[index] - data.GameOldData.Raw.mTyreY[index]) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds * 1000.0;
                    // The same difference quotient without the factor of 1000, giving m/s; 0.002 m
                    // over 0.01 s gives 0.2.
                    feedback.SuspensionVelocityMs[index] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : (data.GameNewData.Raw.mTyreY[index] - data.GameOldData.Raw.mTyreY[index]) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;

                }
                for (int index = 0; index < 4; index++)
                {
                    // Slip speed is divided by 10, so 2.5 becomes 0.25.
                    feedback.WheelSlip[index] = data.GameNewData.Raw.mTyreSlipSpeed[index]/10.0f;

                }
                for (int index = 0; index < 4; index++)
                {
                    // Tyre rotation speed is passed on with its sign flipped.
                    feedback.WheelRPS[index] = -data.GameNewData.Raw.mTyreRPS[index];
                }

                for (int index = 0; index < 4; index++)
                {
                    // Terrain is matched by enum member name. Rumble is set for names containing
                    // RUMBLE, GRASS or GRAVEL, while kerbs is set only for RUMBLE. A value with no
                    // enum member prints as a number and matches neither.
                    var terrain = ((eTerrain)data.GameNewData.Raw.mTerrain[index]).ToString();
                    feedback.WheelRumble[index] = terrain.Contains("RUMBLE") || terrain.Contains("GRASS")||terrain.Contains("GRAVEL")?1:0;
                    feedback.WheelsOnKerbs[index] = terrain.Contains("RUMBLE");
                }
            }
            
            return feedback;
        }

        /// <summary>
        /// In race when the paused or playing flag is set, or when the raw state is numerically at
        /// or above the in-menu-time-ticking value.
        /// </summary>
        public override bool IsGameInRace()
        {
            return ((eGameState)NewData.Raw.mGameState).HasFlag(eGameState.GAME_INGAME_PAUSED)
                || ((eGameState)NewData.Raw.mGameState).HasFlag(eGameState.GAME_INGAME_PLAYING)
                || NewData.Raw.mGameState >= (uint)eGameState.GAME_INGAME_INMENU_TIME_TICKING;
        }

        protected override int GD_ABSActive()
        {
            // Reads the ABS bit of the car flags as 1 or 0; GD_FeedbackData reuses this method.
            return ((eCarFlags)NewData.Raw.mCarFlags).HasFlag(eCarFlags.CAR_ABS) ? 1 : 0;
        }

        [NotAvailable]
        protected override int GD_ABSLevel()
        {
            return 0;
        }

        protected override double GD_AirTemperature()
        {

            return NewData.Raw.mAmbientTemperature;
        }

        protected override TimeSpan? GD_AllTimeBest()
        {
            // Every lap-time getter passes seconds to the base TimeSpanFromSeconds helper with
            // TimeSpan.Zero as its second argument.
            return this.TimeSpanFromSeconds((double)this.NewData.Raw.mPersonalFastestLapTime, new TimeSpan?(TimeSpan.Zero));


        }

        protected override TimeSpan GD_BestLapTime()
        {
            return this.TimeSpanFromSeconds((double)this.NewData.Raw.mSessionFastestLapTime, new TimeSpan?(TimeSpan.Zero));


        }

        protected override double GD_Brake()
        {

            return NewData.Raw.mBrake * 100d;
        }

        protected override double? GD_BrakeBias()
        {

            // Inverts the raw bias fraction and converts it to percent, rounded to one decimal:
            // 0.42 gives 58.0.
            return Math.Round((100f - NewData.Raw.mBrakeBias * 100f), 1);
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
        /// Returns null when no participant is found or when the three world coordinates sum to
        /// zero. Otherwise the z axis is negated, the same as for opponents in GD_Opponents.
        /// </summary>
        protected override double[] GD_CarCoordinates()
        {
            var participant = GetParticipantIndex();
            if (participant >= 0 && NewData.Raw.mParticipantData[participant].mWorldPosition.Sum() != 0)
            {

                return new double[3] { NewData.Raw.mParticipantData[participant].mWorldPosition[0], NewData.Raw.mParticipantData[participant].mWorldPosition[1], -NewData.Raw.mParticipantData[participant].mWorldPosition[2] };
            }

            return null;
        }

        protected override double GD_CarDamage1()
        {

            return NewData.Raw.mEngineDamage * 100;
        }

        protected override double GD_CarDamage2()
        {

            return NewData.Raw.mAeroDamage * 100;
        }

        protected override double GD_CarDamage3()
        {

            // The four per-wheel brake damage fractions are averaged and converted to percent; 0,
            // 0, 0.4, 0 gives 10.
            return (NewData.Raw.mBrakeDamage).Average() * 100;
        }

        protected override double GD_CarDamage4()
        {

            return (NewData.Raw.mSuspensionDamage).Average() * 100;
        }

        [NotAvailable]
        protected override double GD_CarDamage5()
        {
            return 0;
        }

        protected override string GD_CarModel()
        {

            return NewData.Raw.mCarName;
        }

        protected override double GD_Clutch()
        {

            return NewData.Raw.mClutch * 100;
        }

        protected override int GD_CompletedLaps()
        {
            var participant = GetParticipantIndex();
            if (participant >= 0)
            {

                // Completed laps are the participant's current lap minus one, so lap 3 gives 2.
                // Lap 0 would give -1.
                return (int)NewData.Raw.mParticipantData[participant].mCurrentLap - 1;
            }

            return 0;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            return this.TimeSpanFromSeconds((double)this.NewData.Raw.mCurrentTime, new TimeSpan?(TimeSpan.Zero));


        }

        protected override int GD_CurrentSectorIndex()
        {
            var participant = GetParticipantIndex();
            if (participant >= 0)
            {

                // Negative sector values are clamped to 0 and one is added to give a 1-based
                // index. Both -1 and 0 give 1, and 2 gives 3. GD_Sector1Time and GD_Sector2Time
                // compare against this index.
                return Math.Max(0, NewData.Raw.mParticipantData[participant].mCurrentSector) + 1;
            }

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

        protected override double GD_EngineTorque()
        {

            return NewData.Raw.mEngineTorque;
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

        protected override int GD_Flag_White()
        {
            // The slow-car colour is reported as a white flag.
            return NewData.Raw.mHighestFlagColour == (uint)eFlagColors.FLAG_COLOUR_WHITE ||
                   NewData.Raw.mHighestFlagColour == (uint)eFlagColors.FLAG_COLOUR_SLOW_CAR
                ? 1
                : 0;
        }

        protected override int GD_Flag_Yellow()
        {
            // Single and double yellow both count as yellow.
            return NewData.Raw.mHighestFlagColour == (uint)eFlagColors.FLAG_COLOUR_YELLOW ||
                   NewData.Raw.mHighestFlagColour == (uint)eFlagColors.FLAG_COLOUR_DOUBLE_YELLOW
                ? 1
                : 0;
        }

        protected override double GD_Fuel()
        {

            // mFuelLevel is a fraction of capacity, so 0.25 of an 80 tank gives 20.
            return NewData.Raw.mFuelLevel * NewData.Raw.mFuelCapacity;
        }

        protected override string GD_Gear()
        {

            return GetGear(NewData.Raw.mGear);
        }

        protected override int GD_IsInPit()
        {
            // Counts both the pit box and the garage as in pit.
            return NewData.Raw.mPitMode == (uint)ePitMode.PIT_MODE_IN_PIT ||
                   NewData.Raw.mPitMode == (uint)ePitMode.PIT_MODE_IN_GARAGE
                ? 1
                : 0;
        }

        protected override int GD_IsInPitLane()
        {
            // The pit lane covers driving in, driving out and the pit box, but not the garage,
            // unlike GD_IsInPit.
            switch ((ePitMode)NewData.Raw.mPitMode)
            {
                case ePitMode.PIT_MODE_DRIVING_INTO_PITS:
                case ePitMode.PIT_MODE_DRIVING_OUT_OF_PITS:
                case ePitMode.PIT_MODE_IN_PIT:
                    return 1;
                default:
                    return 0;
            }
        }

        protected override TimeSpan GD_LastLapTime()
        {
            return this.TimeSpanFromSeconds((double)this.NewData.Raw.mLastLapTime, new TimeSpan?(TimeSpan.Zero));


        }

        protected override double GD_MaxFuel()
        {

            return NewData.Raw.mFuelCapacity;
        }

        protected override double GD_MaxRpm()
        {

            return NewData.Raw.mMaxRPM;
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }

        protected override double GD_OilPressure()
        {

            // The kPa to psi factor, so 300 kPa gives about 43.5.
            return NewData.Raw.mOilPressureKPa * 0.145038;
        }

        protected override double GD_OilTemperature()
        {

            return NewData.Raw.mOilTempCelsius;
        }

        /// <summary>
        /// Builds one Opponent per active slot among the first mNumParticipants entries. Sector
        /// progress and last-lap splits are carried forward from the previous sample's opponents,
        /// matched by name.
        /// </summary>
        protected override List<Opponent> GD_Opponents()
        {
            List<Opponent> result = new List<Opponent>();




            var playerIdx = GetParticipantIndex();
            for (int i = 0; i < NewData.Raw.mNumParticipants; i++)
            {

                if (NewData.Raw.mParticipantData[i].mIsActive)
                {

                    var name = PC2Helper.getNameFromBytes(NewData.Raw.mParticipantData[i].mName);
                    // The starting value is the LastKnownSector of the previous PC2Opponent whose
                    // Id equals this name, or 0 when there is none.
                    var lastKnownSector = OldData?.Opponents?.OfType<PC2Opponent>().FirstOrDefault(o => o.Id == name)?.LastKnownSector ?? 0;

                    // A change in a current-sector time marks that sector as just recorded. The
                    // checks run 3, 2, 1, so when several change in one sample the lowest sector
                    // wins.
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

                    // Sector times are seconds times 1000 for millisecond splits. Current-lap
                    // splits include sector 1 only once lastKnownSector is at least 2, and sector
                    // 2 only at 3. Pit lane is any pit mode other than none, garage included.
                    // Track position is lap distance over track length, so 1500 of 5000 gives 0.3.
                    var opponent = new PC2Opponent()
                    {

                        LastKnownSector = lastKnownSector,
                        Coordinates = new double[3] {
                        NewData.Raw.mParticipantData[i].mWorldPosition[0],
                        NewData.Raw.mParticipantData[i].mWorldPosition[1],
                        -NewData.Raw.mParticipantData[i].mWorldPosition[2] },
                        Name = name,
                        CarName = NewData.Raw.mCarNames[i].value,

                        Position = (int)NewData.Raw.mParticipantData[i].mRacePosition,
                        IsPlayer = (i == playerIdx),
                        BestLapTime = TimeSpanFromSeconds(NewData.Raw.mFastestLapTimes[i], TimeSpan.Zero),
                        CarClass = NewData.Raw.mCarClassNames[i].value,
                        IsCarInPit = NewData.Raw.mPitModes[i] == (uint)ePitMode.PIT_MODE_IN_PIT,
                        IsCarInGarage = NewData.Raw.mPitModes[i] == (uint)ePitMode.PIT_MODE_IN_GARAGE,
                        IsCarInPitLane = NewData.Raw.mPitModes[i] != (uint)ePitMode.PIT_MODE_NONE,
                        LastLapTime = TimeSpanFromSeconds(NewData.Raw.mLastLapTimes[i], TimeSpan.Zero),
                        CurrentLap = (int)NewData.Raw.mParticipantData[i].mCurrentLap,
                        TrackPositionPercent = NewData.Raw.mParticipantData[i].mCurrentLapDistance /
                                               NewData.Raw.mTrackLength,
                        Speed = NewData.Raw.mSpeeds[i] * 3.6,
                        PitRequested = NewData.Raw.mPitSchedules[i] != (uint)ePitSchedule.PIT_SCHEDULE_NONE,
                        DidNotFinish = NewData.Raw.mRaceStates[i] >= (uint)eRaceState.RACESTATE_DISQUALIFIED,
                        BestLapSectorTimes = SectorTimes.FromMillisecondsSplits(
                            (NewData.Raw.mFastestSector1Times[i] * 1000), (NewData.Raw.mFastestSector2Times[i] * 1000), (NewData.Raw.mFastestSector3Times[i] * 1000)),
                        CurrentLapSectorTimes =
                            SectorTimes.FromMillisecondsSplits(
                                lastKnownSector >= 2 ? (NewData.Raw.mCurrentSector1Times[i] * 1000) : null,
                                lastKnownSector >= 3 ? (NewData.Raw.mCurrentSector2Times[i] * 1000) : null),
                        ExtraData = new List<object>{NewData.Raw.mCurrentSector3Times[i]}



                    };

                    // When the lap number changed, a copy of the old current-lap splits gets
                    // LastLapTime stored as sector 3 and becomes the last-lap splits. The copy
                    // leaves the old sample's object unchanged. Otherwise the previous last-lap
                    // splits, or a new empty set, are carried over. Without old opponents the
                    // property keeps its default.
                    if (OldData?.Opponents != null)
                    {
                        var oldOpponent = OldData?.Opponents?.FirstOrDefault(o => o.Id == name);


                        if (oldOpponent?.CurrentLapSectorTimes != null && opponent.CurrentLap != oldOpponent.CurrentLap)
                        {
                            SectorTimes times = oldOpponent.CurrentLapSectorTimes.JsonClone<SectorTimes>();
                            times.StoreStectorTime(3, opponent.LastLapTime);
                            times.SectorsCount = 3;
                            opponent.LastLapSectorTimes = times;
                        }
                        else
                        {
                            opponent.LastLapSectorTimes = oldOpponent?.LastLapSectorTimes ?? new SectorTimes();
                        }
                    }
                    result.Add(opponent);
                }
            }

            return result;
        }

        protected override int GD_PitLimiterOn()
        {
            // Reads the speed-limiter bit of the car flags.
            return ((eCarFlags)NewData.Raw.mCarFlags).HasFlag(eCarFlags.CAR_SPEED_LIMITER) ? 1 : 0;
        }

        protected override int GD_Position()
        {
            var participant = GetParticipantIndex();
            if (participant >= 0)
            {

                return (int)NewData.Raw.mParticipantData[participant].mRacePosition;
            }

            return 0;
        }

        protected override double GD_TrackPositionPercent()
        {
            // Returns -1 when the track length is not positive or no participant is found.
            // Otherwise it returns lap distance over length, so 2500 over 5000 gives 0.5.
            double length = GD_TrackLength();
            if (length > 0)
            {
                int participant = GetParticipantIndex();
                if (participant >= 0)
                {

                    return NewData.Raw.mParticipantData[participant].mCurrentLapDistance / length;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }

        protected override double GD_RoadTemperature()
        {

            return NewData.Raw.mTrackTemperature;
        }

        protected override double GD_Rpms()
        {

            return NewData.Raw.mRPM;
        }

        protected override TimeSpan? GD_Sector1Time()
        {
            // Available only after leaving sector 1 and only when the time is positive; otherwise
            // null.
            if (GD_CurrentSectorIndex() > 1 && NewData.Raw.mCurrentSector1Time > 0)
            {
                return TimeSpan.FromSeconds(NewData.Raw.mCurrentSector1Time);
            }

            return null;
        }

        protected override TimeSpan? GD_Sector2Time()
        {
            if (GD_CurrentSectorIndex() > 2 && NewData.Raw.mCurrentSector2Time > 0)
            {
                // Returns cumulative time: sectors 1 and 2 are added, so 30.1 and 28.4 give 58.5
                // s.
                return TimeSpan.FromSeconds(NewData.Raw.mCurrentSector2Time + NewData.Raw.mCurrentSector1Time);
            }

            return null;
        }

        protected override TimeSpan GD_SessionTimeLeft()
        {
            // Negative remaining time is clamped to zero.
            return TimeSpanFromSeconds(Math.Max(NewData.Raw.mEventTimeRemaining, 0));
        }

        protected override string GD_SessionTypeName()
        {
            // Uses the session-state enum name with its "SESSION_" prefix removed.
            return ((eSessionState)NewData.Raw.mSessionState).ToString().Replace("SESSION_", "");
        }

        protected override double GD_SpeedKmh()
        {

            // Speed in m/s times 3.6; 25 gives 90 km/h.
            return data.GameNewData.Raw.mSpeed * 3.6;
        }

        protected override int GD_TCActive()
        {
            return ((eCarFlags)NewData.Raw.mCarFlags).HasFlag(eCarFlags.CAR_TC) ? 1 : 0;
        }

        [NotAvailable]
        protected override int GD_TCLevel()
        {
            return 0;
        }

        protected override double GD_Throttle()
        {

            return NewData.Raw.mThrottle * 100d;
        }

        protected override int GD_TotalLaps()
        {

            return (int)NewData.Raw.mLapsInEvent;
        }

        protected override string GD_TrackConfig()
        {

            return NewData.Raw.mTrackVariation;
        }

        protected override double GD_TrackLength()
        {

            return NewData.Raw.mTrackLength;
        }

        protected override string GD_TrackName()
        {

            return NewData.Raw.mTrackLocation;
        }

        protected override double GD_Turbo()
        {

            // Divides the raw pressure by 100000, so 150000 becomes 1.5.
            return NewData.Raw.mTurboBoostPressure / 100000f;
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

        protected override double GD_TyrePressureFrontLeft()
        {

            // Multiplying by 0.000145038 and 1000 equals the 0.145038 factor applied to oil
            // pressure in kPa.
            return NewData.Raw.mAirPressure[0] * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureFrontRight()
        {

            return NewData.Raw.mAirPressure[1] * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureRearLeft()
        {

            return NewData.Raw.mAirPressure[2] * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureRearRight()
        {

            return NewData.Raw.mAirPressure[3] * 0.000145038 * 1000;
        }

        protected override double GD_TyreTemperatureFrontLeft()
        {

            // The overall tyre temperature is passed through without the 273.15 offset applied to
            // the inner, middle and outer values.
            return NewData.Raw.mTyreTemp[0];
        }

        protected override double GD_TyreTemperatureFrontLeftInner()
        {

            // Inner, middle and outer come from the rim, layer and carcass temperatures, shifted
            // from Kelvin to Celsius; 363.15 gives 90.
            return NewData.Raw.mTyreRimTemp[0] - 273.15;
        }

        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {

            return NewData.Raw.mTyreLayerTemp[0] - 273.15;
        }

        protected override double GD_TyreTemperatureFrontLeftOuter()
        {

            return NewData.Raw.mTyreCarcassTemp[0] - 273.15;
        }

        protected override double GD_TyreTemperatureFrontRight()
        {

            return NewData.Raw.mTyreTemp[1];
        }

        protected override double GD_TyreTemperatureFrontRightInner()
        {

            return NewData.Raw.mTyreRimTemp[1] - 273.15;
        }

        protected override double GD_TyreTemperatureFrontRightMiddle()
        {

            return NewData.Raw.mTyreLayerTemp[1] - 273.15;
        }

        protected override double GD_TyreTemperatureFrontRightOuter()
        {

            return NewData.Raw.mTyreCarcassTemp[1] - 273.15;
        }

        protected override double GD_TyreTemperatureRearLeft()
        {

            return NewData.Raw.mTyreTemp[2];
        }

        protected override double GD_TyreTemperatureRearLeftInner()
        {

            return NewData.Raw.mTyreRimTemp[2] - 273.15;
        }

        protected override double GD_TyreTemperatureRearLeftMiddle()
        {

            return NewData.Raw.mTyreLayerTemp[2] - 273.15;
        }

        protected override double GD_TyreTemperatureRearLeftOuter()
        {

            return NewData.Raw.mTyreCarcassTemp[2] - 273.15;
        }

        protected override double GD_TyreTemperatureRearRight()
        {

            return NewData.Raw.mTyreTemp[3];
        }

        protected override double GD_TyreTemperatureRearRightInner()
        {

            return NewData.Raw.mTyreRimTemp[3] - 273.15;
        }

        protected override double GD_TyreTemperatureRearRightMiddle()
        {

            return NewData.Raw.mTyreLayerTemp[3] - 273.15;
        }

        protected override double GD_TyreTemperatureRearRightOuter()
        {

            return NewData.Raw.mTyreCarcassTemp[3] - 273.15;
        }

        protected override double GD_TyreWearFrontLeft()
        {

            // The raw value is wear done as a fraction, turned into percent remaining; 0.2 gives
            // 80.
            return 100 - NewData.Raw.mTyreWear[0] * 100;
        }

        protected override double GD_TyreWearFrontRight()
        {

            return 100 - NewData.Raw.mTyreWear[1] * 100;
        }

        protected override double GD_TyreWearRearLeft()
        {

            return 100 - NewData.Raw.mTyreWear[2] * 100;
        }

        protected override double GD_TyreWearRearRight()
        {

            return 100 - NewData.Raw.mTyreWear[3] * 100;
        }

        protected override double GD_WaterTemperature()
        {

            return NewData.Raw.mWaterTempCelsius;
        }

        protected override PCars2APIStruct GetNewRawData()
        {
            return datareader.GetData();
        }

        protected override bool IsGamePaused()
        {
            // Paused when no participant is viewed, which is a negative index, or when the paused
            // game-state flag is set.
            return NewData.Raw.mViewedParticipantIndex < 0 || ((eGameState)NewData.Raw.mGameState).HasFlag(eGameState.GAME_INGAME_PAUSED);
            
        }

        protected override bool IsGameRunning()
        {
            // Running is taken from the reader's IsRunning state.
            return CheckGameRunning();
        }

        /// <summary>
        /// No preparation step is needed before the base class parses a sample.
        /// </summary>
        protected override void PreParseData()
        {
        }

        private bool CheckGameRunning()
        {
           
                return datareader.IsRunning;
        }

        /// <summary>
        /// Returns the viewed participant's slot, or -1 when none can be found. Any exception while
        /// indexing is logged and also gives -1.
        /// </summary>
        private int GetParticipantIndex()
        {
            try
            {
                // Because && binds tighter than ||, this reads: no old sample, or the index is in
                // range and the new viewed slot holds the same name as the old viewed slot. For
                // example, if the viewed index moves from 5 to 7, the names differ for one sample
                // and the else branch finds the earlier driver by name. On the next sample both
                // indices are 7, so slot 7 is returned and its name is stored.
                if ((this.data.OldData == null) || (NewData.Raw.mParticipantData.Length > this.NewData.Raw.mViewedParticipantIndex) && (this.NewData.Raw.mParticipantData[this.NewData.Raw.mViewedParticipantIndex].GetName() == this.OldData.Raw.mParticipantData[this.OldData.Raw.mViewedParticipantIndex].GetName()))
                {
                    if (this.NewData.Raw.mParticipantData.Length < this.NewData.Raw.mViewedParticipantIndex)
                    {
                        return -1;
                    }

                    oldplayerName = this.NewData.Raw.mParticipantData[this.NewData.Raw.mViewedParticipantIndex].GetName();

                    return this.NewData.Raw.mViewedParticipantIndex;
                }
                else
                {

                    // Searches every slot for the last stored name; with no stored name, or no
                    // slot holding it, the result is -1.
                    if (oldplayerName != null)
                    {
                        for (int i = 0; i < this.NewData.Raw.mParticipantData.Length; i++)
                        {

                            if (this.NewData.Raw.mParticipantData[i].GetName() == oldplayerName)
                            {
                                return i;
                            }
                        }

                    }
                    return -1;
                }
            }
            catch (Exception e)
            {
                // Logs the viewed index along with the exception before the method falls through
                // to -1.
                Current.Info($"Error when finding current opponent NewData.Raw.mViewedParticipantIndex {this.NewData.Raw.mViewedParticipantIndex} {e.ToString()}");
            }
            return -1;
        }
            
        /// <summary>
        /// Opponent that also carries sector progress from one sample to the next, read back by
        /// GD_Opponents.
        /// </summary>
        public class PC2Opponent : Opponent{

            /// <summary>
            /// Stays 0 until a current-sector time change is seen, then holds 1, 2 or 3.
            /// </summary>
            public int LastKnownSector;

        }
    }
}
