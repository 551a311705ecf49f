/*
 * Turns the telemetry packets that a PCARS2UdpReader collects into the values that GameManagerBase
 * asks for. GetNewRawData takes a clone of the reader's latest container, and most GD_ overrides
 * read NewData.Raw from it, converting units along the way: fractions to percent, m/s to km/h, kPa
 * to psi and radians to degrees. Values about the player index the participant arrays by
 * sLocalParticipantIndex. Two pieces of state persist between calls: GD_FeedbackData keeps the
 * last tyre heights and their receive time to derive suspension velocity, and GetParticipantIndex
 * keeps the last matched driver name so GD_Opponents can still flag the player when the viewed
 * index changes.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using GameReaderCommon;
using GameReaderCommon.Feedback;

using Newtonsoft.Json;

using PCarsSharedMemory.PC2.Enums;
using PCarsSharedMemory.PC2.Models;
using PCarsSharedMemory.PC2UDP.Structs;

#endregion

namespace PCarsSharedMemory.PC2UDP
{
    public class PCars2UDPManager : GameManagerBase<PC2UDPTelemetryContainer, PCARS2UdpReader>, IUDPGame, IUDPForward
    {
        #region Fields

        /// <summary>
        /// Name of the viewed participant from the last frame in which old and new viewed names
        /// matched; GetParticipantIndex searches for it when that match fails, and it stays null
        /// until the first match.
        /// </summary>
        private string oldplayerName;
        /// <summary>
        /// Tyre heights from the most recent frame whose packet number differed from the previous
        /// frame's; while null, GD_FeedbackData skips suspension velocity entirely.
        /// </summary>
        private float[] lastsTyreY;
        /// <summary>
        /// Receive time of the frame that supplied lastsTyreY; it is the start point of the elapsed
        /// time used to divide height changes.
        /// </summary>
        private DateTime lastsTyreYchanged;

        #endregion

        #region Overrides of GameManagerBase

        [NotAvailableAttribute]
        public override bool? GD_PushToPassActive()
        {
            return null;
        }

        /// <summary>
        /// The three acceleration overrides differ only by index into sLocalAcceleration: 0 is
        /// sway, 1 is heave and 2 is surge.
        /// </summary>
        protected override double? GD_AccelerationSway()
        {
            return NewData.Raw.sTelemetryData.sLocalAcceleration[0];
        }

        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.sTelemetryData.sLocalAcceleration[1];
        }

        protected override double? GD_AccelerationSurge()
        {
            return NewData.Raw.sTelemetryData.sLocalAcceleration[2];
        }

        [NotAvailableAttribute]
        protected override double GD_Handbrake()
        {
            // Scales the handbrake reading by 100, so 0.5 becomes 50.
            return NewData.Raw.sTelemetryData.sHandBrake * 100;
        }

        /// <summary>
        /// Builds a fresh reader bound to the given port and returns it as IDisposable, so the
        /// caller can dispose it.
        /// </summary>
        public IDisposable GetNewReader(int port)
        {
            return new PCARS2UdpReader(port);
        }

        /// <summary>
        /// Selects the LapTime trigger for the base class's new-lap detection.
        /// </summary>
        protected override NewLapTrigger NewLapTrigger { get; } = NewLapTrigger.LapTime;

        [NotAvailableAttribute]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        protected override int GD_MaxGears()
        {
            return NewData.Raw.sTelemetryData.NumGears;
        }

        [NotAvailableAttribute]
        public override int GD_TurnIndicatorLeft()
        {
            return 0;
        }

        [NotAvailableAttribute]
        public override int GD_TurnIndicatorRight()
        {
            return 0;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }


        [NotAvailableAttribute]
        protected override double GD_ERSMax()
        {
            // A fixed maximum of 100, against which GD_ERSStored reports the raw boost amount.
            return 100.0;
        }

        [NotAvailableAttribute]
        protected override double GD_ERSStored()
        {
            return NewData.Raw.sTelemetryData.sBoostAmount;
        }

        protected override bool IsPreviousLapTest()
        {
            // Adds one case to the base test: it is also true when the lap number is unchanged
            // between the old and new frames.
            return base.IsPreviousLapTest() || data.NewData.CurrentLap == data.OldData.CurrentLap;
        }

        public PCars2UDPManager()
        {
        }

        /// <summary>
        /// Maps 0 to "N" and -1 to "R", and turns any other value into its number, so 3 gives "3";
        /// the new modifier hides the base class's static GetGear.
        /// </summary>
        new public static string GetGear(int gear)
        {
            if (gear == 0) return "N";
            if (gear == -1) return "R";
            return gear.ToString();
        }

        public override void Exit()
        {
            // Disposes the reader if one exists; the null-conditional call makes Exit a no-op when
            // there is no reader.
            datareader?.Dispose();
        }

        protected override double GD_OrientationPitch()
        {
            // Orientation indices are 0 for pitch, 1 for yaw and 2 for roll, each converted from
            // radians to degrees, so π/2 becomes 90.
            return GeometryUtilities.RadianToDegree(NewData.Raw.sTelemetryData.sOrientation[0]);
        }

        protected override double GD_OrientationRoll()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.sTelemetryData.sOrientation[2]);
        }

        protected override double GD_OrientationYaw()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.sTelemetryData.sOrientation[1]);
        }

        public override PC2UDPTelemetryContainer GetDataSample()
        {
            // Builds an empty container and fills it through SharedMemoryHelper, which takes an
            // object by reference, so the container is passed in as an object variable.
            PC2UDPTelemetryContainer data = new PC2UDPTelemetryContainer();

            object dataObj = data;
            SharedMemoryHelper.FillSharedMemory(ref dataObj);

            string json = JsonConvert.SerializeObject(data, Formatting.Indented);
            return data;
        }

        /// <summary>
        /// Lists the channels that GD_FeedbackData fills; GearGrinding and WheelsSpeed are declared
        /// unsupported, and the rest match the fields set below.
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
                WheelsRPS = true,
                WheelsSpeed = false,
                Yaw = true,
                Pitch = true,
                Roll = true,
                Sway = true,
                Surge = true,
                Heave = true,
                GroundSpeed = true,
                LocalVelocity = true,
                HasTrackLength = true,
                HasTrackProgression = true
        };
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // The feedback needs a previous frame, because the packet-number check below compares
            // against GameOldData; without one, only the defaults are returned.
            bool cond = data.GameRunning && data.GameOldData != null;

            // DefaultMaxSpeed is set even when cond is false, so callers get a usable scale when
            // no telemetry is available.
            var result = new FeedbackData
            {
                DefaultMaxSpeed = 150,
            };

            if (cond)
            {
                // Speed is taken from the world velocity vector and multiplied by 3.6 to convert
                // m/s to km/h, so 50 m/s becomes 180 km/h.
                result.GroundSpeed = FeedbackData.ToSpeed(data.GameNewData.Raw.sTelemetryData.sWorldVelocity) * 3.6;

                // Local velocity is built from the negated Z, X and Y components, in that order.
                result.LocalVelocity = new LocalVelocity(-NewData.Raw.sTelemetryData.sLocalVelocity[2], -NewData.Raw.sTelemetryData.sLocalVelocity[0], -NewData.Raw.sTelemetryData.sLocalVelocity[1]);

                if (lastsTyreY != null)
                {

                    for (int i = 0; i < 4; i++)
                    {
                        // Height change divided by elapsed seconds, then multiplied by 1000: a
                        // tyre moving from 0.010 to 0.012 over 0.02 s gives 0.1 per second, or 100
                        // after scaling. A NaN result, such as zero change over zero time, leaves
                        // that wheel's entry untouched.
                        double value = (data.GameNewData.Raw.sTelemetryData.sTyreY[i] - lastsTyreY[i]) / (data.GameNewData.Raw.sTelemetryDataReceived - lastsTyreYchanged).TotalSeconds * 1000;
                        if (!double.IsNaN(value))
                        {
                            result.SuspensionVelocity[i] = value;
                            // The same rate without the ×1000 scale, which is 0.1 in the example
                            // above.
                            result.SuspensionVelocityMs[i] = (data.GameNewData.Raw.sTelemetryData.sTyreY[i] - lastsTyreY[i]) / (data.GameNewData.Raw.sTelemetryDataReceived - lastsTyreYchanged).TotalSeconds;
                        }
                    }
                }


                // The baseline moves only when a new packet has arrived, so repeated frames of the
                // same packet keep measuring from the older baseline. It is updated after the
                // velocity calculation, so the current frame is measured against the previous
                // baseline and not against itself.
                if (data.GameNewData.Raw.sTelemetryData.sBase.mPacketNumber != data.GameOldData.Raw.sTelemetryData.sBase.mPacketNumber)
                {
                    lastsTyreY = data.GameNewData.Raw.sTelemetryData.sTyreY;
                    lastsTyreYchanged = data.GameNewData.Raw.sTelemetryDataReceived;
                }

                for (int i = 0; i < 4; i++)
                {
                    // Wheel rotation is reported with its sign flipped from sTyreRPS.
                    result.WheelRPS[i] = -data.GameNewData.Raw.sTelemetryData.sTyreRPS[i];
                }

                for (int i = 0; i < 4; i++)
                {
                    // The terrain enum is matched by member name: names containing RUMBLE, GRASS
                    // or GRAVEL set rumble to 1, but only RUMBLE marks the wheel as on a kerb, so
                    // renaming enum members changes the result.
                    var terrain = ((eTerrain)data.GameNewData.Raw.sTelemetryData.sTerrain[i]).ToString();
                    result.WheelRumble[i] = terrain.Contains("RUMBLE") || terrain.Contains("GRASS") || terrain.Contains("GRAVEL") ? 1 : 0;
                    result.WheelsOnKerbs[i] = terrain.Contains("RUMBLE");
                }
            }

            return result;
        }

        public override bool IsGameInRace()
        {
            var gameState = (eGameState)NewData.Raw.sGameStateData.mGameState;

            // In race when the paused or playing flag tests pass, or when the raw game state is 4
            // or higher.
            return gameState.HasFlag(eGameState.GAME_INGAME_PAUSED) || gameState.HasFlag(eGameState.GAME_INGAME_PLAYING) || NewData.Raw.sGameStateData.mGameState >= 4;
        }

        protected override int GD_ABSActive()
        {
            // ABS activity is the CAR_ABS bit of the car flags, reported as 1 or 0.
            return ((eCarFlags)NewData.Raw.sTelemetryData.sCarFlags).HasFlag(eCarFlags.CAR_ABS) ? 1 : 0;
        }

        [NotAvailableAttribute]
        protected override int GD_ABSLevel()
        {
            return 0;
        }

        protected override double GD_AirTemperature()
        {
            return NewData.Raw.sGameStateData.sAmbientTemperature;
        }

        protected override TimeSpan? GD_AllTimeBest()
        {
            // The personal fastest lap from the race data is used as the all-time best.
            return TimeSpanFromSeconds(NewData.Raw.sRaceData.sPersonalFastestLapTime, TimeSpan.Zero);
        }

        protected override TimeSpan GD_BestLapTime()
        {
            ushort playerId = NewData.Raw.sTimingsData.sLocalParticipantIndex;

            if (playerId < 0)
                return TimeSpan.Zero;

            // Time stats come from a separate packet that may not have been received; until it
            // has, the best lap is zero.
            if (NewData.Raw.sTimeStatsData == null)
                return TimeSpan.Zero;

            return TimeSpanFromSeconds(NewData.Raw.sTimeStatsData.Value.sStats.sParticipants[playerId].sFastestLapTime, TimeSpan.Zero);
        }

        protected override double GD_Brake()
        {
            return NewData.Raw.sTelemetryData.sBrake * 100.0;
        }

        protected override double? GD_BrakeBias()
        {
            // Reports the complement of the raw bias as a percentage, rounded to one decimal, so
            // 0.42 becomes 58.0.
            return Math.Round(100 - NewData.Raw.sTelemetryData.sBrakeBias * 100, 1);
        }

        protected override double GD_BrakeTemperatureFrontLeft()
        {
            // Brake temperature indices are 0 front left, 1 front right, 2 rear left and 3 rear
            // right, the same order the tyre arrays use below.
            return NewData.Raw.sTelemetryData.sBrakeTempCelsius[0];
        }

        protected override double GD_BrakeTemperatureFrontRight()
        {
            return NewData.Raw.sTelemetryData.sBrakeTempCelsius[1];
        }

        protected override double GD_BrakeTemperatureRearLeft()
        {
            return NewData.Raw.sTelemetryData.sBrakeTempCelsius[2];
        }

        protected override double GD_BrakeTemperatureRearRight()
        {
            return NewData.Raw.sTelemetryData.sBrakeTempCelsius[3];
        }

        protected override double[] GD_CarCoordinates()
        {
            ushort row = NewData.Raw.sTimingsData.sLocalParticipantIndex;

            // Returns null when the player's world position components sum to zero. That covers an
            // all-zero position, but also offsetting values such as (5, 0, -5). Z is negated in
            // the result.
            if(row >= 0 && NewData.Raw.sTimingsData.sParticipants[row].sWorldPosition.Select(g => (double)g).Sum() != 0)
            return new double[]
            {
                NewData.Raw.sTimingsData.sParticipants[row].sWorldPosition[0],
                NewData.Raw.sTimingsData.sParticipants[row].sWorldPosition[1],
                -NewData.Raw.sTimingsData.sParticipants[row].sWorldPosition[2],
            };

            return null;
        }

        protected override double GD_CarDamage1()
        {
            // Engine and aero damage are scaled by 100 into percent.
            return NewData.Raw.sTelemetryData.sEngineDamage * 100.0;
        }

        protected override double GD_CarDamage2()
        {
            return NewData.Raw.sTelemetryData.sAeroDamage * 100.0;
        }

        protected override double GD_CarDamage3()
        {
            return 0;
        }

        protected override double GD_CarDamage4()
        {
            // Each of the four suspension damage values is cast to int, then the values are
            // averaged and the result is multiplied by 100.
            return NewData.Raw.sTelemetryData.sSuspensionDamage.Select(i => (int)i).Average() * 100.0;
        }

        [NotAvailableAttribute]
        protected override double GD_CarDamage5()
        {
            return 0;
        }

        protected override string GD_CarModel()
        {
            ushort playerId = NewData.Raw.sTimingsData.sLocalParticipantIndex;

            // Returns the vehicle name at the player's index, or null when the entry is missing or
            // its name is empty.
            if (playerId >= 0 && NewData.Raw.ParticipantVehiclesInfo[playerId]?.Name?.Length > 0)
                return NewData.Raw.ParticipantVehiclesInfo[playerId]?.Name;

            return null;
        }

        protected override double GD_Clutch()
        {
            return NewData.Raw.sTelemetryData.sClutch * 100.0;
        }

        protected override int GD_CompletedLaps()
        {
            ushort playerId = NewData.Raw.sTimingsData.sLocalParticipantIndex;

            if (playerId < 0)
                return 0;

            // Completed laps are one less than the current lap, so lap 3 means 2 laps done.
            return NewData.Raw.sTimingsData.sParticipants[playerId].sCurrentLap - 1;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            ushort playerId = NewData.Raw.sTimingsData.sLocalParticipantIndex;

            if (playerId < 0)
                return TimeSpan.Zero;

            return TimeSpanFromSeconds(NewData.Raw.sTimingsData.sParticipants[playerId].sCurrentTime, TimeSpan.Zero);
        }

        protected override int GD_CurrentSectorIndex()
        {
            ushort playerId = NewData.Raw.sTimingsData.sLocalParticipantIndex;

            if (playerId < 0)
                return 0;

            // Reported one higher than the raw Sector value, so 0 becomes 1.
            return NewData.Raw.sTimingsData.sParticipants[playerId].Sector + 1;
        }

        [NotAvailableAttribute]
        protected override double? GD_DeltaToAllTimeBest()
        {
            return null;
        }

        [NotAvailableAttribute]
        protected override double? GD_DeltaToSessionBest()
        {
            return null;
        }

        [NotAvailableAttribute]
        protected override int GD_DRSAvailable()
        {
            return 0;
        }

        [NotAvailableAttribute]
        protected override int GD_DRSEnabled()
        {
            return 0;
        }

        protected override double GD_EngineTorque()
        {
            return NewData.Raw.sTelemetryData.sEngineTorque;
        }

        /// <summary>
        /// Returns 1 if the player's single highest flag equals any of the given colours, otherwise
        /// 0. Only the highest flag is checked, so a lower-priority flag shown at the same time is
        /// not reported.
        /// </summary>
        private int CheckDriversFlag(params eFlagColors[] flagColors)
        {
            ushort playerId = NewData.Raw.sTimingsData.sLocalParticipantIndex;

            foreach (var flagColor in flagColors)
            {
                if (NewData.Raw.sTimingsData.sParticipants[playerId].sHighestFlag == (int)flagColor) return 1;
            }

            return 0;
        }

        protected override int GD_Flag_Black()
        {
            return CheckDriversFlag(eFlagColors.FLAG_COLOUR_BLACK);
        }

        [NotAvailableAttribute]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }

        protected override int GD_Flag_Blue()
        {
            return CheckDriversFlag(eFlagColors.FLAG_COLOUR_BLUE);
        }

        protected override int GD_Flag_Green()
        {
            return CheckDriversFlag(eFlagColors.FLAG_COLOUR_GREEN);
        }

        protected override int GD_Flag_Checkered()
        {
            return CheckDriversFlag(eFlagColors.FLAG_COLOUR_CHEQUERED);
        }

        protected override int GD_Flag_White()
        {
            // White covers both the final-lap and slow-car white flags.
            return CheckDriversFlag(eFlagColors.FLAG_COLOUR_WHITE_FINAL_LAP, eFlagColors.FLAG_COLOUR_WHITE_SLOW_CAR);
        }

        protected override int GD_Flag_Yellow()
        {
            // Yellow covers both single and double yellow.
            return CheckDriversFlag(eFlagColors.FLAG_COLOUR_YELLOW, eFlagColors.FLAG_COLOUR_DOUBLE_YELLOW);
        }

        protected override double GD_Fuel()
        {
            // Fuel level is a fraction of capacity, so 0.25 × 60 gives 15.
            return NewData.Raw.sTelemetryData.sFuelLevel * NewData.Raw.sTelemetryData.sFuelCapacity;
        }

        protected override string GD_Gear()
        {
            return GetGear(NewData.Raw.sTelemetryData.SelectedGear);
        }

        protected override int GD_IsInPit()
        {
            ushort playerId = NewData.Raw.sTimingsData.sLocalParticipantIndex;

            if (playerId < 0)
                return 0;

            // Counts as in pit only when in the garage or stopped in the pit; driving in or out
            // does not count.
            switch (NewData.Raw.sTimingsData.sParticipants[playerId].PitMode)
            {
                case EPitMode.InGarage:
                case EPitMode.InPit:

                    return 1;
                default:
                    return 0;
            }
        }

        protected override int GD_IsInPitLane()
        {
            ushort playerId = NewData.Raw.sTimingsData.sLocalParticipantIndex;

            if (playerId < 0)
                return 0;

            // The pit lane covers driving in, driving out and being in the pit, but not the
            // garage.
            switch (NewData.Raw.sTimingsData.sParticipants[playerId].PitMode)
            {
                case EPitMode.DrivingIntoPits:
                case EPitMode.DrivingOutPits:
                case EPitMode.InPit:

                    return 1;
                default:
                    return 0;
            }
        }


        protected override TimeSpan GD_LastLapTime()
        {
            ushort playerId = NewData.Raw.sTimingsData.sLocalParticipantIndex;

            if (playerId < 0)
                return TimeSpan.Zero;

            if (NewData.Raw.sTimeStatsData == null)
                return TimeSpan.Zero;

            // Unlike the other lap-time reads, no TimeSpan.Zero argument is passed here.
            return TimeSpanFromSeconds(NewData.Raw.sTimeStatsData.Value.sStats.sParticipants[playerId].sLastLapTime);
        }

        protected override double GD_MaxFuel()
        {
            return NewData.Raw.sTelemetryData.sFuelCapacity;
        }

        protected override double GD_MaxRpm()
        {
            return NewData.Raw.sTelemetryData.sMaxRpm;
        }

        [NotAvailableAttribute]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }

        protected override double GD_OilPressure()
        {
            // Multiplies kPa by 0.145038 to get psi, so 400 kPa gives about 58.0.
            return NewData.Raw.sTelemetryData.sOilPressureKPa * 0.145038;
        }

        protected override double GD_OilTemperature()
        {
            return NewData.Raw.sTelemetryData.sOilTempCelsius;
        }

        protected override List<Opponent> GD_Opponents()
        {
            List<Opponent> tmp = new List<Opponent>();

            // This is the viewed-participant index tracked by name, not sLocalParticipantIndex; it
            // decides which opponent is flagged as the player.
            int numParticipants = GetParticipantIndex();
            double trackLength = GD_TrackLength();
            // Loops up to the smaller of the array length and the reported participant count, so a
            // count larger than the array cannot index past it.
            for (int i = 0; i < NewData.Raw.sTimingsData.sParticipants.Length && i < NewData.Raw.sTimingsData.sNumParticipants; i++)
            {
                sParticipantInfo info = NewData.Raw.sTimingsData.sParticipants[i];
                string participantName = NewData.Raw.ParticipantsData[i]?.Name;

                // Entries are listed only when bit 0x80 of sRacePosition is set, and the position
                // is then read from the low seven bits: 0x83 gives an included entry in position
                // 3.
                if ((info.sRacePosition & 0x80) > 0)
                {
                    // Null when no time-stats packet has arrived, in which case the opponent's lap
                    // times are left unset.
                    sParticipantStatsInfo? statsInfo = NewData.Raw.sTimeStatsData?.sStats.sParticipants[i];
                    string vehicleClassName = NewData.Raw.ParticipantVehiclesInfo[i]?.Name;
                    int buffersize = Marshal.SizeOf(typeof(sParticipantVehicleNamesData));

                    Opponent opponent = new Opponent
                    {
                        Coordinates = new double[]
                        {
                            info.sWorldPosition[0],
                            info.sWorldPosition[1],
                            -info.sWorldPosition[2]
                        },
                        Name = participantName,
                        CarName = vehicleClassName,
                        Position = info.sRacePosition & 0x7F,
                        IsPlayer = i == numParticipants,
                        IsCarInPit = info.PitMode > 0,
                        IsCarInPitLane = info.PitMode > 0,
                        CurrentLap = info.sCurrentLap,
                        TrackPositionPercent = info.sCurrentLapDistance / trackLength,
                    };

                    if (statsInfo.HasValue)
                    {
                        opponent.LastLapTime = TimeSpanFromSeconds(statsInfo.Value.sLastLapTime, TimeSpan.Zero);
                        opponent.BestLapTime = TimeSpanFromSeconds(statsInfo.Value.sFastestLapTime, TimeSpan.Zero);
                    }

                    tmp.Add(opponent);
                }
            }

            return tmp;
        }

        protected override int GD_PitLimiterOn()
        {
            // The pit limiter is the CAR_SPEED_LIMITER bit of the car flags.
            return ((eCarFlags)NewData.Raw.sTelemetryData.sCarFlags).HasFlag(eCarFlags.CAR_SPEED_LIMITER) ? 1 : 0;
        }

        protected override int GD_Position()
        {
            ushort playerId = NewData.Raw.sTimingsData.sLocalParticipantIndex;

            if (playerId < 0)
                return 0;

            // Returns the raw sRacePosition without the 0x7F mask that GD_Opponents applies.
            return NewData.Raw.sTimingsData.sParticipants[playerId].sRacePosition;
        }

        protected override double GD_RoadTemperature()
        {
            return NewData.Raw.sGameStateData.sTrackTemperature;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.sTelemetryData.sRpm;
        }

        protected override TimeSpan? GD_Sector1Time()
        {
            return null;
        }

        protected override TimeSpan? GD_Sector2Time()
        {
            return null;
        }

        protected override TimeSpan GD_SessionTimeLeft()
        {
            // Negative remaining time is clamped to zero before conversion.
            return TimeSpanFromSeconds(Math.Max(NewData.Raw.sTimingsData.sEventTimeRemaining, 0));
        }

        protected override string GD_SessionTypeName()
        {
            return string.Empty;
        }

        protected override double GD_SpeedKmh()
        {
            return data.GameNewData.Raw.sTelemetryData.sSpeed * 3.6;
        }

        [NotAvailableAttribute]
        protected override int GD_TCActive()
        {
            return ((eCarFlags)NewData.Raw.sTelemetryData.sCarFlags).HasFlag(eCarFlags.CAR_TC) ? 1 : 0;
        }

        [NotAvailableAttribute]
        protected override int GD_TCLevel()
        {
            return 0;
        }

        protected override double GD_Throttle()
        {
            return NewData.Raw.sTelemetryData.sThrottle * 100;
        }

        protected override int GD_TotalLaps()
        {
            // When bit 0x8000 is set, the value is not treated as a lap count and 0 is returned:
            // 20 gives 20, but 0x8014 gives 0.
            if ((NewData.Raw.sRaceData.sLapsTimeInEvent & 0x8000) > 0)
                return 0;

            return NewData.Raw.sRaceData.sLapsTimeInEvent;
        }

        protected override string GD_TrackConfig()
        {
            // Track variation and location are stored as byte arrays and turned into strings by
            // PC2Helper.
            return PC2Helper.getNameFromBytes(NewData.Raw.sRaceData.sTrackVariation);
        }

        protected override double GD_TrackLength()
        {
            return NewData.Raw.sRaceData.sTrackLength;
        }

        protected override double GD_TrackPositionPercent()
        {
            double trackLength = GD_TrackLength();

            // Returns -1 when the track length is zero or negative, so the percentage is never
            // computed by dividing by zero; otherwise 1500 of 5000 gives 0.3.
            if (trackLength > 0)
            {
                ushort playerId = NewData.Raw.sTimingsData.sLocalParticipantIndex;

                return NewData.Raw.sTimingsData.sParticipants[playerId].sCurrentLapDistance / trackLength;
            }

            return -1.0;
        }

        protected override string GD_TrackName()
        {
            return PC2Helper.getNameFromBytes(NewData.Raw.sRaceData.sTrackLocation);
        }

        protected override double GD_Turbo()
        {
            // Divides the raw pressure by 100000, so 150000 becomes 1.5.
            return NewData.Raw.sTelemetryData.sTurboBoostPressure / 100000f;
        }

        [NotAvailableAttribute]
        protected override double GD_TyreDirtFrontLeft()
        {
            return 0;
        }

        [NotAvailableAttribute]
        protected override double GD_TyreDirtFrontRight()
        {
            return 0;
        }

        [NotAvailableAttribute]
        protected override double GD_TyreDirtRearLeft()
        {
            return 0;
        }

        [NotAvailableAttribute]
        protected override double GD_TyreDirtRearRight()
        {
            return 0;
        }

        protected override double GD_TyrePressureFrontLeft()
        {
            // Multiplying by 0.000145038 and then by 1000 is the same kPa-to-psi factor as oil
            // pressure, so 200 gives about 29.0.
            return NewData.Raw.sTelemetryData.sAirPressure[0] * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureFrontRight()
        {
            return NewData.Raw.sTelemetryData.sAirPressure[1] * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureRearLeft()
        {
            return NewData.Raw.sTelemetryData.sAirPressure[2] * 0.000145038 * 1000;
        }

        protected override double GD_TyrePressureRearRight()
        {
            return NewData.Raw.sTelemetryData.sAirPressure[3] * 0.000145038 * 1000;
        }

        protected override double GD_TyreTemperatureFrontLeft()
        {
            return NewData.Raw.sTelemetryData.sTyreTemp[0];
        }

        /// <summary>
        /// On left-side wheels, inner reads from sTyreTempRight and outer from sTyreTempLeft.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return NewData.Raw.sTelemetryData.sTyreTempRight[0];
        }

        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return NewData.Raw.sTelemetryData.sTyreTempCenter[0];
        }

        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return NewData.Raw.sTelemetryData.sTyreTempLeft[0];
        }

        protected override double GD_TyreTemperatureFrontRight()
        {
            return NewData.Raw.sTelemetryData.sTyreTemp[1];
        }

        protected override double GD_TyreTemperatureFrontRightInner()
        {
            // On right-side wheels the arrays swap: inner reads from sTyreTempLeft and outer from
            // sTyreTempRight.
            return NewData.Raw.sTelemetryData.sTyreTempLeft[1];
        }

        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return NewData.Raw.sTelemetryData.sTyreTempCenter[1];
        }

        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return NewData.Raw.sTelemetryData.sTyreTempRight[1];
        }

        protected override double GD_TyreTemperatureRearLeft()
        {
            return NewData.Raw.sTelemetryData.sTyreTemp[2];
        }

        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return NewData.Raw.sTelemetryData.sTyreTempRight[2];
        }

        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return NewData.Raw.sTelemetryData.sTyreTempCenter[2];
        }

        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return NewData.Raw.sTelemetryData.sTyreTempLeft[2];
        }

        protected override double GD_TyreTemperatureRearRight()
        {
            return NewData.Raw.sTelemetryData.sTyreTemp[3];
        }

        protected override double GD_TyreTemperatureRearRightInner()
        {
            return NewData.Raw.sTelemetryData.sTyreTempLeft[3];
        }

        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return NewData.Raw.sTelemetryData.sTyreTempCenter[3];
        }

        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return NewData.Raw.sTelemetryData.sTyreTempRight[3];
        }

        protected override double GD_TyreWearFrontLeft()
        {
            // Raw wear is a worn fraction; the result is the remaining percent, so 0.1 gives 90.
            return 100 - NewData.Raw.sTelemetryData.sTyreWear[0] * 100;
        }

        protected override double GD_TyreWearFrontRight()
        {
            return 100 - NewData.Raw.sTelemetryData.sTyreWear[1] * 100;
        }

        protected override double GD_TyreWearRearLeft()
        {
            return 100 - NewData.Raw.sTelemetryData.sTyreWear[2] * 100;
        }

        protected override double GD_TyreWearRearRight()
        {
            return 100 - NewData.Raw.sTelemetryData.sTyreWear[3] * 100;
        }

        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.sTelemetryData.sWaterTempCelsius;
        }

        protected override PC2UDPTelemetryContainer GetNewRawData()
        {
            // Returns Clone() of the reader's latest container rather than the reader's own
            // instance.
            return datareader.LatestData.Clone();
        }

        protected override bool IsGamePaused()
        {
            // Paused when no participant is being viewed (negative index) or when the game state
            // equals the paused value exactly.
            return NewData.Raw.sTelemetryData.sViewedParticipantIndex < 0 || NewData.Raw.sGameStateData.mGameState == (int)eGameState.GAME_INGAME_PAUSED;
        }

        /// <summary>
        /// This function is used ONLY to manage the GameRunning data property
        /// </summary>
        /// <returns></returns>
        protected override bool IsGameRunning()
        {
            return CheckGameRunning();
        }

        protected override void PreParseData()
        {
        }

        #endregion

        #region Methods

        #region Legacy Methods

        private bool CheckGameRunning()
        {
            // Running status comes only from the reader's IsRunning, not from the packet contents.
            return datareader.IsRunning;
        }

        private int GetParticipantIndex()
        {
            // The viewed index is trusted only when old and new frames both have a non-negative
            // index that is within range and points at the same name; the name is then remembered
            // for later fallback searches.
            if (data.OldData != null && NewData.Raw.sTelemetryData.sViewedParticipantIndex >= 0 && OldData.Raw.sTelemetryData.sViewedParticipantIndex >= 0
                && NewData.Raw.sParticipantsData.sIndex.Length > NewData.Raw.sTelemetryData.sViewedParticipantIndex
                && NewData.Raw.sParticipantsData.sName[NewData.Raw.sTelemetryData.sViewedParticipantIndex].GetName() == OldData.Raw.sParticipantsData.sName[OldData.Raw.sTelemetryData.sViewedParticipantIndex].GetName())
            {
                oldplayerName = NewData.Raw.sParticipantsData.sName[NewData.Raw.sTelemetryData.sViewedParticipantIndex].GetName();

                return NewData.Raw.sTelemetryData.sViewedParticipantIndex;
            }

            else if (oldplayerName != null)
            {
                // Otherwise the participant names are searched for the remembered name, and the
                // first match wins. It returns -1 when nothing matches or when no name has been
                // remembered yet.
                for (int i = 0; i < NewData.Raw.sParticipantsData.sName.Length; i++)
                {
                    if (NewData.Raw.sParticipantsData.sName[i].GetName() == oldplayerName)
                        return i;
                }
            }

            return -1;
        }

        #endregion

        #endregion
    }
}
