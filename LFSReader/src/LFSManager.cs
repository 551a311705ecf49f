/*
 * Turns the game's UDP telemetry and InSim event packets into the values the common game-manager
 * base class asks for. An OutGauge reader on the configured port and an OutSim reader on the next
 * port supply car telemetry, while an InSim connection, opened in the background once OutGauge
 * reports the game running, fills per-player caches of lap, split, new-player and state packets.
 * GetNewRawData merges the latest packets and that cached InSim state into one LFSData sample, and
 * the GD_ overrides read from that sample. Many overrides return fixed values for data the game
 * does not send.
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
using System.Net;
using System.Threading.Tasks;

namespace LFSReader
{
    [GameInstallManager(typeof(LFSManagerInstaller))]
    public class LFSManager : GameManagerBase<LFSData, OutGaugeDataReader>, IUDPGame
    {
        /// <summary>
        /// Reassigning the port rebuilds both UDP readers and keeps their forward targets. The
        /// OutGauge reader listens on the given port and the OutSim reader on the next one, so
        /// 30000 gives OutGauge 30000 and OutSim 30001.
        /// </summary>
        public override int UDPPort
        {
            get => datareader.Port;
            set
            {
                // Starts empty so a first assignment, with no earlier reader, still hands the new
                // reader a list.
                List<IPEndPoint> targets = [];
                if (datareader != null)
                {
                    datareader.Dispose();
                    targets = datareader.outGauge.ForwardTargets;
                }
                var targets2 = new List<IPEndPoint>();
                if (OutSim != null)
                {
                    targets2 = OutSim.UDPForwardTargets;
                    OutSim.Dispose();
                }
                // The old readers are disposed above before the new ones bind, so the same port
                // can be reopened.
                datareader = new OutGaugeDataReader(value);
                OutSim = new BinaryUDPReader<OutSimPack2>(value + 1);
                // Puts back the forward lists read from the old readers, so changing the port
                // doesn't drop any forwarding.
                datareader.outGauge.ForwardTargets = targets;
                OutSim.UDPForwardTargets = targets2;
            }
        }

        /// <summary>
        /// The getter reports only the OutGauge list, but the setter gives the same list instance
        /// to both readers.
        /// </summary>
        public override List<IPEndPoint> UDPForwardTargets
        {
            get => datareader.outGauge.ForwardTargets;
            set
            {
                datareader.outGauge.ForwardTargets = value;
                OutSim.UDPForwardTargets = value;
            } }

        /// <summary>
        /// Receives OutSimPack2 packets on the UDP port one above the OutGauge port; its latest
        /// packet feeds the OutSim2 part of each sample.
        /// </summary>
        private BinaryUDPReader<OutSimPack2> OutSim { get; set; }

        /// <summary>
        /// Builds a separate OutGauge reader on the given port; it is not stored, so the manager's
        /// own readers stay unchanged.
        /// </summary>
        public IDisposable GetNewReader(int port) => new OutGaugeDataReader(port);

        /// <summary>
        /// Created once in the constructor with its handlers bound, but only connected later, from
        /// CheckGameRunning.
        /// </summary>
        private InSim insim;

        /// <summary>
        /// Handlers are bound before any connection is made, so packets that arrive right after
        /// Initialize already reach the caches below.
        /// </summary>
        public LFSManager()
        {
            insim = new InSim();

            insim.Bind<IS_LAP>((insim, packet) =>
            {
                // Keyed by player id, so each player keeps only their newest lap packet; the local
                // receive time becomes the start of the current lap in GD_CurrentLapTime.
                LastIsLap[packet.PLID] = new IsInfos<IS_LAP>() { Packet = packet, receivedAt = DateTime.Now };
                // Clears the split cache because splits from the lap just finished must not feed
                // the next lap's timing.
                LastIsSpx.Clear();
            });
            insim.Bind<IS_SPX>((insim, packet) =>
            {
                // Only splits of the player currently being viewed are kept, and none before a
                // state packet has given the view id; they are keyed by split number, so a repeat
                // of the same split overwrites it.
                if (LastIsSta != null && packet.PLID == LastIsSta.ViewPLID)
                {
                    LastIsSpx[packet.Split] = new IsInfos<IS_SPX>() { Packet = packet, receivedAt = DateTime.Now };
                }
            });
            insim.Bind<IS_STA>((insim, packet) =>
            {
                LastIsSta = packet;
            });
            insim.Bind<IS_FIN>((insim, packet) =>
            {
                // A finish restarts the fallback lap timer used when neither a lap nor a split
                // packet is available.
                lastconnectionTime = DateTime.Now;
            });
            insim.Bind<IS_NPL>((insim, packet) =>
            {
                // Stores the newest join packet per player id; GD_CarModel reads the car name from
                // it.
                LastIsNpl[packet.PLID] = new IsInfos<IS_NPL>() { Packet = packet, receivedAt = DateTime.Now };
            });
            // A restart invalidates every cached lap, split and player packet and resets the
            // fallback lap timer.
            insim.Bind<IS_RST>((insim, packet) =>
            {
                LastIsRst = packet;
                LastIsLap.Clear();
                LastIsSpx.Clear();
                LastIsNpl.Clear();
                lastconnectionTime = DateTime.Now;
            });
            // Builds the lookup by track code that the track length, name and config overrides
            // use; ToDictionary throws if two tracks share a code.
            Tracks = LFSTrackInfo.GetTracks().ToDictionary(i => i.Code);

        }

        /// <summary>
        /// Set by each IS_STA packet and cleared by IsGameInRace when no OutGauge data has arrived;
        /// its ViewPLID chooses whose lap, split and car data are shown.
        /// </summary>
        public IS_STA LastIsSta { get; set; }
        public Dictionary<string, LFSTrackInfo> Tracks { get; }
        public IS_RST LastIsRst { get; private set; }
        /// <summary>
        /// These caches are written by the InSim handlers and read while building samples; IS_RST
        /// empties all three.
        /// </summary>
        public Dictionary<int, IsInfos<IS_LAP>> LastIsLap { get; } = [];
        public Dictionary<int, IsInfos<IS_SPX>> LastIsSpx { get; } = [];
        public Dictionary<int, IsInfos<IS_NPL>> LastIsNpl { get; } = [];

        /// <summary>
        /// Gives 0 when the track code isn't in Tracks.
        /// </summary>
        protected override double GD_TrackLength()
        {
            return Tracks.GetValueOrDefault(NewData.Raw.StatusData?.Track)?.Length ?? 0;
        }

        /// <summary>
        /// Divides the OutSim indexed distance by the track length, so a 3000 length with
        /// IndexedDistance 1500 gives 0.5. It gives -1 when the length is unknown or zero, which
        /// also keeps the division from running with a zero divisor.
        /// </summary>
        protected override double GD_TrackPositionPercent()
        {
            var length = Tracks.GetValueOrDefault(NewData.Raw.StatusData?.Track)?.Length ?? 0;
            if (length > 0)
                return NewData.Raw.OutSim2.IndexedDistance / length;
            else
                return -1;
        }

        /// <summary>
        /// Disposes only the two UDP readers; the InSim connection is left as it is.
        /// </summary>
        public override void Exit()
        {
            datareader?.Dispose();
            OutSim?.Dispose();
        }

        public override LFSData GetDataSample()
        {
            LFSData d = new LFSData();
            // A sample needs a four-wheel array because the tyre and feedback overrides index
            // wheels 0 to 3.
            d.OutSim2 = new OutSimPack2() { OSMain = new OutSimMain(), OSInputs = new OutSimInputs(), OSWheels = new OutSimWheel[4] };
            return d;
        }

        /// <summary>
        /// Maps the raw gear number to a label: 0 gives "R", 1 gives "N", and 2 upward shift down
        /// by one, so 2 gives "1" and 7 gives "6".
        /// </summary>
        public string GetGear(int gear)
        {
            if (gear == 0)
                return "R";
            else if (gear == 1)
                return "N";
            else
                return (gear - 1).ToString();
        }

        /// <summary>
        /// Counts as in race once the OutGauge reader holds any packet. When it holds none, the
        /// cached state packet is dropped so a later session doesn't use an old view id.
        /// </summary>
        public override bool IsGameInRace()
        {
            var iing = datareader.LatestData != null;
            if (!iing)
                this.LastIsSta = null;
            return iing;
        }

        #region Indicator Data
        [NotAvailable]
        public override bool? GD_PushToPassActive()
        {
            return null;
        }

        /// <summary>
        /// Reports the OutSim handbrake input scaled by 100, so an input of 0.5 gives 50.
        /// </summary>
        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return NewData.Raw.OutSim2.OSInputs.Handbrake * 100;
        }

        public override int GD_TurnIndicatorLeft()
        {
            // SIGNAL_ANY lights both indicators, so it counts for the left and the right side.
            return NewData.Raw.ShowLights.HasFlag(DashLightFlags.SIGNAL_L) || NewData.Raw.ShowLights.HasFlag(DashLightFlags.SIGNAL_ANY) ? 1 : 0;
        }

        public override int GD_TurnIndicatorRight()
        {
            return NewData.Raw.ShowLights.HasFlag(DashLightFlags.SIGNAL_R) || NewData.Raw.ShowLights.HasFlag(DashLightFlags.SIGNAL_ANY) ? 1 : 0;
        }

        protected override int GD_ABSActive()
        {
            return NewData.Raw.ShowLights.HasFlag(DashLightFlags.ABS) ? 1 : 0;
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

        [NotAvailable]
        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Brake, clutch, throttle and fuel are scaled by 100, so a raw 0.25 gives 25.
        /// </summary>
        protected override double GD_Brake()
        {
            return NewData.Raw.Brake * 100;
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
        protected override  double GD_BrakeTemperatureFrontRight()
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
        /// <summary>
        /// Returns X, Z, Y with the first two negated and each divided by 65536, so a raw X of
        /// 131072 gives -2 as the first coordinate.
        /// </summary>
        protected override double[] GD_CarCoordinates()
        {
            return [-NewData.Raw.Pos.X / (65536d), -NewData.Raw.Pos.Z / (65536d), NewData.Raw.Pos.Y / (65536d)];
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
        /// Picks the car name in three steps: the only known player's car when exactly one join
        /// packet is cached, else the viewed player's car, else the car field of the OutGauge
        /// packet.
        /// </summary>
        protected override string GD_CarModel()
        {
            if (LastIsNpl.Count == 1)
                return LastIsNpl.First().Value.Packet.CName;
            if (LastIsSta != null && LastIsNpl.TryGetValue(LastIsSta.ViewPLID, out var v))
                return v.Packet.CName;
            return NewData.Raw.Car;
        }

        protected override double GD_Clutch()
        {
            return NewData.Raw.Clutch * 100;
        }

        /// <summary>
        /// Reads LapsDone from the viewed player's last lap packet and gives 0 when none is cached.
        /// </summary>
        [NotAvailable]
        protected override int GD_CompletedLaps()
        {
            return NewData.Raw.LapData?.LapsDone ?? 0;
        }

        /// <summary>
        /// Works out the running lap time from the best data available. With a lap packet it is the
        /// time since that packet arrived. Otherwise it is the last cached split's STime plus the
        /// time since that split arrived, so a 30 s split received 5 s ago gives 35 s. Otherwise it
        /// is the time since lastconnectionTime, which connect, finish and restart reset. With none
        /// of these it is zero.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime()
        {
            if (NewData.Raw.LapDataReceivedAt != null)
                return NewData.Raw.PacketTime - (DateTime)NewData.Raw.LapDataReceivedAt;
            if (NewData.Raw.Spx.Any())
                return NewData.Raw.PacketTime - NewData.Raw.Spx.Last().Value.receivedAt + NewData.Raw.Spx.Last().Value.Packet.STime;
            // This branch measures against DateTime.Now instead of the sample's PacketTime, as the
            // first two branches do.
            if (NewData.Raw.LastConnTime.HasValue)
                return DateTime.Now - NewData.Raw.LastConnTime.Value;
            return TimeSpan.Zero;
        }

        [NotAvailable]
        protected override int GD_CurrentSectorIndex()
        {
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
        protected override int GD_Flag_Green()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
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

        protected override double GD_Fuel()
        {
            return NewData.Raw.Fuel * 100;
        }
        protected override string GD_Gear()
        {
            return GetGear(NewData.Raw.Gear);
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        /// <summary>
        /// In pit and in pit lane both come only from the pit-speed dash light, so they always
        /// agree.
        /// </summary>
        protected override int GD_IsInPit()
        {
            return NewData.Raw.ShowLights.HasFlag(DashLightFlags.PITSPEED) ? 1 : 0;
        }

        protected override int GD_IsInPitLane()
        {
            return NewData.Raw.ShowLights.HasFlag(DashLightFlags.PITSPEED) ? 1 : 0;
        }

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        /// <summary>
        /// Returns 0 because no gear count is taken from the data.
        /// </summary>
        protected override int GD_MaxGears()
        {
            return 0;
        }

        /// <summary>
        /// Zero until a lap packet for the viewed player has been cached.
        /// </summary>
        protected override TimeSpan GD_LastLapTime()
        {
            return NewData.Raw.LapData?.LTime ?? TimeSpan.Zero;
        }

        /// <summary>
        /// 100 matches the fuel scale of GD_Fuel, so a raw fuel of 0.42 reads as 42 of 100.
        /// </summary>
        protected override double GD_MaxFuel()
        {
            return 100;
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

        /// <summary>
        /// Scales the raw oil pressure by 14.5038, so a raw 2 gives about 29.0.
        /// </summary>
        protected override double GD_OilPressure()
        {
            return NewData.Raw.OilPressure * 14.5038;
        }

        protected override double GD_OilTemperature()
        {
            return NewData.Raw.OilTemp;
        }

        /// <summary>
        /// Follows GD_IsInPit, so it also comes from the pit-speed light.
        /// </summary>
        protected override int GD_PitLimiterOn()
        {
            return GD_IsInPit();
        }

        /// <summary>
        /// Always reports position 1.
        /// </summary>
        [NotAvailable]
        protected override int GD_Position()
        {
            return 1;
        }

        [NotAvailable]
        protected override double GD_RoadTemperature()
        {
            return 0;
        }
        protected override double GD_Rpms()
        {
            return NewData.Raw.RPM;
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

        /// <summary>
        /// Multiplies the raw speed by 3.6, so a raw 10 gives 36.
        /// </summary>
        protected override double GD_SpeedKmh()
        {
            return NewData.Raw.Speed * 3.6;
        }

        protected override int GD_TCActive()
        {
            return NewData.Raw.ShowLights.HasFlag(DashLightFlags.TC) ? 1 : 0;
        }

        [NotAvailable]
        protected override int GD_TCLevel()
        {
            return 0;
        }

        protected override double GD_Throttle()
        {
            return NewData.Raw.Throttle * 100;
        }

        /// <summary>
        /// Reads the race lap count from the last state packet and gives 0 before any has arrived.
        /// </summary>
        protected override int GD_TotalLaps()
        {
            return NewData.Raw.StatusData == null ? 0 : NewData.Raw.StatusData.RaceLaps;
        }

        /// <summary>
        /// Name and config come from the Tracks entry for the state packet's track code and are
        /// null when that code isn't listed.
        /// </summary>
        protected override string GD_TrackConfig()
        {
            return Tracks.GetValueOrDefault(NewData.Raw.StatusData?.Track)?.Config;
        }

        protected override string GD_TrackName()
        {
            return Tracks.GetValueOrDefault(NewData.Raw.StatusData?.Track)?.Name;
        }

        protected override string GD_TrackId()
        {
            return NewData.Raw.StatusData?.Track;
        }

        protected override double GD_Turbo()
        {
            return NewData.Raw.Turbo;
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
        protected override double GD_TyreTemperatureFrontLeft()
        {
            // Each tyre temperature uses that wheel's AirTemp; OutSim sends the rear wheels first:
            // index 0 rear left, 1 rear right, 2 front left, 3 front right.
            return NewData.Raw.OutSim2.OSWheels[2].AirTemp;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRight()
        {
            return NewData.Raw.OutSim2.OSWheels[3].AirTemp;
        }

        /// <summary>
        /// These read the rear wheels at OutSim indexes 0 and 1, in the order given in
        /// GD_TyreTemperatureFrontLeft.
        /// </summary>
        protected override double GD_TyreTemperatureRearLeft()
        {
            return NewData.Raw.OutSim2.OSWheels[0].AirTemp;
        }

        protected override double GD_TyreTemperatureRearRight()
        {
            return NewData.Raw.OutSim2.OSWheels[1].AirTemp;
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

        /// <summary>
        /// Inner, middle and outer readings for a tyre all return that wheel's single temperature,
        /// so the three are always equal.
        /// </summary>
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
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
        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.EngTemp;
        }

        #endregion
        /// <summary>
        /// Looks up the lap packet of the viewed player; it is null before any state packet or when
        /// that player hasn't finished a lap since the last restart.
        /// </summary>
        private IsInfos<IS_LAP> GetPlayerIsLap()
        {
            if (LastIsSta != null && LastIsLap.TryGetValue(LastIsSta.ViewPLID, out var isLap))
                return isLap;
            return null;
        }

        /// <summary>
        /// Returns null until the OutGauge reader has a packet. After that, each sample pairs the
        /// newest OutGauge and OutSim packets with the cached InSim state.
        /// </summary>
        protected override LFSData GetNewRawData()
        {
            if (datareader.LatestData == null)
                return null;
            var lap = GetPlayerIsLap();
            return new LFSData(datareader.LatestData, OutSim.LatestData)
            {
                LapData = lap?.Packet,
                LapDataReceivedAt = lap?.receivedAt,
                StatusData = LastIsSta,
                LastConnTime = lastconnectionTime,
                Spx = LastIsSpx,
                PacketTime=DateTime.Now,
            };
        }

        /// <summary>
        /// Declares which feedback channels this manager fills; the true entries match the values
        /// set in GD_FeedbackData and the acceleration and orientation overrides.
        /// </summary>
        override protected FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities()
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
                Yaw = true,
                Pitch = true,
                Roll = true,
                Coordinates = true,
                Sway= true,
                Surge = true,
                Heave = true,
                GroundSpeed = true,
                LocalVelocity = true,
            };
        }

        /// <summary>
        /// Combines the three world velocity components into one speed and multiplies it by 3.6, so
        /// a speed of 20 gives 72.
        /// </summary>
        protected override double? GD_GroundSpeedKmH()
        {
            return FeedbackData.ToSpeed(NewData.Raw.Vel.X, NewData.Raw.Vel.Y, NewData.Raw.Vel.Z) * 3.6;
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // Rotates the world X/Y velocity by the heading into the car's frame. At heading 0,
            // localVx equals Vel.X and localVy equals Vel.Y. At heading π/2, localVx is Vel.Y and
            // localVy is -Vel.X. The vertical part is only scaled by cos(roll).
            var localVx = Math.Cos(NewData.Raw.Heading) * NewData.Raw.Vel.X + Math.Sin(NewData.Raw.Heading) * NewData.Raw.Vel.Y;
            var localVz = Math.Cos(NewData.Raw.Roll) * NewData.Raw.Vel.Z;
            var localVy = -Math.Sin(NewData.Raw.Heading) * NewData.Raw.Vel.X + Math.Cos(NewData.Raw.Heading) * NewData.Raw.Vel.Y;
            var SpeedData = new FeedbackData()
            {
                DefaultMaxSpeed = 150D,
                LocalVelocity = new LocalVelocity(localVy, localVx, localVz),
            };
            // Slip and suspension values are set only when both an old and a new sample exist,
            // since velocity needs two readings.
            if (data.HasOldAndNewData())
            {
                for (int i = 0; i < 4; i++)
                {
                    // The index (i + 2) % 4 reorders OutSim's rear-first wheels, so i = 0..3 reads
                    // wheels 2, 3, 0, 1: front left, front right, rear left, rear right.
                    SpeedData.WheelSlip[i] = NewData.Raw.OutSim2.OSWheels[(i + 2) % 4].SlipRatio;
                    // Two samples with the same PacketTime leave it at its default.
                    SpeedData.SuspensionVelocity[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : (NewData.Raw.OutSim2.OSWheels[(i + 2) % 4].SuspDeflect - OldData.Raw.OutSim2.OSWheels[(i + 2) % 4].SuspDeflect) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    // Velocity is the deflection change divided by the seconds between the two
                    // samples' PacketTimes, so 0.01 over 0.02 s gives 0.5. The equal-time check
                    // keeps the division from dividing by zero.
                    SpeedData.SuspensionVelocityMs[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : (NewData.Raw.OutSim2.OSWheels[(i + 2) % 4].SuspDeflect - OldData.Raw.OutSim2.OSWheels[(i + 2) % 4].SuspDeflect) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                }
            }
            return SpeedData;
        }

        /// <summary>
        /// Sway and surge use the same heading rotation as the local velocity, applied to
        /// acceleration and negated; heave is the vertical acceleration scaled by cos(roll) and
        /// negated.
        /// </summary>
        override protected double? GD_AccelerationSway()
        {
            return -(Math.Cos(NewData.Raw.Heading) * NewData.Raw.Accel.X + Math.Sin(NewData.Raw.Heading) * NewData.Raw.Accel.Y);
        }

        override protected double? GD_AccelerationHeave()
        {
            return -Math.Cos(NewData.Raw.Roll) * NewData.Raw.Accel.Z;
        }

        override protected double? GD_AccelerationSurge()
        {
            return -(-Math.Sin(NewData.Raw.Heading) * NewData.Raw.Accel.X + Math.Cos(NewData.Raw.Heading) * NewData.Raw.Accel.Y);
        }

        override protected double GD_OrientationPitch()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.Pitch);
        }

        override protected double GD_OrientationRoll()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.Roll);
        }

        /// <summary>
        /// The heading is turned to degrees and negated, so 0.5 rad gives about -28.6.
        /// </summary>
        override protected double GD_OrientationYaw()
        {
            return -GeometryUtilities.RadianToDegree(NewData.Raw.Heading);
        }


        protected override bool IsGamePaused()
        {
            return false;
        }

        protected override bool IsGameRunning()
        {
            return CheckGameRunning();
        }

        /// <summary>
        /// Ensures the wheel array exists before parsing, so the tyre and feedback overrides that
        /// index wheels 0 to 3 never read a null array.
        /// </summary>
        protected override void PreParseData()
        {
            if (NewData.Raw.OutSim2.OSWheels == null)
            {
                NewData.Raw.OutSim2.OSWheels = new OutSimWheel[4];
            }
        }

        /// <summary>
        /// Starts at DateTime.MinValue, so the first check after the game is seen running may
        /// connect at once.
        /// </summary>
        DateTime lastInsimAttempt;
        /// <summary>
        /// Non-null while a connection attempt runs in the background; it blocks a second, parallel
        /// attempt.
        /// </summary>
        Task connectTask;

        /// <summary>
        /// The game counts as running when the OutGauge reader says so. That result also drives the
        /// InSim connection and the fallback lap timer.
        /// </summary>
        bool CheckGameRunning()
        {
            var res = datareader.IsRunning;
            if (res && !insim.IsConnected)
            {

                // Tries again at most once every 5 seconds and only when no attempt is still
                // running, so a game without InSim open isn't polled on every update.
                if ((DateTime.Now - lastInsimAttempt).TotalSeconds > 5 && connectTask == null)
                {
                    // Runs on a background task so a slow or refused connection doesn't hold up
                    // the caller.
                    lastInsimAttempt = DateTime.Now; connectTask = Task.Run(() =>
                    {
                        try
                        {
                            insim.Initialize(new InSimSettings() { Host = "127.0.0.1", Port = 29999, Admin = string.Empty, IName = "SimHub" });
                            // After connecting, sends three IS_TINY requests with ReqI 1 so the
                            // handlers can fill their caches without waiting for new events.
                            insim.Send(new IS_TINY() { ReqI = 1, SubT = TinyType.AXC });
                            insim.Send(new IS_TINY() { ReqI = 1, SubT = TinyType.GTH });
                            insim.Send(new IS_TINY() { ReqI = 1, SubT = TinyType.NPL });
                        }
                        catch
                        {
                        }
                        finally
                        {
                            // Cleared in finally so that a failed attempt, whose exception is
                            // swallowed, still allows the next retry.
                            connectTask = null;
                        }
                    });
                }
            }
            // The fallback lap timer starts the first time the game is seen running and is cleared
            // when it stops, so the next start begins counting anew.
            if (res)
            {
                if (!lastconnectionTime.HasValue)
                {
                    lastconnectionTime = DateTime.Now;
                }
            }
            else
            {
                lastconnectionTime = null;
            }
            return res;
        }

        /// <summary>
        /// Start time for the last fallback lap timing. It is set here, on IS_FIN and on IS_RST,
        /// and is passed to each sample as LastConnTime.
        /// </summary>
        DateTime? lastconnectionTime;
    }

}
