/*
 * Reads ACC telemetry from two sources: shared memory and the game's UDP broadcasting feed. It
 * maps both onto the GD_ accessors of GameManagerBase. CheckGameRunning, called from
 * IsGameRunning, reads the static, graphics and physics blocks through datareader and copies the
 * UDP state (track data, session update, per-car updates) into LastData, which GetNewRawData hands
 * to the base class. PreParseData turns the per-car updates into ValidRealtimeCarUpdates, ranks
 * them into live positions and learns sector boundaries per track; GD_Opponents builds opponent
 * entries from that set. The UDP client exists only once UDPPort has been set, and the running,
 * race and pause checks report state to it and ask it to connect. In spectator mode several values
 * come from the broadcast feed instead of shared memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GameReaderCommon;
using System.Collections.Concurrent;

using System.Timers;
using System.IO.Pipes;
using System.IO.MemoryMappedFiles;
using GameReaderCommon.Feedback;
using ksBroadcastingNetwork;
using ksBroadcastingNetwork.Structs;
using ACSharedMemory.ACC.Reader;
using ACSharedMemory.Models;
using TaltaZa;
using TaltaZa.Extensions;


namespace ACSharedMemory
{
    [GameInstallManagerAttribute(typeof(ACCInstallManager))]
    public class ACCManager : GameManagerBase<ACC.Reader.ACCRawData, ACC.Reader.ACCSharedMemoryGroupReader>, IUDPGame, IGameManager, ICarManager
    {
        /// <summary>
        /// Set once in the constructor from LookupTable.For; callers invoke the function at each
        /// use, as CarNameLookup() in GD_CarModel does.
        /// </summary>
        public Func<LookupTable> CarNameLookup { get; }
        public Func<LookupTable> CarClassLookup { get; }
        /// <summary>
        /// Maps a broadcast car model type, as a string, to the car id that keys CarNameLookup and
        /// CarClassLookup; GD_Opponents chains the three.
        /// </summary>
        public Func<LookupTable> BroadcastToCarIdLookup { get; }
        /// <summary>
        /// Fixed to false in this class; being virtual, a subclass can turn it on, which makes the
        /// temperatures, time left, session name, track id and race state come from the broadcast
        /// feed.
        /// </summary>
        public virtual bool SpectatorMode { get; } = false;

        protected override double? GD_PitLimiterSpeed()
        {
            return 60;
        }

        protected override bool GD_IsLapValid()
        {
            return data.GameNewData.Raw.Graphics.IsValidLap();
        }

        protected override bool HasSessionReset()
        {
            // A reset is reported only when both the old and the new realtime session types are
            // present and differ. Clearing the entry dates and the valid set makes PreParseData
            // hold back all cars for about a second and then admit them again for the new session.
            var res = (data.GameOldData?.Raw?.Realtime?.SessionType != null && data.GameNewData?.Raw?.Realtime?.SessionType != null)
                && data.GameOldData.Raw.Realtime.SessionType != data.GameNewData.Raw.Realtime.SessionType;
            if (res)
            {
                RealtimeCarUpdatesCarEntryDate.Clear();
                ValidRealtimeCarUpdates.Clear();
            }

            return res;
        }

        /// <summary>
        /// Correction table keyed by car id; GD_BrakeBias falls back to the raw bias times 100 when
        /// the car has no entry.
        /// </summary>
        private GameReaderCommon.CorrectionLookupTable BrakeBiasCorrection { get; } = new GameReaderCommon.CorrectionLookupTable("LookupTables\\AssettoCorsaCompetizione.BrakeBiasCorrection.json");
        /// <summary>
        /// Learned sector start positions per track, replaced in the constructor by the saved file,
        /// extended in PreParseData and saved there and in Exit.
        /// </summary>
        ACCSectorGuess ACCSectorGuess = new ACCSectorGuess();

        public override bool? GD_PushToPassActive()
        {
            return base.NewData.Raw.Physics.P2PActivation > 0;
        }


        // UDP

        private ksBroadcastingNetwork.ACCUdpRemoteClient client;

        /// <summary>
        /// Serialises the AddOrUpdate in MessageHandler_OnRealtimeCarUpdate.
        /// </summary>
        private object carUpdatesLock = new object();

        /// <summary>
        /// Always throws; the broadcast connection is built through UDPPort instead.
        /// </summary>
        public IDisposable GetNewReader(int port) => throw new NotSupportedException();

        /// <summary>
        /// The getter gives 0 while no client exists. IsGameRunning, IsGameInRace, IsGamePaused and
        /// IsBroadcastAlive dereference client without a null check, so this property must be
        /// assigned before those run.
        /// </summary>
        public override int UDPPort
        {
            get
            {
                return client?.Port ?? 0;
            }
            set
            {
                // Each assignment disposes any previous client and builds a new one on the
                // loopback address at the given port, even when the port is unchanged; the other
                // constructor arguments are passed as they stand.
                if (client != null)
                {
                    client.Dispose();
                }
                client = new ksBroadcastingNetwork.ACCUdpRemoteClient(
                    "127.0.0.1",
                    value,
                    "SimHub",
                    "asd",
                    "",
                    16
                );
                // The handlers write TrackData, RealtimeData and RealtimeCarUpdates from the
                // client's callbacks; CheckGameRunning later copies them into LastData.
                client.MessageHandler.OnConnectionStateChanged += MessageHandler_OnConnectionStateChanged;
                client.MessageHandler.OnRealtimeCarUpdate += MessageHandler_OnRealtimeCarUpdate;
                client.MessageHandler.OnRealtimeUpdate += MessageHandler_OnRealtimeUpdate;
                client.MessageHandler.OnTrackDataUpdate += MessageHandler_OnTrackDataUpdate;
                client.MessageHandler.OnEntrylistUpdate += MessageHandler_OnEntrylistUpdate;
                client.MessageHandler.OnEntrylistReset += MessageHandler_OnEntrylistReset;

                client.MessageHandler.OnBroadcastingEvent += MessageHandler_OnBroadcastingEvent;
            }
        }

        private void MessageHandler_OnBroadcastingEvent(string sender, BroadcastingEvent evt)
        {

        }
        /// <summary>
        /// Prunes RealtimeCarUpdates down to the car indices present in the new entry list; cars
        /// listed but not yet updated are not added here. Example: entries hold indices 3 and 7
        /// while the dictionary holds 3, 5 and 7, so 5 is logged and removed. The enumeration runs
        /// over a ToList copy, so removing during the loop is allowed.
        /// </summary>
        private void MessageHandler_OnEntrylistReset(string sender, IReadOnlyList<ksBroadcastingNetwork.Structs.CarInfo> entries)
        {
            var rtu = RealtimeCarUpdates;
            if (rtu != null)
                lock (rtu)
                {
                    foreach (var entry in RealtimeCarUpdates.ToList())
                    {
                        if (!entries.Any(i => i.CarIndex == entry.Value.CarIndex))
                        {
                            SimHub.Logging.Current.Info($"Removing opponent entry : car index {entry.Value.CarIndex}");
                            RealtimeCarUpdate realtimeCarUpdate;
                            rtu.TryRemove(entry.Key, out realtimeCarUpdate);
                        }
                    }
                }
        }

        /// <summary>
        /// The single changed car is ignored: every entry list update is handled as a full reset
        /// against the whole list.
        /// </summary>
        private void MessageHandler_OnEntrylistUpdate(string sender, ksBroadcastingNetwork.Structs.CarInfo car, IReadOnlyList<ksBroadcastingNetwork.Structs.CarInfo> entries)
        {
            MessageHandler_OnEntrylistReset(sender, entries);
        }

        /// <summary>
        /// Snapshot built by CheckGameRunning and returned by GetNewRawData; null until the first
        /// successful read.
        /// </summary>
        public ACCRawData LastData { get; private set; }

        /// <summary>
        /// Replaced wholesale by each track update and set to null on disconnect; GD_TrackName then
        /// falls back to the static info.
        /// </summary>
        public TrackData TrackData { get; private set; }
        private void MessageHandler_OnTrackDataUpdate(string sender, TrackData trackUpdate)
        {
            TrackData = trackUpdate;
        }

        /// <summary>
        /// Latest session-wide update, used in spectator mode and as the fallback when shared
        /// memory reports a zero air or road temperature.
        /// </summary>
        public RealtimeUpdate RealtimeData { get; private set; }
        private void MessageHandler_OnRealtimeUpdate(string sender, RealtimeUpdate update)
        {
            RealtimeData = update;
        }



        /// <summary>
        /// Latest update per car index from the UDP feed; created on the first car update and set
        /// to null on disconnect.
        /// </summary>
        private ConcurrentDictionary<int, RealtimeCarUpdate> RealtimeCarUpdates { get; set; }
        /// <summary>
        /// The cars admitted by PreParseData; GD_Opponents uses the UDP path only while this is not
        /// null.
        /// </summary>
        private ConcurrentDictionary<int, RealtimeCarUpdate> ValidRealtimeCarUpdates { get; set; }
        /// <summary>
        /// First time PreParseData saw each car index; the newest of these dates drives the
        /// one-second admission wait.
        /// </summary>
        private ConcurrentDictionary<int, DateTime> RealtimeCarUpdatesCarEntryDate { get; set; } = new ConcurrentDictionary<int, DateTime>();
        private void MessageHandler_OnRealtimeCarUpdate(string sender, RealtimeCarUpdate carUpdate)
        {
            // The dictionary is created on demand, and each update replaces whatever was stored
            // for that car index.
            RealtimeCarUpdates ??= new ConcurrentDictionary<int, RealtimeCarUpdate>();
            lock (carUpdatesLock)
            {
                RealtimeCarUpdates.AddOrUpdate(carUpdate.CarIndex, k => carUpdate, (k, o) => carUpdate);
            }
        }

        /// <summary>
        /// The raw gear is offset by one: raw 0 gives "R", raw 1 gives "N", and raw 3 becomes 2 and
        /// gives "2".
        /// </summary>
        public static string GetGear(int gear)
        {
            gear--;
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

        protected override NewLapTrigger NewLapTrigger => (NewLapTrigger)20;

        /// <summary>
        /// Lengths keyed by lowercased track id, in the same units as TrackMeters; GD_TrackLength
        /// checks this table before falling back to the broadcast value.
        /// </summary>
        static Dictionary<string, double> trackLength = new Dictionary<string, double>
        {
            {"barcelona", 4655 },
            {"brands_hatch", 3908 },
            {"donington", 4020 },
            {"hungaroring", 4381 },
            {"imola", 4959 },
            {"kyalami", 4522 },
            {"laguna_seca", 3602 },
            {"misano", 4226 },
            {"monza", 5793 },
            {"mount_panorama", 6213 },
            {"nurburgring", 5137 },
            {"oulton_park", 4307 },
            {"paul_ricard", 5842 },
            {"silverstone", 5891 },
            {"snetterton", 4779 },
            {"spa", 7004 },
            {"suzuka", 5807 },
            {"zandvoort", 4252 },
            {"zolder", 4011 },
            {"valencia", 3946 },
            { "cota", 5412},
            { "indianapolis", 4103 },
            { "watkins_glen", 5409 },
            { "red_bull_ring", 4318},
            { "nurburgring_24h",25300 }
        };

        /// <summary>
        /// On a failed or lost connection all UDP-derived state is dropped. The next car update
        /// recreates RealtimeCarUpdates and the next PreParseData recreates the valid set; the
        /// entry dates are kept.
        /// </summary>
        private void MessageHandler_OnConnectionStateChanged(int connectionId, bool connectionSuccess, bool isReadonly, string error)
        {
            if (connectionSuccess)
            {
                SimHub.Logging.Current.Info($"ACC UDP broadcasting data connected (connectionId #{connectionId})");
            }
            else
            {
                SimHub.Logging.Current.Info($"ACC UDP broadcasting data disconnected {error} (connectionId #{connectionId})");
                TrackData = null;
                RealtimeData = null;
                RealtimeCarUpdates = null;
                ValidRealtimeCarUpdates = null;
            }

        }

        protected override int GD_MaxGears() => 0;

        /// <summary>
        /// Declares which channels GD_FeedbackData fills; the contextual argument does not change
        /// the result.
        /// </summary>
        protected override GameReaderCommon.Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual) => new GameReaderCommon.Feedback.FeedbackCapabilities
        {
            Brake = true,
            Gear = true,
            GearGrinding = false,
            RPM = true,
            WheelsRumble = true,
            WheelsOnKerbs = false,
            Speed = true,
            SuspensionVelocity = true,
            WheelsSlip = true,
            WheelsRPS = true,
            WheelsSpeed = false,
            Yaw = true,
            Pitch = true,
            Roll = true,
            YawPitchRollCalibrationRate = 99.0,
            TCActive = true,
            ABSActive = true,
            Sway = true,
            Surge = true,
            Heave = true,
            GroundSpeed = true,
            LocalVelocity = true,
            HasTrackLength = true,
            HasTrackProgression = true
        };
        protected override int GD_EngineIgnitionOn()
        {
            return (base.NewData.Raw.Physics.ignitionOn > 0) ? 1 : 0;
        }

        protected override int GD_EngineStarted()
        {
            return (base.NewData.Raw.Physics.isEngineRunning > 0) ? 1 : 0;
        }

        /// <summary>
        /// AccG is in g, so each axis is scaled by standard gravity to m/s²: index 0 is sway, 1 is
        /// heave and 2 is surge, with surge's sign flipped.
        /// </summary>
        protected override double? GD_AccelerationSway()
        {
            return base.NewData.Raw.Physics.AccG[0] * 9.80665;
        }

        protected override double? GD_AccelerationHeave()
        {
            return base.NewData.Raw.Physics.AccG[1] * 9.80665;
        }

        protected override double? GD_AccelerationSurge()
        {
            return base.NewData.Raw.Physics.AccG[2] * 9.80665 * -1;
        }

        /// <summary>
        /// The speed from the three velocity components is multiplied by 3.6, the m/s to km/h
        /// factor.
        /// </summary>
        protected override double? GD_GroundSpeedKmH()
        {
            return FeedbackData.ToSpeed(
                base.NewData.Raw.Physics.Velocity[0],
                base.NewData.Raw.Physics.Velocity[1],
                base.NewData.Raw.Physics.Velocity[2]
            ) * 3.6;
        }

        /// <summary>
        /// Keeps samples across calls; it is fed once per GD_FeedbackData call while the game is
        /// running.
        /// </summary>
        private KerbDetector kerbDetector = new KerbDetector();

        /// <summary>
        /// Needs both old and new game data. When either is missing, the result carries only
        /// DefaultMaxSpeed and every other channel keeps its default.
        /// </summary>
        protected override GameReaderCommon.Feedback.FeedbackData GD_FeedbackData()
        {
            var running = data.GameRunning && data.GameOldData != null;
            var d = new GameReaderCommon.Feedback.FeedbackData
            {
                DefaultMaxSpeed = 150.0
            };

            if (running)
            {
                // The raw z axis becomes the first component, and raw x and y become the second
                // and third with their signs flipped.
                d.LocalVelocity = new LocalVelocity(
                    base.NewData.Raw.Physics.LocalVelocity[2],
                    -base.NewData.Raw.Physics.LocalVelocity[0],
                    -base.NewData.Raw.Physics.LocalVelocity[1]
                );
                // Guesses the speed limiter from a sudden full lift: speed between 10 and 100
                // km/h, the previous frame's throttle above 20 and the current throttle exactly 0,
                // for example 60 km/h with throttle going from 35 to 0.
                if (data.NewData.SpeedKmh > 10 && data.NewData.SpeedKmh < 100 && data.OldData.Throttle > 20 && data.NewData.Throttle == 0)
                {
                    d.SpeedLimiterActive = true;
                }

                // When the physics PacketId has not changed, no new sample arrived, so the
                // previous frame's suspension velocities are reused instead of dropping to zero.
                // Otherwise velocity is the travel difference divided by the elapsed packet time;
                // for example, 0.050 to 0.052 over 0.01 s gives 0.2 per second. It is 0 when both
                // packet times are equal, which avoids dividing by zero.
                for (int i = 0; i < 4; i++)
                {
                    if (data.GameNewData.Raw.Physics.PacketId == data.GameOldData.Raw.Physics.PacketId)
                    {
                        if (data.OldData?.FeedbackData != null)
                        {
                            d.SuspensionVelocity[i] = data.OldData.FeedbackData.SuspensionVelocity[i];
                            d.SuspensionVelocityMs[i] = data.OldData.FeedbackData.SuspensionVelocityMs[i];
                            continue;
                        }

                    }
                    d.SuspensionVelocity[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : (data.GameNewData.Raw.Physics.SuspensionTravel[i] - data.GameOldData.Raw.Physics.SuspensionTravel[i]) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    d.SuspensionVelocityMs[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : (data.GameNewData.Raw.Physics.SuspensionTravel[i] - data.GameOldData.Raw.Physics.SuspensionTravel[i]) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                }
                for (int i = 0; i < 4; i++)
                {
                    d.WheelSlip[i] = data.GameNewData.Raw.Physics.WheelSlip[i];
                }

                for (int i = 0; i < 4; i++)
                {
                    // Angular speed in rad/s divided by 2π gives revolutions per second, so 62.83
                    // rad/s becomes 10.
                    d.WheelRPS[i] = data.GameNewData.Raw.Physics.WheelAngularSpeed[i] / (2 * Math.PI);
                }

                // Any kerb vibration above 0.001 refreshes lastKerbTrigger, and all four wheels
                // then report rumble for 60 ms after the last trigger.
                for (int i = 0; i < 4; i++)
                {
                    if (Math.Abs(data.GameNewData.Raw.Physics.kerbVibration) > 0.001)
                    {
                        lastKerbTrigger = DateTime.UtcNow;
                    }
                    var kerbRumbleActive = (DateTime.UtcNow - lastKerbTrigger).TotalMilliseconds < 60;
                    d.WheelRumble[i] = kerbRumbleActive ? 1 : 0;

                }
                // Analysis runs only above 1 km/h because both results are divided by speed. Each
                // result x becomes x / speed / 10 × 1000, which is x × 100 / speed. Example:
                // amplitude 0.9 at 120 km/h gives 0.75, which is above 0.6 and above 40 km/h, so 1
                // is added and the clamp keeps rumble within 0 to 1.
                kerbDetector.AddSample(d);
                for (int i = 0; i < 4; i++)
                {
                    if (GD_SpeedKmh() > 1)
                    {
                        var res = kerbDetector.Analyse(i);
                        d.directionchanges[i] = (res.DirectionChanges / GD_SpeedKmh()) / 10 * 1000;
                        d.overallamplitude[i] = (res.OverallAmplitude / GD_SpeedKmh()) / 10 * 1000;

                        d.WheelRumble[i] += d.overallamplitude[i] > 0.6 && GD_SpeedKmh() > 40 ? 1 : 0;
                        d.WheelRumble[i] = d.WheelRumble[i].Clamp(0, 1);
                    }
                }
            }
            return d;
        }

        /// <summary>
        /// Starts at DateTime.MinValue, so kerb rumble is off until the first vibration is seen.
        /// </summary>
        private DateTime lastKerbTrigger;

        /// <summary>
        /// The sector guesses fall back to an empty instance when the saved file yields null.
        /// </summary>
        public ACCManager()
        {
            datareader = new ACC.Reader.ACCSharedMemoryGroupReader();
            ACCSectorGuess = JsonExtensions.FromJsonFileWithVersionning<ACCSectorGuess>($"PluginsData\\AssettoCorsaCompetizione\\SectorsDefinitions.json") ?? new ACCSectorGuess();
            CarNameLookup = GameReaderCommon.LookupTable.For(this, "CarNames", false);
            CarClassLookup = GameReaderCommon.LookupTable.For(this, "CarClasses", false);
            BroadcastToCarIdLookup = GameReaderCommon.LookupTable.For(this, "BroadcastIdToCarId", false);
        }

        /// <summary>
        /// Always false, so menu detection is left to the running and race checks.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return false;
        }

        private bool IsRace => NewData.Raw.Graphics.Session == ACSharedMemory.ACC.MMFModels.AC_SESSION_TYPE.AC_RACE;

        /// <summary>
        /// Decodes the bytes as UTF-8, trims trailing nulls and whitespace, then cuts at the first
        /// null left inside. Example: "Abc\0xy\0\0" becomes "Abc\0xy" after the trims and "Abc"
        /// after the cut.
        /// </summary>
        public static string getNameFromBytes(byte[] name)
        {

            char[] charArray = Encoding.UTF8.GetString(name).TrimEnd('\0').Trim().ToCharArray();
            var res = new string(charArray).Trim();
            int nameEnd = res.IndexOf('\0');
            if (nameEnd >= 0) res = res.Substring(0, nameEnd);
            return res;

        }

        /// <summary>
        /// Disconnects and disposes the UDP client if one exists, disposes the shared-memory
        /// reader, and saves the learned sector positions.
        /// </summary>
        public override void Exit()
        {
            client?.Disconnect();
            client?.Dispose();
            datareader.Dispose();
            ACCSectorGuess.ToJsonFileWithVersionning($"PluginsData\\AssettoCorsaCompetizione\\SectorsDefinitions.json");
        }


        /// <summary>
        /// Reports the larger of two raw fields, each multiplied by 1000; the maximum does the same
        /// with the two static fields.
        /// </summary>
        protected override double GD_ERSStored() => Math.Max(base.NewData.Raw.Physics.KersCurrentKJ * 1000, (float)base.NewData.Raw.Physics.ErsPowerLevel * 1000);
        protected override double GD_ERSMax() => Math.Max(base.NewData.Raw.StaticInfo.KersMaxJ, base.NewData.Raw.StaticInfo.ErsMaxJ);

        /// <summary>
        /// The raw engine map is zero-based, so 0 is reported as map 1.
        /// </summary>
        protected override int? GD_EngineMap()
        {
            return base.NewData.Raw.Graphics.EngineMap + 1;
        }

        /// <summary>
        /// Fills fresh physics, graphics and static structs through SharedMemoryHelper; Realtime
        /// and Track are empty objects and Cars is left unset.
        /// </summary>
        public override ACC.Reader.ACCRawData GetDataSample()
        {
            ACC.MMFModels.Physics physicsMap = new ACC.MMFModels.Physics();
            SharedMemoryHelper.FillSharedMemory(ref physicsMap);

            ACC.MMFModels.Graphics graph = new ACC.MMFModels.Graphics();
            SharedMemoryHelper.FillSharedMemory(ref graph);

            ACC.MMFModels.StaticInfo stat = new ACC.MMFModels.StaticInfo();
            SharedMemoryHelper.FillSharedMemory(ref stat);


            var data = new ACC.Reader.ACCRawData
            {
                Realtime = new RealtimeUpdate(),
                Track = new TrackData(),
                Graphics = graph,
                Physics = physicsMap,
                StaticInfo = stat
            };

            return data;
        }

        /// <summary>
        /// Alive while the client received data within the last 5 seconds; this is the in-race test
        /// in spectator mode.
        /// </summary>
        private bool IsBroadcastAlive()
        {
            return (DateTime.UtcNow - client.LastDataReceived).TotalSeconds < 5;
        }

        /// <summary>
        /// Outside spectator mode the car is in race while the status is live or paused and the
        /// current lap time is below the 214748300 threshold used elsewhere to mark no time. The
        /// result is also passed to client.SetStatus.
        /// </summary>
        public override bool IsGameInRace()
        {
            if (SpectatorMode)
            {
                return IsBroadcastAlive();
            }

            var inrace = (base.NewData.Raw.Graphics.Status == ACSharedMemory.ACC.MMFModels.AC_STATUS.AC_LIVE
                || base.NewData.Raw.Graphics.Status == ACSharedMemory.ACC.MMFModels.AC_STATUS.AC_PAUSE)
                && data.GameNewData.Raw.Graphics.iCurrentTime < 214748300;

            client.SetStatus(inrace);

            return inrace;
        }

        protected override int GD_ABSActive()
        {
            return base.NewData.Raw.Physics.Abs > 0f ? 1 : 0;
        }

        [NotAvailable] protected override int GD_ABSLevel() => base.NewData.Raw.Graphics.ABS;

        /// <summary>
        /// A raw air temperature of exactly 0 is treated as missing, and the broadcast ambient
        /// temperature is used instead, or 0 when there is no broadcast data.
        /// </summary>
        protected override double GD_AirTemperature()
        {
            if (SpectatorMode)
            {
                return RealtimeData?.AmbientTemp ?? 0;
            }

            float airTemp = base.NewData.Raw.Physics.AirTemp;
            if (airTemp == 0f)
            {
                airTemp = RealtimeData?.AmbientTemp ?? 0;
            }
            return (double)airTemp;
        }

        [NotAvailable] protected override TimeSpan? GD_AllTimeBest() => null;



        /// <summary>
        /// Values at or above 214748300 are treated as no lap and reported as zero; the current and
        /// last lap times use the same rule.
        /// </summary>
        protected override TimeSpan GD_BestLapTime()
        {
            return base.TimeSpanFromMilliseconds((data.GameNewData.Raw.Graphics.iBestTime >= 214748300) ? 0 : data.GameNewData.Raw.Graphics.iBestTime);
        }

        protected override double GD_Brake()
        {
            return data.GameNewData.Raw.Physics.Brake * 100f;
        }


        protected override double? GD_BrakeBias()
        {
            return BrakeBiasCorrection.GetValueOrDefault(GD_CarId(), base.NewData.Raw.Physics.BrakeBias * 100f);
        }

        protected override double GD_BrakeTemperatureFrontLeft()
        {
            return base.NewData.Raw.Physics.BrakeTemp[0];
        }

        protected override double GD_BrakeTemperatureFrontRight()
        {
            return base.NewData.Raw.Physics.BrakeTemp[1];
        }

        protected override double GD_BrakeTemperatureRearLeft()
        {
            return base.NewData.Raw.Physics.BrakeTemp[2];
        }

        protected override double GD_BrakeTemperatureRearRight()
        {
            return base.NewData.Raw.Physics.BrakeTemp[3];
        }

        /// <summary>
        /// Finds the player's slot in CarIDs. An absent player is pushed to an index past the
        /// coordinate array so the method returns null instead of throwing. Example: CarIDs [4, 9,
        /// 2] with PlayerCarID 9 selects slot 1.
        /// </summary>
        protected override double[] GD_CarCoordinates()
        {
            var index = Array.IndexOf(data.GameNewData.Raw.Graphics.CarIDs, data.GameNewData.Raw.Graphics.PlayerCarID);
            if (index == -1)
            {
                index = 999999;
            }
            if (index >= data.GameNewData.Raw.Graphics.CarCoordinates.Length)
            {
                return null;
            }
            return data.GameNewData.Raw.Graphics.CarCoordinates[index].Coordinates().Select(i => (double)i).ToArray();
        }

        protected override double GD_CarDamage1()
        {
            return data.GameNewData.Raw.Physics.CarDamage[0];
        }

        protected override double GD_CarDamage2()
        {
            return data.GameNewData.Raw.Physics.CarDamage[1];
        }

        protected override double GD_CarDamage3()
        {
            return data.GameNewData.Raw.Physics.CarDamage[2];
        }

        protected override double GD_CarDamage4()
        {
            return data.GameNewData.Raw.Physics.CarDamage[3];
        }

        protected override double GD_CarDamage5()
        {
            return data.GameNewData.Raw.Physics.CarDamage[4];
        }

        protected override string GD_CarModel()
        {
            return CarNameLookup().GetValueOrDefault(GD_CarId());
        }

        protected override string GD_CarId()
        {
            return base.NewData.Raw.StaticInfo.CarModel;
        }

        /// <summary>
        /// The raw clutch is inverted: raw 1 reports 0 and raw 0 reports 100.
        /// </summary>
        protected override double GD_Clutch()
        {
            return 100f - base.NewData.Raw.Physics.Clutch * 100f;
        }

        protected override int GD_CompletedLaps()
        {
            return data.GameNewData.Raw.Graphics.CompletedLaps;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            return base.TimeSpanFromMilliseconds((data.GameNewData.Raw.Graphics.iCurrentTime >= 214748300) ? 0 : data.GameNewData.Raw.Graphics.iCurrentTime);
        }

        /// <summary>
        /// The zero-based sector becomes 1 to 3, which LocalGlobalYellowFlag and PreParseData's
        /// sector handling rely on.
        /// </summary>
        protected override int GD_CurrentSectorIndex()
        {
            return base.NewData.Raw.Graphics.CurrentSectorIndex + 1;
        }

        /// <summary>
        /// For pitch and yaw the two negations cancel, giving the raw angle in degrees; roll keeps
        /// a single negation, so its sign is flipped.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
            return -GeometryUtilities.RadianToDegree(-base.NewData.Raw.Physics.Pitch);
        }

        protected override double GD_OrientationRoll()
        {
            return (double)GeometryUtilities.RadianToDegree(-base.NewData.Raw.Physics.Roll);
        }

        protected override double GD_OrientationYaw()
        {
            return -GeometryUtilities.RadianToDegree(-base.NewData.Raw.Physics.Heading);
        }

        protected override double? GD_DeltaToAllTimeBest()
        {
            return null;
        }
        protected override double? GD_DeltaToSessionBest()
        {
            // Converts the raw delta from milliseconds to seconds.
            return base.NewData.Raw.Graphics.iDeltaLapTime / 1000.0;
        }

        protected override int GD_DRSAvailable()
        {
            return base.NewData.Raw.Physics.DrsAvailable;
        }

        protected override int GD_DRSEnabled()
        {
            return (int)base.NewData.Raw.Physics.Drs;
        }

        [NotAvailable] protected override double GD_OilPressure() => 0;

        [NotAvailable] protected override double GD_OilTemperature() => 0;

        protected override double GD_WaterTemperature()
        {
            return base.NewData.Raw.Physics.waterTemperature;
        }
        [NotAvailable] protected override double GD_EngineTorque() => 0;

        protected override int GD_Flag_Black()
        {
            return base.NewData.Raw.Graphics.Flag == ACC.MMFModels.AC_FLAGS.ACC_BLACK_FLAG ? 1 : 0;
        }

        protected override int GD_Flag_Blue()
        {
            return base.NewData.Raw.Graphics.Flag == ACC.MMFModels.AC_FLAGS.ACC_BLUE_FLAG ? 1 : 0;
        }

        protected override int GD_Flag_Orange()
        {
            return base.NewData.Raw.Graphics.Flag == ACC.MMFModels.AC_FLAGS.ACC_ORANGE_FLAG ? 1 : 0;
        }

        /// <summary>
        /// Green also stays lit for 1000 ms after a yellow clears. The call to GD_Flag_Yellow here
        /// is what can record that clearing time.
        /// </summary>
        protected override int GD_Flag_Green()
        {
            return base.NewData.Raw.Graphics.Flag == ACC.MMFModels.AC_FLAGS.ACC_GREEN_FLAG || (GD_Flag_Yellow() == 0 && (DateTime.UtcNow - lastYellowOver).TotalMilliseconds < 1000) ? 1 : 0;
        }
        /// <summary>
        /// Set by GD_Flag_Yellow on the frame where the yellow goes from 1 to 0.
        /// </summary>
        private DateTime lastYellowOver;

        protected override int GD_Flag_Checkered()
        {
            return base.NewData.Raw.Graphics.Flag == ACC.MMFModels.AC_FLAGS.ACC_CHECKERED_FLAG || base.NewData.Raw.Graphics.globalChequered > 0 ? 1 : 0;
        }

        protected override int GD_Flag_White()
        {
            return base.NewData.Raw.Graphics.Flag == ACC.MMFModels.AC_FLAGS.ACC_WHITE_FLAG || base.NewData.Raw.Graphics.globalWhite > 0 ? 1 : 0;
        }

        /// <summary>
        /// Yellow comes from the car's own flag or from a global yellow in the current sector. A
        /// fall from the previous frame's 1 to 0 stamps lastYellowOver.
        /// </summary>
        protected override int GD_Flag_Yellow()
        {
            var val = base.NewData.Raw.Graphics.Flag == ACC.MMFModels.AC_FLAGS.ACC_YELLOW_FLAG || LocalGlobalYellowFlag() ? 1 : 0;
            if (data?.OldData?.Flag_Yellow == 1 && val == 0)
            {
                lastYellowOver = DateTime.UtcNow;
            }
            return val;
        }

        /// <summary>
        /// Sectors 1 to 3 map to globalYellow1 to globalYellow3; any other index gives false.
        /// </summary>
        private bool LocalGlobalYellowFlag()
        {
            var curI = GD_CurrentSectorIndex();
            switch (curI)
            {
                case 1:
                    return base.NewData.Raw.Graphics.globalYellow1 > 0;
                case 2:
                    return base.NewData.Raw.Graphics.globalYellow2 > 0;
                case 3:
                    return base.NewData.Raw.Graphics.globalYellow3 > 0;


            }
            return false;
        }

        protected override double GD_Fuel()
        {
            return data.GameNewData.Raw.Physics.Fuel;
        }

        protected override double GD_Throttle()
        {
            return data.GameNewData.Raw.Physics.Gas * 100.0;
        }

        protected override string GD_Gear()
        {
            return GetGear(base.NewData.Raw.Physics.Gear);
        }

        protected override int GD_IsInPit()
        {
            return (data.GameNewData.Raw.Graphics.IsInPit > 0) ? 1 : 0;
        }

        protected override int GD_IsInPitLane()
        {
            return (data.GameNewData.Raw.Graphics.IsInPitLane > 0) ? 1 : 0;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            return base.TimeSpanFromMilliseconds((data.GameNewData.Raw.Graphics.iLastTime >= 214748300) ? 0 : data.GameNewData.Raw.Graphics.iLastTime);
        }

        /// <summary>
        /// Raw milliseconds with no threshold check, unlike the lap time accessors.
        /// </summary>
        private TimeSpan LastSectorTime() => base.TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.LastSectorTime);

        /// <summary>
        /// Cached by PreParseData from LastSectorTime while the car is in the following sector;
        /// null when unknown.
        /// </summary>
        TimeSpan? Sector1 = null;
        TimeSpan? Sector2 = null;

        protected override TimeSpan? GD_Sector1Time() => Sector1;

        protected override TimeSpan? GD_Sector2Time() => Sector2;

        /// <summary>
        /// Starts at DateTime.MinValue, so CheckGameRunning reports not running until it sees a
        /// packet id change after its first read, and again after 10 seconds without one.
        /// </summary>
        private DateTime lastPacketIdChange = DateTime.MinValue;
        private int? lastPacketId = null;

        protected override double GD_MaxFuel()
        {
            return data.GameNewData.Raw.StaticInfo.MaxFuel;
        }

        protected override double GD_MaxRpm()
        {
            return data.GameNewData.Raw.StaticInfo.MaxRpm;
        }

        [GameReaderCommon.NotAvailable] protected override double GD_MaxTurbo() => 0;

        public override int? GD_SectorsCount() => base.NewData.Raw.StaticInfo.SectorCount;

        /// <summary>
        /// Uses the UDP path only when both the valid set and the snapshot's realtime data exist;
        /// otherwise the base class answers.
        /// </summary>
        protected override List<Opponent> GD_Opponents()
        {
            if (ValidRealtimeCarUpdates != null && data.GameNewData.Raw.Realtime != null)
            {
                var sectorDefinitions = ACCSectorGuess.GetSectors(GD_TrackId()?.ToLower() ?? "");
                return ValidRealtimeCarUpdates.Select(i =>
                {
                    // Live positions are reported only in race sessions; other sessions give 0.
                    var opponentIsLeader = data.GameNewData.Raw.Realtime.SessionType == RaceSessionType.Race;

                    // In spectator mode no car is the player.
                    var isPlayer = !SpectatorMode
                        && i.Value.CarIndex == data.GameNewData.Raw.Graphics.PlayerCarID;
                    // A car missing from CarIDs gets an index past the coordinate array, which
                    // makes its Coordinates null below.
                    var carCoordinatesIndex = Array.IndexOf(data.GameNewData.Raw.Graphics.CarIDs, i.Value.CarIndex);
                    if (carCoordinatesIndex == -1)
                    {
                        carCoordinatesIndex = 999999;
                    }

                    var driver = i.Value.CarEntry.Drivers[i.Value.DriverIndex];

                    // The previous frame's entry for this car, used to carry over current-lap
                    // sector times and to detect sector crossings.
                    var oldOpponent = OldData?.Opponents?.FirstOrDefault(j => j.Id == i.Value.CarIndex.ToString());

                    // Broadcast model type maps to a car id, which then keys the name and class
                    // tables.
                    var carId = BroadcastToCarIdLookup().GetValueOrDefault(i.Value.CarEntry.CarModelType.ToString());
                    var carName = CarNameLookup().GetValueOrDefault(carId);
                    var carClass = CarClassLookup().GetValueOrDefault(carId);
                    // Both pit flags are true whenever the car location's name contains "pit".
                    // Current-lap sector times start from the previous frame's values.
                    var res = new ACCOpponent
                    {
                        Id = i.Value.CarIndex.ToString(),
                        Coordinates = carCoordinatesIndex < data.GameNewData.Raw.Graphics.CarCoordinates.Length ?
                        data.GameNewData.Raw.Graphics.CarCoordinates[carCoordinatesIndex].Coordinates().Select(j => (double)j).ToArray() : null,
                        Name = driver.FirstName + " " + driver.LastName,
                        TeamName = i.Value.CarEntry.TeamName,
                        Initials = driver.ShortName,
                        Position = i.Value.Position,
                        LivePosition = opponentIsLeader ? i.Value.LivePosition : 0,
                        IsPlayer = isPlayer,
                        BestLapTime = TimeSpan.FromMilliseconds(i.Value.BestSessionLap.LaptimeMS ?? 0),
                        LastLapTime = TimeSpan.FromMilliseconds(i.Value.LastLap.LaptimeMS ?? 0),
                        CurrentLap = i.Value.Laps + 1,
                        TrackPositionPercent = GetTrackPositionPercent(i.Value),
                        CurrentLapHighPrecision = i.Value.Laps + i.Value.SplinePosition,
                        IsCarInPit = i.Value.CarLocation.ToString().ToLower().Contains("pit"),
                        IsCarInPitLane = i.Value.CarLocation.ToString().ToLower().Contains("pit"),
                        Speed = i.Value.Kmh,
                        CarNumber = i.Value.CarEntry.RaceNumber + "",
                        CarName = carName,
                        CarClass = carClass,
                        BestLapSectorTimes = SectorTimes.FromMillisecondsSplits(i.Value.BestSessionLap?.Splits?.Select(i => (double?)i)?.ToArray() ?? new double?[0]),
                        LastLapSectorTimes = SectorTimes.FromMillisecondsSplits(i.Value.LastLap?.Splits?.Select(i => (double?)i)?.ToArray() ?? new double?[0]),
                        CurrentLapSectorTimes = oldOpponent?.CurrentLapSectorTimes ?? new SectorTimes(),
                        CurrentLapTime = TimeSpan.FromMilliseconds(i.Value.CurrentLap.LaptimeMS ?? 0),
                        ExtraData = i.Value
                    };
                    // Needs learned sector definitions and a previous entry. The first definition
                    // found is the last boundary at or before the current position; the second is
                    // the last one at or before the previous frame's position. A change between
                    // them, outside sector 0, stores a time for the sector reached.
                    if (sectorDefinitions?.Any() == true && oldOpponent != null)
                    {
                        var curSectorDef = sectorDefinitions.LastOrDefault(j => j.Position <= res.TrackPositionPercent);
                        var nextSectorDef = sectorDefinitions.LastOrDefault(j => j.Position <= oldOpponent.TrackPositionPercent);
                        if (curSectorDef != null)
                            res.CurrentSector = curSectorDef.Index + 1;
                        if (curSectorDef != null && nextSectorDef != null && curSectorDef.Index > 0 && curSectorDef.Index != nextSectorDef.Index &&
                            oldOpponent?.CurrentLapTime != null)
                        {
                            // The stored time is the previous lap time plus the elapsed time
                            // multiplied by the distance, as a track fraction, from the old
                            // position to the boundary. Example: 30.0 s at 0.330, now 30.1 s,
                            // boundary 0.334, gives 30.0004 s.
                            var ll = res.CurrentLapTime.Value;
                            var oo = oldOpponent.CurrentLapTime.Value.TotalSeconds;
                            var time = TimeSpan.FromSeconds(oo + (ll - oldOpponent.CurrentLapTime.Value).TotalSeconds * (double)((curSectorDef.Position - oldOpponent.TrackPositionPercent)));
                            res.CurrentLapSectorTimes.StoreStectorTime(curSectorDef.Index, time);
                        }
                        // Reaching sector index 0 starts a new set of current-lap times.
                        if (curSectorDef != null && curSectorDef.Index == 0)
                        {
                            res.CurrentLapSectorTimes = new SectorTimes();
                        }
                    }

                    // Below 5% of the lap the current sector times are reset as well, which covers
                    // the start and finish crossing even without learned sectors.
                    if (res.TrackPositionPercent < 0.05)
                    {
                        res.CurrentLapSectorTimes = new SectorTimes();
                    }
                    return res;
                }).ToList<Opponent>();
            }
            else
            {
                return base.GD_Opponents();
            }
        }

        /// <summary>
        /// Clamps just below 1 so a spline position of 1.0 never reads as a full lap; 1.0 becomes
        /// 0.999999999999999.
        /// </summary>
        private double GetTrackPositionPercent(RealtimeCarUpdate value)
        {
            return Math.Min(value.SplinePosition, 0.999999999999999);
        }

        protected override int GD_PitLimiterOn()
        {
            return data.GameNewData.Raw.Physics.PitLimiterOn > 0 ? 1 : 0;
        }

        protected override int GD_Position()
        {
            return data.GameNewData.Raw.Graphics.Position;
        }

        /// <summary>
        /// Same fallback as the air temperature: a raw 0 means missing and is replaced by the
        /// broadcast track temperature, or 0.
        /// </summary>
        protected override double GD_RoadTemperature()
        {
            if (SpectatorMode)
            {
                return RealtimeData?.TrackTemp ?? 0;
            }

            float airTemp = base.NewData.Raw.Physics.RoadTemp;
            if (airTemp == 0f)
            {
                airTemp = RealtimeData?.TrackTemp ?? 0;
            }
            return (double)airTemp;
        }

        protected override double GD_Rpms()
        {
            return data.GameNewData.Raw.Physics.Rpms;
        }

        /// <summary>
        /// Spectator mode uses the broadcast remaining time; otherwise shared-memory milliseconds
        /// are converted.
        /// </summary>
        protected override TimeSpan GD_SessionTimeLeft()
        {
            if (SpectatorMode)
            {
                return RealtimeData?.RemainingTime ?? TimeSpan.Zero;
            }

            return base.TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.SessionTimeLeft);
        }

        /// <summary>
        /// Shared-memory session names lose the "AC_" prefix, so AC_RACE becomes "RACE".
        /// </summary>
        protected override string GD_SessionTypeName()
        {
            if (SpectatorMode)
            {
                return (RealtimeData?.SessionType).ToString();
            }

            return data.GameNewData.Raw.Graphics.Session.ToString().Replace("AC_", "");
        }

        protected override double GD_SpeedKmh()
        {
            return data.GameNewData.Raw.Physics.SpeedKmh;
        }

        protected override int GD_TCActive()
        {
            return (base.NewData.Raw.Physics.TC > 0f) ? 1 : 0;
        }

        protected override int GD_TCLevel()
        {
            return base.NewData.Raw.Graphics.TC;
        }

        protected override int GD_TotalLaps()
        {
            return data.GameNewData.Raw.Graphics.NumberOfLaps;
        }

        /// <summary>
        /// The literal "track config" is treated as no configuration and becomes null.
        /// </summary>
        protected override string GD_TrackConfig()
        {
            if (!(base.NewData.Raw.StaticInfo.TrackConfiguration == "track config"))
            {
                return base.NewData.Raw.StaticInfo.TrackConfiguration;
            }
            return null;
        }

        /// <summary>
        /// The table is keyed by the lowercased track id. A missing id falls back to the broadcast
        /// TrackMeters, or 0 when there is no track data.
        /// </summary>
        protected override double GD_TrackLength()
        {
            return trackLength.GetValueOrDefault(GD_TrackId()?.ToLower() ?? "", (double)(base.NewData.Raw.Track?.TrackMeters ?? 0));
        }

        protected override double GD_TrackPositionPercent()
        {
            return base.NewData.Raw.Graphics.NormalizedCarPosition;
        }

        /// <summary>
        /// The broadcast track name is preferred; the static info name is used when no track update
        /// has arrived.
        /// </summary>
        protected override string GD_TrackName()
        {
            return TrackData?.TrackName ?? base.NewData.Raw.StaticInfo.Track;
        }

        /// <summary>
        /// This id keys the sector guesses and the length table, so in spectator mode both follow
        /// the broadcast name.
        /// </summary>
        protected override string GD_TrackId()
        {
            if (SpectatorMode)
            {
                return TrackData?.TrackName;
            }
            return base.NewData.Raw.StaticInfo.Track;
        }

        protected override double GD_Turbo()
        {
            return data.GameNewData.Raw.Physics.Turbo;
        }

        /// <summary>
        /// The main per-wheel tyre temperatures use core temperature; wheels are indexed front
        /// left, front right, rear left, rear right.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeft()
        {
            return data.GameNewData.Raw.Physics.TyreCoreTemperature[0];
        }

        protected override double GD_TyreTemperatureFrontRight()
        {
            return data.GameNewData.Raw.Physics.TyreCoreTemperature[1];
        }

        protected override double GD_TyreTemperatureRearLeft()
        {
            return data.GameNewData.Raw.Physics.TyreCoreTemperature[2];
        }

        protected override double GD_TyreTemperatureRearRight()
        {
            return data.GameNewData.Raw.Physics.TyreCoreTemperature[3];
        }

        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return base.NewData.Raw.Physics.TyreTempO[0];
        }

        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return base.NewData.Raw.Physics.TyreTempM[0];
        }

        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return base.NewData.Raw.Physics.TyreTempI[0];
        }
        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return base.NewData.Raw.Physics.TyreTempI[1];
        }

        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return base.NewData.Raw.Physics.TyreTempM[1];
        }

        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return base.NewData.Raw.Physics.TyreTempO[1];
        }

        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return base.NewData.Raw.Physics.TyreTempO[2];
        }

        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return base.NewData.Raw.Physics.TyreTempM[2];
        }

        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return base.NewData.Raw.Physics.TyreTempI[2];
        }

        protected override double GD_TyreTemperatureRearRightInner()
        {
            return base.NewData.Raw.Physics.TyreTempI[3];
        }

        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return base.NewData.Raw.Physics.TyreTempM[3];
        }

        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return base.NewData.Raw.Physics.TyreTempO[3];
        }

        /// <summary>
        /// Dirt level is scaled by 100.
        /// </summary>
        protected override double GD_TyreDirtFrontLeft()
        {
            return data.GameNewData.Raw.Physics.TyreDirtyLevel[0] * 100f;
        }

        protected override double GD_TyreDirtFrontRight()
        {
            return data.GameNewData.Raw.Physics.TyreDirtyLevel[1] * 100f;
        }

        protected override double GD_TyreDirtRearLeft()
        {
            return data.GameNewData.Raw.Physics.TyreDirtyLevel[2] * 100f;
        }

        protected override double GD_TyreDirtRearRight()
        {
            return data.GameNewData.Raw.Physics.TyreDirtyLevel[3] * 100f;
        }

        protected override double GD_TyrePressureFrontLeft()
        {
            return data.GameNewData.Raw.Physics.WheelsPressure[0];
        }

        protected override double GD_TyrePressureFrontRight()
        {
            return data.GameNewData.Raw.Physics.WheelsPressure[1];
        }

        protected override double GD_TyrePressureRearLeft()
        {
            return data.GameNewData.Raw.Physics.WheelsPressure[2];
        }

        protected override double GD_TyrePressureRearRight()
        {
            return data.GameNewData.Raw.Physics.WheelsPressure[3];
        }

        protected override double GD_TyreWearFrontLeft()
        {
            return data.GameNewData.Raw.Physics.TyreWear[0];
        }

        protected override double GD_TyreWearFrontRight()
        {
            return data.GameNewData.Raw.Physics.TyreWear[1];
        }

        protected override double GD_TyreWearRearLeft()
        {
            return data.GameNewData.Raw.Physics.TyreWear[2];
        }

        protected override double GD_TyreWearRearRight()
        {
            return data.GameNewData.Raw.Physics.TyreWear[3];
        }

        /// <summary>
        /// Returns the snapshot from the last CheckGameRunning, so IsGameRunning must have run for
        /// fresh data.
        /// </summary>
        protected override ACC.Reader.ACCRawData GetNewRawData()
        {
            return LastData;
        }

        public override bool IsSpectating()
        {
            return SpectatorMode;
        }

        /// <summary>
        /// In spectator mode the client is always asked to connect and the game is never paused.
        /// Otherwise the pause state is reported to the client, and connection is attempted only
        /// while not paused.
        /// </summary>
        protected override bool IsGamePaused()
        {
            if (SpectatorMode)
            {
                client.AutoConnect();
                return false;
            }

            var paused = base.NewData.Raw.Graphics.Status == ACSharedMemory.ACC.MMFModels.AC_STATUS.AC_PAUSE;

            client.SetStatus(!paused);
            if (!paused)
            {
                client.AutoConnect();
            }
            return paused;
        }

        public override int GD_TurnIndicatorLeft()
        {
            return base.NewData.Raw.Graphics.directionLightsLeft > 0 ? 1 : 0;
        }

        public override int GD_TurnIndicatorRight()
        {
            return base.NewData.Raw.Graphics.directionLightsRight > 0 ? 1 : 0;
        }

        /// <summary>
        /// When the game is not running, the per-car dictionaries are emptied so stale opponents do
        /// not outlive the session; RealtimeCarUpdates may already be null after a disconnect.
        /// </summary>
        protected override bool IsGameRunning()
        {
            var res = CheckGameRunning();
            client.SetStatus(res);
            if (!res)
            {
                RealtimeCarUpdates?.Clear();
                ValidRealtimeCarUpdates?.Clear();
            }
            return res;
        }

        /// <summary>
        /// Admits cars from the snapshot into the valid set, ranks them, then learns sector
        /// boundaries and caches sector times from the player's own data.
        /// </summary>
        protected override void PreParseData()
        {
            ValidRealtimeCarUpdates ??= new ConcurrentDictionary<int, RealtimeCarUpdate>();
            var valid = ValidRealtimeCarUpdates;
            var rtus = NewData?.Raw?.Cars;
            // The newest first-seen date among the snapshot's cars; GetOrAdd records the current
            // time for cars never seen before. With no cars the date is DateTime.MinValue, so the
            // timeout counts as passed.
            var globalMaxDate = rtus?.Any() == true ? rtus.Max(i => RealtimeCarUpdatesCarEntryDate.GetOrAdd(i.Key, DateTime.UtcNow)) : DateTime.MinValue;
            var isGlobalTimeout = (DateTime.UtcNow - globalMaxDate).TotalMilliseconds > 1000;
            if (rtus != null && valid != null)
            {
                // Cars no longer in the snapshot leave the valid set.
                foreach (var up in valid.ToList())
                {
                    if (!rtus.ContainsKey(up.Key))
                    {
                        RealtimeCarUpdate val;
                        valid.TryRemove(up.Key, out val);
                    }
                }

                // Cars already valid are always refreshed, but new cars enter only once no new car
                // index has appeared for over 1000 ms. Example: 20 cars arriving within 300 ms of
                // connecting all enter together about one second after the last one first
                // appeared.
                foreach (var pair in rtus)
                {
                    var val = pair.Value;
                    if (isGlobalTimeout || valid.ContainsKey(pair.Key))
                    {
                        valid.AddOrUpdate(pair.Key, k => val, (k, o) => val);
                    }
                }
                // Live positions count from 1 in descending order of laps plus spline position.
                // Example: 5 laps at 0.9 (5.9) ranks ahead of 5 laps at 0.2 (5.2).
                var i = 1;
                foreach (var pair in valid.OrderByDescending(i => i.Value.Laps + i.Value.SplinePosition))
                {
                    var val = pair.Value;
                    val.LivePosition = i;
                    i++;

                }
            }

            if (data.GameRunning)
            {
                var GD_CurrentSectorIndex = this.GD_CurrentSectorIndex();
                // Sector learning runs only on a frame where the sector index changed and a
                // previous frame exists.
                if (GD_CurrentSectorIndex != data.OldData?.CurrentSectorIndex && data.OldData != null)
                {
                    var trackId = GD_TrackId()?.ToLower() ?? "";
                    if (GD_CurrentSectorIndex > 0 && !string.IsNullOrEmpty(trackId))
                    {
                        var curpos = GD_TrackPositionPercent();
                        var oldpos = OldData.TrackPositionPercent;
                        var lastsecttime = LastSectorTime();
                        var prevtime = data.OldData.CurrentLapTime;
                        var newtime = GD_CurrentLapTime();
                        // The sample is kept only if the lap time did not go backwards by 0.1 ms
                        // or more, the position advanced by less than 0.01, and both times are
                        // positive.
                        if (prevtime - newtime < TimeSpan.FromMilliseconds(0.1)
                            && curpos - oldpos < 0.01 && prevtime > TimeSpan.Zero && lastsecttime > TimeSpan.Zero)
                        {
                            // p is where the last sector time falls between the two frames' lap
                            // times. Example: 30.00 s at 0.330, 30.10 s at 0.335 and a sector time
                            // of 30.05 s give p 0.5 and a boundary of 0.3325.
                            var p = (lastsecttime.TotalSeconds - prevtime.TotalSeconds) / (newtime.TotalSeconds - prevtime.TotalSeconds);
                            if (p >= 0 && p <= 1)
                            {
                                var val = oldpos + (curpos - oldpos) * p;
                                // Only boundaries between 0.05 and 0.9 are kept. Each one is
                                // stored under the previous sector's index and the file is saved
                                // at once.
                                if (val > 0.05 && val < 0.9)
                                {
                                    ACCSectorGuess.AddSample(trackId, GD_CurrentSectorIndex - 1, val);
                                    ACCSectorGuess.ToJsonFileWithVersionning($"PluginsData\\AssettoCorsaCompetizione\\SectorsDefinitions.json");
                                }
                            }
                        }
                    }
                }
                // These checks run on every frame while the car is in that sector, not only at the
                // crossing; non-positive times become null, and returning to sector 1 clears both.
                if (GD_CurrentSectorIndex == 2)
                {
                    Sector1 = LastSectorTime();
                    if (Sector1 <= TimeSpan.Zero)
                    {
                        Sector1 = null;
                    }
                }
                if (GD_CurrentSectorIndex == 3)
                {
                    Sector2 = LastSectorTime();
                    if (Sector2 <= TimeSpan.Zero)
                    {
                        Sector2 = null;
                    }
                }
                if (GD_CurrentSectorIndex == 1)
                {
                    Sector1 = null;
                    Sector2 = null;
                }
            }
        }

        /// <summary>
        /// The game counts as running only when its process exists, the shared memory opens, and,
        /// outside spectator mode, the packet id changed within 10 seconds and the status is not
        /// off.
        /// </summary>
        private bool CheckGameRunning()
        {
            var process = base.GetGameProcess();

            var result = process != null;

            if (!result)
            {
                return false;
            }

            result = result && datareader.TryOpenDebounced();
            if (!result)
            {
                return false;
            }

            // The car updates are copied into a new dictionary, so UDP callbacks adding or
            // removing cars later do not change this snapshot's key set.
            var lastdata = datareader.ReadAll();

            LastData = new ACC.Reader.ACCRawData
            {
                StaticInfo = lastdata.StaticInfo,
                Graphics = lastdata.Graphics,
                Physics = lastdata.Physics,
                Cars = RealtimeCarUpdates == null ? null : RealtimeCarUpdates.ToDictionary(i => i.Key, i => i.Value),
                Track = TrackData,
                Realtime = RealtimeData
            };
            // Spectator mode skips the packet and status checks once the snapshot is built.
            if (SpectatorMode)
            {
                return true;
            }

            // Only a change after the first read counts; the first read just records the packet
            // id.
            if (LastData.Graphics.PacketId != lastPacketId && lastPacketId != null)
            {
                lastPacketIdChange = DateTime.UtcNow;
            }

            lastPacketId = LastData.Graphics.PacketId;
            result = result && lastPacketIdChange > DateTime.UtcNow.AddSeconds(-10);

            return result && LastData.Graphics.Status != ACC.MMFModels.AC_STATUS.AC_OFF;
        }

        [NotAvailable] protected override double GD_Handbrake() => 0;
    }
}
