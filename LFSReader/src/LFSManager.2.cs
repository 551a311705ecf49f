/*
 * Turns Live for Speed telemetry into the host's game data. OutGauge dashboard packets and OutSim
 * motion packets arrive on two adjacent UDP ports. An InSim connection, started in the background
 * once OutGauge is running, supplies lap, split, status, player and restart packets; the handlers
 * bound in the constructor keep these in shared dictionaries and properties. GetNewRawData
 * snapshots all three sources into one LFSData, and the GD_ overrides then read that snapshot
 * through NewData.Raw. UDPPort must be set before any data is read, because its setter creates
 * both UDP readers.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using GameReaderCommon.UDP;
using InSimDotNet;
using InSimDotNet.Out;
using InSimDotNet.Packets;
using LFSReader.LFS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LFSReader
{
    [GameInstallManager(typeof(LFSManagerInstaller))]
    public class LFSManager : GameManagerBase<LFSData, OutGaugeDataReader>, IUDPGame, IUDPForward
    {
        /// <summary>
        /// InSim client whose packet handlers are bound once, in the constructor; CheckGameRunning
        /// later opens its connection.
        /// </summary>
        private InSim insim;
        /// <summary>
        /// Time of the last InSim connection attempt; it starts at DateTime's default, so the first
        /// attempt is not delayed by the 5-second gap.
        /// </summary>
        private DateTime lastInsimAttempt;
        /// <summary>
        /// Pending background connect task; non-null while an attempt runs, which stops a second
        /// attempt from starting.
        /// </summary>
        private Task connectTask;
        /// <summary>
        /// Starting point for the lap-time fallback: set when OutGauge starts running, on IS_FIN
        /// and on IS_RST, and cleared when OutGauge stops.
        /// </summary>
        private DateTime? lastconnectionTime;

        /// <summary>
        /// Latest IS_LAP for each player, keyed by PLID.
        /// </summary>
        public Dictionary<int, IsInfos<IS_LAP>> LastIsLap { get; } = new Dictionary<int, IsInfos<IS_LAP>>();
        /// <summary>
        /// Split packets of the viewed player only, keyed by split number; every IS_LAP empties the
        /// dictionary so it holds only the current lap's splits.
        /// </summary>
        public Dictionary<int, IsInfos<IS_SPX>> LastIsSpx { get; } = new Dictionary<int, IsInfos<IS_SPX>>();
        /// <summary>
        /// Latest IS_NPL for each player, keyed by PLID; GD_CarModel reads the car name from it.
        /// </summary>
        public Dictionary<int, IsInfos<IS_NPL>> LastIsNpl { get; } = new Dictionary<int, IsInfos<IS_NPL>>();
        public IS_STA LastIsSta { get; set; }
        /// <summary>
        /// Track metadata keyed by track code; ToDictionary throws if two tracks share a code.
        /// </summary>
        public Dictionary<string, LFSTrackInfo> Tracks { get; }

        public LFSManager()
        {
            insim = new InSim();
            insim.Bind<IS_LAP>((insim, packet) =>
            {
                // A new lap starts here, so splits from the previous lap are dropped.
                LastIsLap[packet.PLID] = new IsInfos<IS_LAP>() { Packet = packet, receivedAt = DateTime.Now };
                LastIsSpx.Clear();
            });
            insim.Bind<IS_SPX>((insim, packet) =>
            {
                // Splits are kept only for the player the game is viewing; nothing is stored
                // before the first IS_STA arrives.
                if (LastIsSta != null && packet.PLID == LastIsSta.ViewPLID)
                    LastIsSpx[packet.Split] = new IsInfos<IS_SPX>() { Packet = packet, receivedAt = DateTime.Now };
            });
            insim.Bind<IS_STA>((insim, packet) =>
            {
                LastIsSta = packet;
            });
            insim.Bind<IS_FIN>((insim, packet) =>
            {
                // Restarts the connection-time fallback used by GD_CurrentLapTime.
                lastconnectionTime = DateTime.Now;
            });
            insim.Bind<IS_NPL>((insim, packet) =>
            {
                LastIsNpl[packet.PLID] = new IsInfos<IS_NPL>() { Packet = packet, receivedAt = DateTime.Now };
            });
            insim.Bind<IS_RST>((insim, packet) =>
            {
                LastIsRst = packet;
                // After a restart, old lap, split and player data would refer to the previous
                // session.
                LastIsLap.Clear();
                LastIsSpx.Clear();
                LastIsNpl.Clear();
                // Resets the lap-time fallback to the restart moment.
                lastconnectionTime = DateTime.Now;
            });
            Tracks = LFSTrackInfo.GetTracks().ToDictionary(i => i.Code);
        }

        public IS_RST LastIsRst { get; private set; }

        [NotAvailable]
        protected override double GD_Handbrake() => NewData.Raw.OutSim2.OSInputs.Handbrake * 100;

        protected override int GD_MaxGears() => 0;

        /// <summary>
        /// Both pit methods read the pit-speed dash light, so they report the limiter light rather
        /// than the car's position.
        /// </summary>
        protected override int GD_IsInPit() => NewData.Raw.ShowLights.HasFlag(DashLightFlags.DL_PITSPEED) ? 1 : 0;

        protected override int GD_IsInPitLane() => NewData.Raw.ShowLights.HasFlag(DashLightFlags.DL_PITSPEED) ? 1 : 0;

        // Bit 32   : left turn signal (on or off)
        public override int GD_TurnIndicatorLeft() =>
            !NewData.Raw.ShowLights.HasFlag(DashLightFlags.DL_SIGNAL_L) 
            &&  !NewData.Raw.ShowLights.HasFlag(DashLightFlags.DL_SIGNAL_ANY) ? 0 : 1;

        // Bit 64   :right turn signal (on or off)
        public override int GD_TurnIndicatorRight() =>
            !NewData.Raw.ShowLights.HasFlag(DashLightFlags.DL_SIGNAL_R) 
            && !NewData.Raw.ShowLights.HasFlag(DashLightFlags.DL_SIGNAL_ANY) ? 0 : 1;

        [NotAvailable]
        protected override int GD_Flag_Orange() => 0;

        [NotAvailable]
        protected override double GD_ERSMax() => 0;

        [NotAvailable]
        protected override double GD_ERSStored() => 0;

        protected override bool IsGameInMenus() => false;

        [NotAvailable]
        protected override int? GD_EngineMap() => null;

        private BinaryUDPReader<OutSimPack2> OutSim { get; set; }

        protected override double GD_TrackLength() => Tracks.GetValueOrDefault((NewData.Raw.StatusData as IS_STA)?.Track)?.Length ?? 0d;

        protected override double GD_TrackPositionPercent()
        {
            // The result is a fraction, not a percentage: 1000 m indexed distance on a 4000 m
            // track gives 0.25. An unknown track gives a length of 0, which returns -1.
            double length = Tracks.GetValueOrDefault(((IS_STA)NewData.Raw.StatusData)?.Track)?.Length ?? 0d;
            return (length > 0 ? NewData.Raw.OutSim2.IndexedDistance / length : -1);
        }

        /// <summary>
        /// Releases the OutGauge and OutSim UDP readers created by the UDPPort setter.
        /// </summary>
        public override void Exit()
        {
            datareader.Dispose();
            OutSim.Dispose();
        }

        /// <summary>
        /// Sample with empty OutSim parts and a four-element wheel array, so wheel indexing does
        /// not fail on it.
        /// </summary>
        public override LFSData GetDataSample()
        {
            return new LFSData
            {
                OutSim2 = new OutSimPack2
                {
                    OSMain = new OutSimMain(),
                    OSInputs = new OutSimInputs(),
                    OSWheels = new OutSimWheel[4]
                }
            };
        }

        /// <summary>
        /// Maps the raw gear value: 0 gives "R", 1 gives "N", and higher values shift down by one,
        /// so 2 gives "1" and 5 gives "4".
        /// </summary>
        public string GetGear(int gear)
        {
            switch (gear)
            {
                case 0:
                    return "R";
                case 1:
                    return "N";
                default:
                    return (gear - 1).ToString();
            }
        }

        /// <summary>
        /// Counts as in race once any OutGauge packet has arrived. Without one, the stored status
        /// is cleared, so the viewed-player lookups stop matching until a new IS_STA arrives.
        /// </summary>
        public override bool IsGameInRace()
        {
            bool response = datareader.LatestData != null;
            if (!response)
            {
                LastIsSta = null;
            }
            return response;
        }
        protected override int GD_ABSActive() => NewData.Raw.DashLights.HasFlag(DashLightFlags.DL_ABS) ? 1 : 0;

        [NotAvailable]
        protected override int GD_ABSLevel() => 0;

        [NotAvailable]
        protected override double GD_AirTemperature() => 0;

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest() => null;

        [NotAvailable]
        protected override TimeSpan GD_BestLapTime() => TimeSpan.Zero;

        protected override double GD_Brake() => NewData.Raw.Brake * 100;

        [NotAvailable]
        protected override double? GD_BrakeBias() => null;

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontLeft() => 0;

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontRight() => 0;

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearLeft() => 0;

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearRight() => 0;

        /// <summary>
        /// Divides the position integers by 65536, so 131072 becomes 2.0. The output order is X, Z,
        /// Y, with X and Z negated.
        /// </summary>
        protected override double[] GD_CarCoordinates() => new double[]
        {
            -NewData.Raw.Pos.X / 65536d,
            -NewData.Raw.Pos.Z / 65536d,
            NewData.Raw.Pos.Y / 65536d
        };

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

        /// <summary>
        /// Prefers the InSim car name: the only player's entry if just one is known, otherwise the
        /// viewed player's entry, and the OutGauge car field as a last resort.
        /// </summary>
        protected override string GD_CarModel()
        {
            if (LastIsNpl.Count == 1)
                return LastIsNpl.First().Value.Packet.CName;

            if (LastIsSta != null && LastIsNpl.TryGetValue(LastIsSta.ViewPLID, out var info))
                return info.Packet.CName;

            return NewData.Raw.Car;
        }

        protected override double GD_Clutch() => NewData.Raw.Clutch * 100;

        /// <summary>
        /// The fraction is scaled by 100 so it matches GD_MaxFuel: 0.5 reads 50 of 100.
        /// </summary>
        protected override double GD_Fuel() => NewData.Raw.Fuel * 100;

        protected override string GD_Gear() => GetGear(NewData.Raw.Gear);

        [NotAvailable]
        protected override int GD_CompletedLaps() => (NewData.Raw.LapData as IS_LAP)?.LapsDone ?? 0;

        /// <summary>
        /// Falls back through three sources. If an IS_LAP exists for the viewed player, the lap
        /// time is the time elapsed since it arrived. Otherwise, if a split was received, it is
        /// that split's STime plus the time since its arrival; a 30 s split received 5 s ago gives
        /// 35 s. Otherwise it is the time since OutGauge started, the last finish or the last
        /// restart.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime()
        {
            if (NewData.Raw.LapDataReceivedAt != null)
                return NewData.Raw.PacketTime - NewData.Raw.LapDataReceivedAt.Value;

            if (NewData.Raw.Spx.Any())
                return NewData.Raw.PacketTime - NewData.Raw.Spx.Last().Value.receivedAt + NewData.Raw.Spx.Last().Value.Packet.STime;

            if (NewData.Raw.LastConnTime != null)
                return DateTime.Now - NewData.Raw.LastConnTime.Value;

            return TimeSpan.Zero;
        }

        [NotAvailable]
        protected override int GD_CurrentSectorIndex() => 0;

        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest() => null;

        [NotAvailable]
        protected override double? GD_DeltaToSessionBest() => null;

        [NotAvailable]
        protected override int GD_DRSAvailable() => 0;

        [NotAvailable]
        protected override int GD_DRSEnabled() => 0;

        [NotAvailable]
        protected override double GD_EngineTorque() => 0;

        [NotAvailable]
        protected override int GD_Flag_Black() => 0;

        [NotAvailable]
        protected override int GD_Flag_Blue() => 0;

        [NotAvailable]
        protected override int GD_Flag_Checkered() => 0;

        [NotAvailable]
        protected override int GD_Flag_White() => 0;

        [NotAvailable]
        protected override int GD_Flag_Yellow() => 0;

        [NotAvailable]
        protected override int GD_Flag_Green() => 0;

        [NotAvailable]
        protected override TimeSpan? GD_Sector1Time() => null;

        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time() => null;

        /// <summary>
        /// Lap time from the viewed player's last IS_LAP, or zero before one arrives.
        /// </summary>
        protected override TimeSpan GD_LastLapTime() => (NewData.Raw.LapData as IS_LAP)?.LTime ?? TimeSpan.Zero;

        protected override double GD_MaxFuel() => 100d;

        [NotAvailable]
        protected override double GD_MaxRpm() => 0d;

        [NotAvailable]
        protected override double GD_MaxTurbo() => 0d;

        /// <summary>
        /// Multiplies by 14.5038, the psi-per-bar factor, so 2 bar reads about 29.0.
        /// </summary>
        protected override double GD_OilPressure() => NewData.Raw.OilPressure * 14.5038;

        protected override double GD_OilTemperature() => NewData.Raw.OilTemp;

        protected override int GD_PitLimiterOn() => GD_IsInPit();

        [NotAvailable]
        protected override int GD_Position() => 1;

        [NotAvailable]
        protected override double GD_RoadTemperature() => 0;

        protected override double GD_Rpms() => NewData.Raw.RPM;

        [NotAvailable]
        protected override TimeSpan GD_SessionTimeLeft() => TimeSpan.Zero;

        [NotAvailable]
        protected override string GD_SessionTypeName() => "";

        /// <summary>
        /// Converts m/s to km/h: 10 m/s gives 36.
        /// </summary>
        protected override double GD_SpeedKmh() => NewData.Raw.Speed * 3.6;

        // Traction control
        protected override int GD_TCActive() => NewData.Raw.DashLights.HasFlag(DashLightFlags.DL_TC) ? 1 : 0;

        [NotAvailable]
        protected override int GD_TCLevel() => 0;

        protected override double GD_Throttle() => NewData.Raw.Throttle * 100;

        /// <summary>
        /// Race lap count from the latest IS_STA, or 0 before any status arrives.
        /// </summary>
        protected override int GD_TotalLaps() => (NewData.Raw.StatusData as IS_STA)?.RaceLaps ?? 0;

        protected override string GD_TrackConfig() => Tracks.GetValueOrDefault((NewData.Raw.StatusData as IS_STA)?.Track)?.Config;

        protected override string GD_TrackName() => Tracks.GetValueOrDefault((NewData.Raw.StatusData as IS_STA)?.Track)?.Name;

        protected override string GD_TrackId() => (NewData.Raw.StatusData as IS_STA)?.Track;

        protected override double GD_Turbo() => NewData.Raw.Turbo;

        [NotAvailable]
        protected override double GD_TyreDirtFrontLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtFrontRight() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtRearLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtRearRight() => 0;

        /// <summary>
        /// The wheel array is read with indexes 2 and 3 as front and 0 and 1 as rear; each value is
        /// that wheel's single air temperature.
        /// </summary>
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeft() => NewData.Raw.OutSim2.OSWheels[2].AirTemp;

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRight() => NewData.Raw.OutSim2.OSWheels[3].AirTemp;

        protected override double GD_TyreTemperatureRearLeft() => NewData.Raw.OutSim2.OSWheels[0].AirTemp;

        protected override double GD_TyreTemperatureRearRight() => NewData.Raw.OutSim2.OSWheels[1].AirTemp;

        [NotAvailable]
        protected override double GD_TyrePressureFrontLeft() => 0;

        [NotAvailable]
        protected override double GD_TyrePressureFrontRight() => 0;

        [NotAvailable]
        protected override double GD_TyrePressureRearLeft() => 0;

        [NotAvailable]
        protected override double GD_TyrePressureRearRight() => 0;

        /// <summary>
        /// Inner, middle and outer readings all repeat the one temperature reported for that wheel.
        /// </summary>
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftInner() => GD_TyreTemperatureFrontLeft();

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftMiddle() => GD_TyreTemperatureFrontLeft();

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftOuter() => GD_TyreTemperatureFrontLeft();

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightInner() => GD_TyreTemperatureFrontRight();

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightMiddle() => GD_TyreTemperatureFrontRight();

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightOuter() => GD_TyreTemperatureFrontRight();

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftInner() => GD_TyreTemperatureRearLeft();

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftMiddle() => GD_TyreTemperatureRearLeft();

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftOuter() => GD_TyreTemperatureRearLeft();

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightInner() => GD_TyreTemperatureRearRight();

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightMiddle() => GD_TyreTemperatureRearRight();

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightOuter() => GD_TyreTemperatureRearRight();

        [NotAvailable]
        protected override double GD_TyreWearFrontLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreWearFrontRight() => 0;

        [NotAvailable]
        protected override double GD_TyreWearRearLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreWearRearRight() => 0;

        [NotAvailable]
        protected override double GD_WaterTemperature() => NewData.Raw.EngTemp;

        /// <summary>
        /// Last IS_LAP of the viewed player, or null when there is no status yet or that player has
        /// not finished a lap.
        /// </summary>
        private IsInfos<IS_LAP> GetPlayerIsLap()
        {
            if (LastIsSta != null && LastIsLap.TryGetValue(LastIsSta.ViewPLID, out var info))
                return info;
            return null;
        }

        /// <summary>
        /// Returns null until the first OutGauge packet arrives. Otherwise it combines the latest
        /// OutGauge and OutSim packets with the InSim state captured at this moment, and stamps the
        /// snapshot with the local time, which the lap-time and suspension-velocity calculations
        /// use.
        /// </summary>
        protected override LFSData GetNewRawData()
        {
            if (datareader.LatestData == null)
            {
                return null;
            }

            var islap = GetPlayerIsLap();
            return new LFSData(datareader.LatestData, OutSim.LatestData) {
                LapData = islap?.Packet,
                LapDataReceivedAt = islap?.receivedAt,
                StatusData = LastIsSta,
                LastConnTime = lastconnectionTime,
                Spx = LastIsSpx,
                PacketTime = DateTime.Now
            };
        }

        /// <summary>
        /// Declares which feedback channels GD_FeedbackData and the acceleration and orientation
        /// overrides supply.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new FeedbackCapabilities
            {
                Brake = true,
                Gear = true,
                GearGrinding = false,
                WheelsRPS = false,
                WheelsSpeed = false,
                RPM = true,
                WheelsRumble = false,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSlip = true,
                YawPitchRoll = true,
                Coordinates = true,
                AngularVelocity = true,
                Sway = true,
            };
        }

        /// <summary>
        /// Angular velocity is always filled in. Wheel slip and suspension velocity need two
        /// samples and stay unset on the first one.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            var data = new FeedbackData
            {
                        AngularVelocityX = NewData.Raw.AngVel.X,
                        AngularVelocityY = NewData.Raw.AngVel.Y,
                        AngularVelocityZ = NewData.Raw.AngVel.Z,
                        DefaultMaxSpeed = 150d
                    };

            if(this.data.HasOldAndNewData())
            {
                for(int i = 0; i < 4; ++i)
                {
                    // (i + 2) % 4 maps outputs 0,1,2,3 to wheels 2,3,0,1, so the front wheels (2
                    // and 3, as in the tyre methods) come first.
                    data.WheelSlip[i] = NewData.Raw.OutSim2.OSWheels[(i + 2) % 4].SlipRatio;
                    // Deflection change divided by the time between the two snapshots: a change
                    // from 0.01 to 0.02 over 0.01 s gives 1 per second.
                    data.SuspensionVelocity[i] = (NewData.Raw.OutSim2.OSWheels[(i + 2) % 4].SuspDeflect - OldData.Raw.OutSim2.OSWheels[(i + 2) % 4].SuspDeflect) / (this.data.NewData.PacketTime - this.data.OldData.PacketTime).TotalSeconds;
                }
            }

            return data;
        }

        /// <summary>
        /// Rotates the world-frame X/Y acceleration into the car frame by the heading and negates
        /// it. At heading 0, sway is -Accel.X and surge (below) is -Accel.Y.
        /// </summary>
        protected override double? GD_AccelerationSway() => -(Math.Cos(NewData.Raw.Heading) * NewData.Raw.Accel.X + Math.Sin(NewData.Raw.Heading) * NewData.Raw.Accel.Y);

        /// <summary>
        /// Only roll is applied to the vertical component; pitch is not used.
        /// </summary>
        protected override double? GD_AccelerationHeave() => -Math.Cos(NewData.Raw.Roll) * NewData.Raw.Accel.Z;

        protected override double? GD_AccelerationSurge() => -(-Math.Sin(NewData.Raw.Heading) * NewData.Raw.Accel.X + Math.Cos(NewData.Raw.Heading) * NewData.Raw.Accel.Y);

        protected override double GD_OrientationPitch() => GeometryUtilities.RadianToDegree(NewData.Raw.Pitch);

        protected override double GD_OrientationRoll() => GeometryUtilities.RadianToDegree(NewData.Raw.Roll);

        /// <summary>
        /// Yaw is negated, in line with the sign flips in GD_CarCoordinates.
        /// </summary>
        protected override double GD_OrientationYaw() => -GeometryUtilities.RadianToDegree(NewData.Raw.Heading);

        protected override bool IsGamePaused() => false;

        protected override bool IsGameRunning() => CheckGameRunning();

        /// <summary>
        /// Ensures four wheels exist before parsing, so the wheel-indexed methods do not fail when
        /// no OutSim wheel data has been filled in.
        /// </summary>
        protected override void PreParseData()
        {
            if(NewData.Raw.OutSim2.OSWheels == null)
            {
                NewData.Raw.OutSim2.OSWheels = new OutSimWheel[4];
            }
        }

        #region Udp Forward
        /// <summary>
        /// The getter reads the existing OutGauge reader, so it needs the setter to have run first.
        /// </summary>
        public override int UDPPort
        {
            get => datareader.Port;
            // Recreates both readers, with OutGauge on the given port and OutSim on the next port
            // (30000 gives 30001). Each reader's forward targets are carried over to its
            // replacement.
            set
            {
                var targets = new List<System.Net.IPEndPoint>();
                if(datareader != null)
                {
                    datareader.Dispose();
                    targets = datareader.outGauge.ForwardTargets;
                }

                var outsimtargets = new List<System.Net.IPEndPoint>();
                if(OutSim != null)
                {
                    outsimtargets = OutSim.UDPForwardTargets;
                    OutSim.Dispose();
                }

                datareader = new OutGaugeDataReader(value);
                OutSim = new BinaryUDPReader<OutSimPack2>(value + 1);

                datareader.outGauge.ForwardTargets = targets;
                OutSim.UDPForwardTargets = outsimtargets;
            }
        }

        /// <summary>
        /// The getter returns the OutGauge targets only; the setter gives the same list to both
        /// readers.
        /// </summary>
        public override List<System.Net.IPEndPoint> UDPForwardTargets
        {
            get => datareader.outGauge.ForwardTargets;
            set {
                datareader.outGauge.ForwardTargets = value;
                OutSim.UDPForwardTargets = value;
            }
        }
        #endregion
        /// <summary>
        /// The game counts as running while the OutGauge reader runs. While it runs without InSim,
        /// a connection is tried at most once every 5 seconds, and only when no attempt is pending.
        /// </summary>
        private bool CheckGameRunning()
        {
            bool result = datareader.IsRunning;

            if (result && !insim.IsConnected)
            {
                if ((DateTime.Now - lastInsimAttempt).TotalSeconds > 5 && connectTask == null)
                {
                    lastInsimAttempt = DateTime.Now;
                    // Connects in the background so the polling thread is not blocked. The three
                    // IS_TINY requests ask the game to resend restart, time and player data, which
                    // the constructor's handlers then store.
                    connectTask = Task.Run(() =>
                        {
                            try
                            {
                                insim.Initialize(new InSimSettings
                                {
                                    Host = "127.0.0.1",
                                    Port = 29999,
                                    Admin = string.Empty,
                                    IName = "SimHub"
                                });
                                insim.Send(new IS_TINY() { ReqI = 1, SubT = TinyType.TINY_RST });
                                insim.Send(new IS_TINY() { ReqI = 1, SubT = TinyType.TINY_GTH });
                                insim.Send(new IS_TINY() { ReqI = 1, SubT = TinyType.TINY_NPL });
                            }
                            catch { /* ignore */ }
                            finally
                            {
                                // Cleared in finally so that success and failure both allow the
                                // next attempt.
                                connectTask = null;
                            }
                        });
                }
            }

            if (result)
            {
                // Only the first running poll sets the time, which keeps the lap-time fallback
                // from restarting on every poll.
                if (lastconnectionTime == null)
                {
                    lastconnectionTime = DateTime.Now;
                }
            }
            else
            {
                // Cleared when the game stops, so the next start records a new connection time.
                lastconnectionTime = null;
            }
            return result;
        }
    }
}
