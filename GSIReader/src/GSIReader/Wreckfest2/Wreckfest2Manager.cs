/*
 * Turns Wreckfest 2 telemetry packets into the values the GameManagerBase getters report.
 * GetNewRawData takes the reader's latest data, and IsGameRunning only reports a running game once
 * the reader is running and that data is ready. On each update, PreParseData refreshes
 * per-participant leaderboard, timing and sector caches, but only when a participant's lap
 * counters agree. It then copies the player's cached entries and turns the player's orientation
 * quaternion into the stored angle tuple. The lap, sector and opponent getters read those cached
 * fields, so they only see what PreParseData last stored; the other getters read the current raw
 * packets directly or return fixed values.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using GSIReader.Wreckfest2.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;

namespace GSIReader.Wreckfest2
{
    /// <summary>
    /// Game manager for Wreckfest 2. GetNewReader provides the port-bound reader that IUDPGame
    /// requires, and WreckFest2Data is the raw data type it reads.
    /// </summary>
    [GameInstallManager(typeof(Wreckfest2InstallManager))]
    public class Wreckfest2Manager : GameReaderCommon.GameManagerBase<WreckFest2Data, Wreckfest2Reader>, IUDPGame
    {
        public Wreckfest2Manager()
            : base()
        {
        }

        /// <summary>
        /// Player orientation set by PreParseData from the car quaternion, with yaw and roll
        /// already sign-flipped; GD_OrientationYaw adds a further 180 to the yaw.
        /// </summary>
        private (double yaw, double pitch, double roll) angle;
        /// <summary>
        /// Copies of the cached entries at the player's participant index, refreshed at the end of
        /// every PreParseData call.
        /// </summary>
        private Wreckfest2.Models.ParticipantLeaderboard lastValidPlayerLeaderboard;
        private Wreckfest2.Models.ParticipantTiming lastValidPlayerTiming;
        private Wreckfest2.Models.ParticipantTimingSectors lastValidPlayerTimingSectors;

        /// <summary>
        /// Per-slot caches indexed like the participant packets. PreParseData writes slots 0 up to
        /// participantsInfo.Length, so that length must not exceed 36 or indexing throws. A slot
        /// whose lap counters disagree keeps its earlier contents.
        /// </summary>
        private Wreckfest2.Models.ParticipantLeaderboard[] lastValidParticipantLeaderboard = new Wreckfest2.Models.ParticipantLeaderboard[36];
        private Wreckfest2.Models.ParticipantTiming[] lastValidParticipantTiming = new Wreckfest2.Models.ParticipantTiming[36];
        private Wreckfest2.Models.ParticipantTimingSectors[] lastValidParticipantTimingSectors = new Wreckfest2.Models.ParticipantTimingSectors[36];

        protected override int GD_MaxGears() => this.NewData.Raw.Main.carPlayer.driveline.gearMax;

        [NotAvailable]
        public override int GD_TurnIndicatorLeft() => 0;

        [NotAvailable]
        public override int GD_TurnIndicatorRight() => 0;

        [NotAvailable]
        protected override double GD_ERSMax() => 0;

        [NotAvailable]
        protected override double GD_ERSStored() => 0;

        /// <summary>
        /// Returns a new Wreckfest2Reader bound to the given port; the caller owns and disposes it.
        /// </summary>
        public IDisposable GetNewReader(int port) => new Wreckfest2Reader(port);

        public override void Exit()
        {
            // Disposes the current reader if there is one; the null check lets Exit run before any
            // reader exists.
            this.datareader?.Dispose();
        }

        /// <summary>
        /// The track and car id and name getters decode fixed-size character fields from the main
        /// packet with AnsiFixed.
        /// </summary>
        protected override string GD_TrackId() => AnsiFixed.GetString(this.NewData.Raw.Main.session.trackId);

        protected override string GD_TrackName() => AnsiFixed.GetString(this.NewData.Raw.Main.session.trackName);

        protected override string GD_CarModel() => AnsiFixed.GetString(this.NewData.Raw.Main.participantPlayerInfo.carName);

        protected override string GD_CarId() => AnsiFixed.GetString(this.NewData.Raw.Main.participantPlayerInfo.carId);

        /// <summary>
        /// Adds 180 to the already negated yaw from PreParseData, so a stored yaw of -30 is
        /// reported as 150.
        /// </summary>
        protected override double GD_OrientationYaw() => 180 + this.angle.yaw;
        protected override double GD_OrientationPitch() => this.angle.pitch;
        protected override double GD_OrientationRoll() => this.angle.roll;
        /// <summary>
        /// Sway and surge negate the local X and Z accelerations while heave keeps local Y as is,
        /// following the same sign changes used for coordinates.
        /// </summary>
        protected override double? GD_AccelerationSway() => -this.NewData.Raw.Main.carPlayer.velocity.accelerationLocalX;
        protected override double? GD_AccelerationHeave() => this.NewData.Raw.Main.carPlayer.velocity.accelerationLocalY;
        protected override double? GD_AccelerationSurge() => -this.NewData.Raw.Main.carPlayer.velocity.accelerationLocalZ;
        /// <summary>
        /// Pedal and handbrake inputs are multiplied by 100, so a raw brake value of 0.25 is
        /// reported as 25.
        /// </summary>
        protected override double GD_Brake() => this.NewData.Raw.Main.carPlayer.input.brake * 100;
        protected override double GD_Clutch() => this.NewData.Raw.Main.carPlayer.input.clutch * 100;
        protected override double GD_Throttle() => this.NewData.Raw.Main.carPlayer.input.throttle * 100;
        protected override double GD_Handbrake() => this.NewData.Raw.Main.carPlayer.input.handbrake * 100;
        /// <summary>
        /// Lap times come from the cached player timing in milliseconds, not the current packet, so
        /// they hold still while the player's lap counters disagree.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime() => TimeSpan.FromMilliseconds(this.lastValidPlayerTiming.lapTimeCurrent);
        protected override TimeSpan GD_LastLapTime() => TimeSpan.FromMilliseconds(this.lastValidPlayerTiming.lapTimeLast);
        protected override TimeSpan GD_BestLapTime() => TimeSpan.FromMilliseconds(this.lastValidPlayerTiming.lapTimeBest);

        protected override int GD_CompletedLaps()
        {
            // One is taken from the cached lapTiming and the result is kept at zero or above:
            // lapTiming 3 gives 2 completed laps, and 1 or 0 gives 0.
            return Math.Max(0, lastValidPlayerLeaderboard.lapTiming - 1);
        }

        protected override int GD_CurrentSectorIndex()
        {
            // Uses the cached lap progress, so the sector index stays consistent with the cached
            // lap times.
            var lapProgress = lastValidPlayerTiming.lapProgress;
            return GetSector(lapProgress);
        }
        /// <summary>
        /// Sector 1 is the raw current-lap split. Sector 2 is reported as a running total: splits
        /// of 30000 and 32000 ms give 62000 ms, and any non-positive second split gives zero.
        /// </summary>
        protected override TimeSpan? GD_Sector1Time() => TimeSpan.FromMilliseconds(lastValidPlayerTimingSectors.sectorTimeCurrentLap1);
        protected override TimeSpan? GD_Sector2Time() => lastValidPlayerTimingSectors.sectorTimeCurrentLap2 > 0 ? TimeSpan.FromMilliseconds(lastValidPlayerTimingSectors.sectorTimeCurrentLap1 + lastValidPlayerTimingSectors.sectorTimeCurrentLap2) : TimeSpan.Zero;

        protected override double GD_TrackPositionPercent()
        {
            // Returned unscaled; it is the same lapProgress value GetSector compares against the
            // session's sector fractions.
            return lastValidPlayerTiming.lapProgress;
        }
        /// <summary>
        /// Returns a 1-based sector by checking the later boundary first, so the furthest boundary
        /// passed wins. With sectorCount 3, sectorFract1 0.33, sectorFract2 0.66 and progress 0.5,
        /// the first test fails and the second returns 2. A sectorCount of 1 or less always gives
        /// 1.
        /// </summary>
        private int GetSector(float lapProgress)
        {
            if (this.NewData.Raw.Main.session.sectorCount >= 3 && lapProgress >= this.NewData.Raw.Main.session.sectorFract2)
                return 3;

            if (this.NewData.Raw.Main.session.sectorCount >= 2 && lapProgress >= this.NewData.Raw.Main.session.sectorFract1)
                return 2;

            return 1;
        }

        public override int? GD_SectorsCount()
        {
            return this.NewData.Raw.Main.session.sectorCount;
        }

        /// <summary>
        /// Each flag getter tests one bit of the player's marshal flags: black maps to the DQ bit
        /// and checkered to the LASTLAP bit.
        /// </summary>
        protected override int GD_Flag_Black() => this.NewData.Raw.Main.marshalFlagsPlayer.HasFlag(MarshalFlags.MARSHAL_FLAGS_DQ) ? 1 : 0;
        protected override int GD_Flag_Blue() => this.NewData.Raw.Main.marshalFlagsPlayer.HasFlag(MarshalFlags.MARSHAL_FLAGS_BLUE) ? 1 : 0;
        protected override int GD_Flag_Checkered() => this.NewData.Raw.Main.marshalFlagsPlayer.HasFlag(MarshalFlags.MARSHAL_FLAGS_LASTLAP) ? 1 : 0;
        protected override int GD_Flag_Green() => this.NewData.Raw.Main.marshalFlagsPlayer.HasFlag(MarshalFlags.MARSHAL_FLAGS_GREEN) ? 1 : 0;
        [NotAvailable]
        protected override int GD_Flag_Orange() => 0;
        [NotAvailable]
        protected override int GD_Flag_White() => 0;
        [NotAvailable]
        protected override int GD_Flag_Yellow() => 0;
        [NotAvailable]
        protected override double? GD_DeltaToSessionBest() => null;
        /// <summary>
        /// Ignition counts as on while the engine is either starting or running, whereas
        /// GD_EngineStarted needs the running bit alone.
        /// </summary>
        protected override int GD_EngineIgnitionOn() => this.NewData.Raw.Main.carPlayer.engine.flags.HasFlag(EngineFlags.ENGINE_FLAGS_STARTING) || this.NewData.Raw.Main.carPlayer.engine.flags.HasFlag(EngineFlags.ENGINE_FLAGS_RUNNING) ? 1 : 0;
        protected override int GD_EngineStarted() => this.NewData.Raw.Main.carPlayer.engine.flags.HasFlag(EngineFlags.ENGINE_FLAGS_RUNNING) ? 1 : 0;
        protected override double GD_EngineTorque() => this.NewData.Raw.Main.carPlayer.engine.torque;
        /// <summary>
        /// Block temperature is reported as oil temperature and converted from Kelvin to Celsius;
        /// oil pressure is converted from kPa to psi.
        /// </summary>
        protected override double GD_OilTemperature() => TemperatureConverter.KelvinToCelsius(this.NewData.Raw.Main.carPlayer.engine.tempBlock);
        protected override double GD_OilPressure() => PressureConverter.KiloPascalToPsi(this.NewData.Raw.Main.carPlayer.engine.pressureOil);
        protected override double GD_WaterTemperature() => TemperatureConverter.KelvinToCelsius(this.NewData.Raw.Main.carPlayer.engine.tempWater);
        protected override double[] GD_CarCoordinates()
        {
            // Z is negated here, and GD_Opponents negates it the same way, so player and opponent
            // coordinates share one frame.
            return new double[] { this.NewData.Raw.Main.carPlayer.orientation.positionX, this.NewData.Raw.Main.carPlayer.orientation.positionY, -this.NewData.Raw.Main.carPlayer.orientation.positionZ };
        }
        protected override string GD_SessionTypeName()
        {
            var session = this.NewData.Raw.Main;
            // Reports the gameMode enum's member name as the session type.
            return session.session.gameMode.ToString();
        }
        protected override double GD_TrackLength() => this.NewData.Raw.Main.session.trackLength;
        /// <summary>
        /// Position reads the current packet's player leaderboard, not the cached copy used by the
        /// lap getters.
        /// </summary>
        protected override int GD_Position() => this.NewData.Raw.Main.participantPlayerLeaderboard.position;
        protected override int GD_TotalLaps() => this.NewData.Raw.Main.session.laps;
        protected override double GD_Redline() => this.NewData.Raw.Main.carPlayer.engine.rpmRedline;
        protected override double GD_MaxRpm() => this.NewData.Raw.Main.carPlayer.engine.rpmMax;
        protected override double GD_Rpms() => this.NewData.Raw.Main.carPlayer.engine.rpm;
        public override WreckFest2Data GetDataSample()
        {
            // A sample in which every packet is zero-initialized, so the getters can run against
            // it without real telemetry.
            return new WreckFest2Data()
            {
                Main = SharedMemoryHelper.CreateZeroInitialized<PacketMain>(),
                ParticipantsLeaderboard = SharedMemoryHelper.CreateZeroInitialized<PacketParticipantsLeaderboard>(),
                ParticipantsTiming = SharedMemoryHelper.CreateZeroInitialized<PacketParticipantsTiming>(),
                ParticipantsTimingSectors = SharedMemoryHelper.CreateZeroInitialized<PacketParticipantsTimingSectors>(),
                ParticipantsMotion = SharedMemoryHelper.CreateZeroInitialized<PacketParticipantsMotion>(),
                ParticipantsInfo = SharedMemoryHelper.CreateZeroInitialized<PacketParticipantsInfo>(),
                ParticipantsDamage = SharedMemoryHelper.CreateZeroInitialized<PacketParticipantsDamage>(),
            };
        }

        /// <summary>
        /// Multiplies the driveline speed by 3.6, the factor that converts m/s to km/h.
        /// </summary>
        protected override double GD_SpeedKmh() => this.NewData.Raw.Main.carPlayer.driveline.speed * 3.6;

        public override bool IsGameInRace()
        {
            // The race state comes from the player status flags, not from the session data.
            return this.NewData.Raw.Main.playerStatusFlags.HasFlag(PlayerStatusFlags.PLAYER_STATUS_IN_RACE);
        }
        protected override WreckFest2Data GetNewRawData()
        {
            // Converts the reader's latest data into WreckFest2Data; IsGameRunning requires that
            // data to be present and ready.
            return this.datareader.LatestData.ToData();
        }

        protected override bool IsGameInMenus()
        {
            // Menus are never reported, so any non-running state is left to IsGameRunning and
            // IsGamePaused.
            return false;
        }

        protected override bool IsGamePaused()
        {
            return this.NewData.Raw.Main.header.statusFlags.HasFlag(GameStatusFlags.GAME_STATUS_PAUSED);
        }

        protected override bool IsGameRunning()
        {
            // The reader must be running, and its latest data must exist and report IsReady; null
            // data counts as not running.
            if (!this.datareader.IsRunning)
                return false;

            return this.datareader.LatestData?.IsReady ?? false;
        }

        /// <summary>
        /// Builds one Opponent per occupied participant slot, the player included and flagged with
        /// IsPlayer. Name, car, motion and the lap-validity test read the current packets, while
        /// position, laps and times read the cached arrays that PreParseData fills.
        /// </summary>
        protected override List<Opponent> GD_Opponents()
        {
            var opponents = new List<Opponent>();

            for (int participant = 0; participant < this.NewData.Raw.ParticipantsInfo.participantsInfo.Length; participant++)
            {
                var pi = this.NewData.Raw.ParticipantsInfo.participantsInfo[participant];
                var pl = this.NewData.Raw.ParticipantsLeaderboard.participantsLeaderboard[participant];
                var plo = this.lastValidParticipantLeaderboard[participant];
                var pt = this.lastValidParticipantTiming[participant];
                var pts = this.lastValidParticipantTimingSectors[participant];
                var pm = this.NewData.Raw.ParticipantsMotion.participantsMotion[participant];
                var pd = this.NewData.Raw.ParticipantsDamage.participantsDamage[participant];

                // Slots whose participantIndex is 255 are skipped; the Id of every other slot is
                // its participantIndex as text.
                if (pi.participantIndex != 255)
                {
                    var competitor = this.OldData?.Opponents?.FirstOrDefault(i => i.Id == pi.participantIndex.ToString());

                    // CurrentLap is the cached lapTiming, raised to at least 1. The third sector
                    // is derived as lap time minus the first two splits: a best lap of 90000 ms
                    // with splits of 30000 and 31000 gives 29000. The current lap only has two
                    // splits.
                    var o = new Opponent()
                    {
                        Name = AnsiFixed.GetString(pi.playerName),
                        CarName = AnsiFixed.GetString(pi.carName),
                        Id = pi.participantIndex.ToString(),
                        Position = plo.position,
                        IsPlayer = pi.participantIndex == this.NewData.Raw.Main.participantPlayerInfo.participantIndex,
                        Coordinates = new double[] { pm.orientation.positionX, pm.orientation.positionY, -pm.orientation.positionZ },
                        Speed = pm.velocity.velocityMagnitude * 3.6,
                        BestLapTime = TimeSpan.FromMilliseconds(pt.lapTimeBest),
                        LastLapTime = TimeSpan.FromMilliseconds(pt.lapTimeLast),
                        CurrentLap = Math.Max(1, plo.lapTiming),
                        TrackPositionPercent = pt.lapProgress,
                        GaptoLeader = plo.deltaLeader,
                        CurrentSector = GetSector(pt.lapProgress),
                        CurrentLapTime = TimeSpan.FromMilliseconds(pt.lapTimeCurrent),

                        BestLapSectorTimes = SectorTimes.FromMillisecondsSplits(new double?[]
                        {
                            pts.sectorTimeBestLap1,
                            pts.sectorTimeBestLap2,
                            pt.lapTimeBest - pts.sectorTimeBestLap2 - pts.sectorTimeBestLap1,
                        }),
                        LastLapSectorTimes = SectorTimes.FromMillisecondsSplits(new double?[]
                        {
                            pts.sectorTimeLastLap1,
                            pts.sectorTimeLastLap2,
                            pt.lapTimeLast - pts.sectorTimeLastLap2 - pts.sectorTimeLastLap1,
                        }),
                        CurrentLapSectorTimes = SectorTimes.FromMillisecondsSplits(new double?[]
                        {
                            pts.sectorTimeCurrentLap1,
                            pts.sectorTimeCurrentLap2,
                        }),
                    };

                    // A mismatch between the current packet's lapCurrent and lapTiming marks the
                    // lap invalid; the same mismatch stops PreParseData from refreshing this
                    // slot's cache.
                    if (pl.lapCurrent != pl.lapTiming)
                    {
                        o.LapValid = false;
                    }

                    opponents.Add(o);
                }
            }

            return opponents;
        }
        protected override string GD_Gear()
        {
            // Raw gear 0 is reverse and 1 is neutral, and the rest shift down by one, so raw 3 is
            // shown as "2".
            var g = this.NewData.Raw.Main.carPlayer.driveline.gear;

            if (g == 0)
                return "R";
            if (g == 1)
                return "N";

            return (g - 1).ToString();
        }
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            // Declares which feedback channels this manager supplies; the contextual argument does
            // not change the result.
            return new FeedbackCapabilities
            {
                Brake = false,
                Throttle = false,
                RPM = true,
                Speed = true,
                Yaw = true,
                Pitch = true,
                Roll = true,
                WheelsSlip = false,
                SuspensionVelocity = true,
                Sway = true,
                Surge = true,
                Heave = true,
                Gear = true,

                LocalVelocity = true,
                TCActive = true,
                ABSActive = true,
                Coordinates = true,
                HasTrackProgression = true,
                HasTrackLength = true,
                GroundSpeed = true,
                WheelsRumble = true,
                WheelsSpeed = true,
                WheelsRPS = true
            };
        }
        /// <summary>
        /// Passes the three local velocity components to FeedbackData.ToSpeed and multiplies the
        /// result by 3.6.
        /// </summary>
        protected override double? GD_GroundSpeedKmH() => GameReaderCommon.Feedback.FeedbackData.ToSpeed(this.NewData.Raw.Main.carPlayer.velocity.velocityLocalX, this.NewData.Raw.Main.carPlayer.velocity.velocityLocalY, this.NewData.Raw.Main.carPlayer.velocity.velocityLocalZ) * 3.6;
        protected override GameReaderCommon.Feedback.FeedbackData GD_FeedbackData()
        {
            var data = new GameReaderCommon.Feedback.FeedbackData
            {
                DefaultMaxSpeed = 100
            };

            // Wheel data is only filled in once the game is running and old data exists; until
            // then the per-wheel arrays keep whatever FeedbackData starts with.
            var inGame = this.data.GameRunning && this.data.GameOldData != null;

            // The LocalVelocity arguments are passed in Z, X, Y order.
            data.LocalVelocity = new GameReaderCommon.Feedback.LocalVelocity(this.NewData.Raw.Main.carPlayer.velocity.velocityLocalZ, this.NewData.Raw.Main.carPlayer.velocity.velocityLocalX, this.NewData.Raw.Main.carPlayer.velocity.velocityLocalY);
            if (inGame)
            {
                for (var i = 0; i < 4; i++)
                {
                    // One suspension velocity value is written into both SuspensionVelocityMs and
                    // SuspensionVelocity.
                    data.SuspensionVelocityMs[i] = data.SuspensionVelocity[i] = this.data.GameNewData.Raw.Main.carPlayer.tires[i].suspensionVelocity;
                    // Divides by 2π and takes the absolute value: a raw value of 62.83 gives 10
                    // revolutions per second, and reversing gives a positive value.
                    data.WheelRPS[i] = Math.Abs(this.data.GameNewData.Raw.Main.carPlayer.tires[i].rps / 2 / Math.PI);
                    // Wheel speed is the absolute product of the raw rps and the unloaded radius,
                    // times 3.6.
                    data.WheelSpeed[i] = Math.Abs(this.data.GameNewData.Raw.Main.carPlayer.tires[i].rps * this.data.GameNewData.Raw.Main.carPlayer.tires[i].radiusUnloaded) * 3.6;
                    // A wheel counts as on a kerb when the surface type's enum name contains
                    // "RUMBLE_".
                    data.WheelsOnKerbs[i] = this.data.GameNewData.Raw.Main.carPlayer.tires[i].surfaceType.ToString().Contains("RUMBLE_");
                }
            }

            return data;
        }

        /// <summary>
        /// Assist levels are cast to byte before being returned as int.
        /// </summary>
        protected override int GD_ABSLevel() => (byte)this.NewData.Raw.Main.carPlayer.assists.levelAbs;
        protected override int GD_ABSActive() => this.NewData.Raw.Main.carPlayer.assists.flags.HasFlag(AssistFlags.ASSIST_FLAGS_ABS_ACTIVE) ? 1 : 0;
        protected override int GD_TCLevel() => (byte)this.NewData.Raw.Main.carPlayer.assists.levelTcs;
        protected override int GD_TCActive() => this.NewData.Raw.Main.carPlayer.assists.flags.HasFlag(AssistFlags.ASSIST_FLAGS_TCS_ACTIVE) ? 1 : 0;

        /// <summary>
        /// The getters marked NotAvailable from here on return fixed zero or null values.
        /// </summary>
        [NotAvailable]
        protected override double GD_AirTemperature() => 0;
        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest() => null;
        [NotAvailable]
        protected override double? GD_BrakeBias() => 0;
        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontLeft() => 0;
        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontRight() => 0;
        [NotAvailable]
        protected override double GD_BrakeTemperatureRearLeft() => 0;
        [NotAvailable]
        protected override double GD_BrakeTemperatureRearRight() => 0;
        [NotAvailable]
        protected override double GD_CarDamage1() => 0;
        [NotAvailable]
        protected override double GD_CarDamage2() => 0;
        [NotAvailable]
        protected override double GD_CarDamage3() => 0;
        [NotAvailable]
        protected override double GD_CarDamage4() => 0;
        [NotAvailable]
        protected override double GD_CarDamage5() => 0;
        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest() => 0;
        [NotAvailable]
        protected override int GD_DRSAvailable() => 0;
        [NotAvailable]
        protected override int GD_DRSEnabled() => 0;
        [NotAvailable]
        protected override double GD_Fuel() => 0;
        [NotAvailable]
        protected override int GD_IsInPit() => 0;
        [NotAvailable]
        protected override int GD_IsInPitLane() => 0;
        [NotAvailable]
        protected override double GD_MaxFuel() => 0;
        [NotAvailable]
        protected override double GD_MaxTurbo() => 0;
        [NotAvailable]
        protected override int GD_PitLimiterOn() => 0;
        [NotAvailable]
        protected override double GD_RoadTemperature() => 0;
        /// <summary>
        /// Session time left is always zero, although this getter has no NotAvailable marker.
        /// </summary>
        protected override TimeSpan GD_SessionTimeLeft() => TimeSpan.Zero;
        [NotAvailable]
        protected override int? GD_EngineMap() => null;
        [NotAvailable]
        protected override string GD_TrackConfig() => null;
        [NotAvailable]
        protected override double GD_Turbo() => 0;
        [NotAvailable]
        protected override double GD_TyreDirtFrontLeft() => 0;
        [NotAvailable]
        protected override double GD_TyreDirtFrontRight() => 0;
        [NotAvailable]
        protected override double GD_TyreDirtRearLeft() => 0;
        [NotAvailable]
        protected override double GD_TyreDirtRearRight() => 0;
        [NotAvailable]
        protected override double GD_TyrePressureFrontLeft() => 0;
        [NotAvailable]
        protected override double GD_TyrePressureFrontRight() => 0;
        [NotAvailable]
        protected override double GD_TyrePressureRearLeft() => 0;
        [NotAvailable]
        protected override double GD_TyrePressureRearRight() => 0;
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeft() => 0;
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftInner() => 0;
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftMiddle() => 0;
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftOuter() => 0;
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRight() => 0;
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightInner() => 0;
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightMiddle() => 0;
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightOuter() => 0;
        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeft() => 0;
        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftInner() => 0;
        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftMiddle() => 0;
        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftOuter() => 0;
        [NotAvailable]
        protected override double GD_TyreTemperatureRearRight() => 0;
        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightInner() => 0;
        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightMiddle() => 0;
        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightOuter() => 0;
        [NotAvailable]
        protected override double GD_TyreWearFrontLeft() => 0;
        [NotAvailable]
        protected override double GD_TyreWearFrontRight() => 0;
        [NotAvailable]
        protected override double GD_TyreWearRearLeft() => 0;
        [NotAvailable]
        protected override double GD_TyreWearRearRight() => 0;
        [NotAvailable]
        public override bool? GD_PushToPassActive() => null;
        /// <summary>
        /// Runs the per-update bookkeeping that the lap, sector, opponent and orientation getters
        /// read: it refreshes the participant caches, then the player copies, then the angle tuple.
        /// </summary>
        protected override void PreParseData()
        {
            for (int participant = 0; participant < this.NewData.Raw.ParticipantsInfo.participantsInfo.Length; participant++)
            {
                // A slot is refreshed while lapCurrent is 1 or less, or while lapTiming equals
                // lapCurrent. With lapCurrent 3 and lapTiming 2, the slot keeps its previous
                // records until the two agree.
                if (this.NewData.Raw.ParticipantsLeaderboard.participantsLeaderboard[participant].lapCurrent <= 1 || this.NewData.Raw.ParticipantsLeaderboard.participantsLeaderboard[participant].lapTiming == this.NewData.Raw.ParticipantsLeaderboard.participantsLeaderboard[participant].lapCurrent)
                {
                    this.lastValidParticipantLeaderboard[participant] = this.NewData.Raw.ParticipantsLeaderboard.participantsLeaderboard[participant];
                    this.lastValidParticipantTiming[participant] = this.NewData.Raw.ParticipantsTiming.participantsTiming[participant];
                    this.lastValidParticipantTimingSectors[participant] = this.NewData.Raw.ParticipantsTimingSectors.participantsTimingSectors[participant];
                }
            }

            // The player's participant index indexes the cached arrays directly, so it must fall
            // within their 36 slots.
            var participantIndex = this.NewData.Raw.Main.participantPlayerInfo.participantIndex;
            this.lastValidPlayerLeaderboard = this.lastValidParticipantLeaderboard[participantIndex];
            this.lastValidPlayerTiming = this.lastValidParticipantTiming[participantIndex];
            this.lastValidPlayerTimingSectors = this.lastValidParticipantTimingSectors[participantIndex];

            // System.Numerics.Quaternion takes its components in X, Y, Z, W order, matching the
            // order passed here.
            var quaternion = new Quaternion(
                    this.NewData.Raw.Main.carPlayer.orientation.orientationQuaternionX,
                    this.NewData.Raw.Main.carPlayer.orientation.orientationQuaternionY,
                    this.NewData.Raw.Main.carPlayer.orientation.orientationQuaternionZ,
                    this.NewData.Raw.Main.carPlayer.orientation.orientationQuaternionW);

            // Builds the attitude from the quaternion, applies body-to-world conversion and axis
            // factors of 1, 1, -1, then extracts Euler angles in YXZ order.
            var eulerYXZ = AttitudeBuilder.FromQuaternion(quaternion)
                                    .EnsureBodyToWorld(true)
                                    .FlipAxes(1, 1, -1)
                                    .ToEulerYXZ();

            // Yaw and roll are negated and pitch is kept; GD_OrientationYaw then adds 180 to this
            // yaw.
            this.angle = (-eulerYXZ.Yaw, eulerYXZ.Pitch, -eulerYXZ.Roll);
        }
    }

    /// <summary>
    /// Holds one instance of each Wreckfest 2 packet type. It is built from the reader's latest
    /// data by GetNewRawData and filled with zero-initialized packets by GetDataSample.
    /// </summary>
    public class WreckFest2Data
    {
        public PacketMain Main { get; set; }
        public PacketParticipantsLeaderboard ParticipantsLeaderboard { get; set; }
        public PacketParticipantsTiming ParticipantsTiming { get; set; }
        public PacketParticipantsTimingSectors ParticipantsTimingSectors { get; set; }
        public PacketParticipantsMotion ParticipantsMotion { get; set; }
        public PacketParticipantsInfo ParticipantsInfo { get; set; }
        public PacketParticipantsDamage ParticipantsDamage { get; set; }
    }
}
