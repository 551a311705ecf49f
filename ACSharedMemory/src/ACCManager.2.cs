/*
 * Turns the game's shared-memory telemetry and its UDP broadcasting feed into the GD_ values that
 * the base game manager reads. The constructor starts an ACCReader. CheckGameRunning, called from
 * IsGameRunning, puts the reader's physics, graphics and static blocks together with the broadcast
 * track, session and car state into LastData, and GetNewRawData hands LastData to the base. The
 * UDP client is created when UDPPort is set; its events update TrackData, RealtimeData and
 * RealtimeCarUpdates, and a disconnect clears all three. SpectatorMode moves several getters and
 * the running checks from shared memory to broadcast data. IsGameRunning always, and IsGameInRace
 * and IsGamePaused outside spectator mode, report their result to the client through SetStatus.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ACSharedMemory.ACC.MMFModels;
using ACSharedMemory.ACC.Reader;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using ksBroadcastingNetwork;
using ksBroadcastingNetwork.Structs;
using SimHub;
using TaltaZa.Extensions;

namespace ACSharedMemory
{
    /// <summary>
    /// Game manager that reads the game's shared memory and broadcast feed and maps both onto the
    /// base class's GD_ getters, feedback data and opponent list.
    /// </summary>
    [GameInstallManager(typeof(ACCInstallManager))]
    public class ACCManager : GameManagerBase<ACCRawData, ACCReader>, IUDPGame
    {
        /// <summary>
        /// Broadcast client. It stays null until UDPPort is first set, so members that use it
        /// unguarded (IsGameInRace, IsGamePaused, IsGameRunning) expect a port to have been
        /// assigned first.
        /// </summary>
        private ACCUdpRemoteClient client;

        /// <summary>
        /// Reads back the client's port, or 0 when no client exists yet; writing a value replaces
        /// the client entirely.
        /// </summary>
        public override int UDPPort
        {
            get => client?.Port ?? default;
            set
            {
                // Disposes the previous client before replacing it, so setting a new port never
                // leaves two clients bound at once.
                client?.Dispose();
                client = new ACCUdpRemoteClient("127.0.0.1", value, "SimHub", "asd", "", 16);
                // Wires the four broadcast events to this instance. Each new client gets its own
                // subscriptions, and the old client is disposed rather than unsubscribed.
                client.MessageHandler.OnConnectionStateChanged += MessageHandler_OnConnectionStateChanged;
                client.MessageHandler.OnRealtimeCarUpdate += MessageHandler_OnRealtimeCarUpdate;
                client.MessageHandler.OnRealtimeUpdate += MessageHandler_OnRealtimeUpdate;
                client.MessageHandler.OnTrackDataUpdate += MessageHandler_OnTrackDataUpdate;
            }
        }

        /// <summary>
        /// Keeps the latest broadcast track message for GD_TrackName, GD_TrackId and the LastData
        /// snapshot.
        /// </summary>
        private void MessageHandler_OnTrackDataUpdate(string sender, TrackData trackUpdate)
        {
            TrackData = trackUpdate;
        }

        /// <summary>
        /// Keeps the latest session-wide broadcast update, which supplies the spectator-mode
        /// temperatures, remaining time and session type.
        /// </summary>
        private void MessageHandler_OnRealtimeUpdate(string sender, RealtimeUpdate update)
        {
            RealtimeData = update;
        }

        /// <summary>
        /// Serialises the insert and the position recount below, so two car updates arriving
        /// together cannot interleave their numbering.
        /// </summary>
        private object carUpdatesLock = new object();

        /// <summary>
        /// Stores one car's broadcast update by car index, then renumbers every known car's race
        /// position from its track progress.
        /// </summary>
        private void MessageHandler_OnRealtimeCarUpdate(string sender, RealtimeCarUpdate carUpdate)
        {
            // The dictionary is created lazily on the first car update and becomes null again
            // after a disconnect.
            RealtimeCarUpdates = RealtimeCarUpdates ?? new ConcurrentDictionary<int, RealtimeCarUpdate>();
            lock (carUpdatesLock)
            {
                // The same car index always overwrites its previous entry, so each car appears
                // once.
                RealtimeCarUpdates.AddOrUpdate(carUpdate.CarIndex, k => carUpdate, (k, o) => carUpdate);

                // Calculate race positions, based on progress.
                var pos = 1;
                // Progress is completed laps plus the fraction of the current lap. For example, a
                // car with 3 laps at spline 0.2 scores 3.2 and ranks ahead of a car with 2 laps at
                // 0.9, which scores 2.9. Positions are numbered from 1.
                foreach (var ru in RealtimeCarUpdates.OrderByDescending(i => i.Value.Laps + i.Value.SplinePosition))
                {
                    ru.Value.RacePosition = pos;
                    pos++;
                }
            }

        }

        protected override NewLapTrigger NewLapTrigger => NewLapTrigger.Lap;

        /// <summary>
        /// Overriding this to return true switches the running, in-race and paused checks and
        /// several getters over to broadcast data.
        /// </summary>
        public virtual bool SpectatorMode => false;

        /// <summary>
        /// Only logs a successful connection. A failed connection or a disconnect also drops all
        /// broadcast state, so getters fall back to shared-memory values until new data arrives.
        /// </summary>
        private void MessageHandler_OnConnectionStateChanged(int connectionId, bool connectionSuccess, bool isReadonly, string error)
        {
            if (connectionSuccess)
            {
                Logging.Current.Info($"ACC UDP broadcasting data connected (connectionId #{connectionId})");
            }
            else
            {
                Logging.Current.Info($"ACC UDP broadcasting data disconnected {error} (connectionId #{connectionId})");
                TrackData = null;
                RealtimeData = null;
                RealtimeCarUpdates = null;
            }
        }

        protected override int GD_MaxGears()
        {
            return 0;
        }

        /// <summary>
        /// Declares which feedback channels GD_FeedbackData fills. Wheel speed and gear grinding
        /// are reported as unavailable.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities() => new FeedbackCapabilities
        {
            Brake = true,
            Gear = true,
            GearGrinding = false,
            RPM = true,
            WheelsRumble = true,
            Speed = true,
            SuspensionVelocity = true,
            WheelsSlip = true,
            WheelsRPS = true,
            WheelsSpeed = false,
            YawPitchRoll = true,
            YawPitchRollCalibrationRate = 99.0,
            Velocity = true,
            TCActive = true,
            ABSActive = true,
            Sway = true
        };

        /// <summary>
        /// Shared memory stores these flags as numbers; any positive value counts as on.
        /// </summary>
        protected override int GD_EngineIgnitionOn() => NewData.Raw.Physics.ignitionOn > 0 ? 1 : 0;

        protected override int GD_EngineStarted() => NewData.Raw.Physics.isEngineRunning > 0 ? 1 : 0;

        /// <summary>
        /// AccG is in g, and multiplying by standard gravity gives m/s². For example, 1.5 g becomes
        /// about 14.71 m/s².
        /// </summary>
        protected override double? GD_AccelerationSway() => NewData.Raw.Physics.AccG[0] * 9.80665;

        protected override double? GD_AccelerationHeave() => NewData.Raw.Physics.AccG[1] * 9.80665;

        /// <summary>
        /// The longitudinal axis is negated, so the game's sign is flipped for surge.
        /// </summary>
        protected override double? GD_AccelerationSurge() => -NewData.Raw.Physics.AccG[2] * 9.80665;

        /// <summary>
        /// Cache of brake-bias correction tables keyed by car model; it is filled lazily by
        /// GD_BrakeBias.
        /// </summary>
        private Dictionary<string, CorrectionLookupTable> BrakeBiasCorrection { get; } = new Dictionary<string, CorrectionLookupTable>();

        /// <summary>
        /// Keeps a history of feedback samples across calls, so its analysis depends on
        /// GD_FeedbackData being called once per tick.
        /// </summary>
        private KerbDetector kd = new KerbDetector();

        /// <summary>
        /// Builds per-wheel feedback from the current and previous samples. Outside the show
        /// condition it returns an object carrying only the default max speed.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            // Requires a previous sample because several channels below are differences or
            // comparisons between the old and new data. The speed floor above 1 km/h also keeps
            // the speed divisions further down away from zero.
            bool show = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;
            var feedbackData = new FeedbackData
            {
                DefaultMaxSpeed = 150.0
            };

            if (show)
            {
                feedbackData.TCActive = GD_TCActive();
                feedbackData.ABSActive = GD_ABSActive();
                for (int i = 0; i < 4; i++)
                {
                    // Suspension velocity is the change in travel divided by the time between
                    // packets. For example, 0.002 of travel over 0.01 s gives 0.2 per second.
                    feedbackData.SuspensionVelocity[i] = (data.GameNewData.Raw.Physics.SuspensionTravel[i] - data.GameOldData.Raw.Physics.SuspensionTravel[i]) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                }
                for (int i = 0; i < 4; i++)
                {
                    feedbackData.WheelSlip[i] = data.GameNewData.Raw.Physics.WheelSlip[i];
                }
                for (int i = 0; i < 4; i++)
                {
                    // Converts angular speed in rad/s into revolutions per second. For example,
                    // 62.83 rad/s gives about 10 rev/s.
                    feedbackData.WheelRPS[i] = data.GameNewData.Raw.Physics.WheelAngularSpeed[i] / 2 / (double)Math.PI;
                }
                for (int i = 0; i < 4; i++)
                {
                    // A wheel rumbles if either the new or the old sample shows kerb vibration
                    // above 0.01. All four wheels get the same value because kerbVibration is a
                    // single number.
                    feedbackData.WheelRumble[i] = (Math.Abs(data.GameNewData.Raw.Physics.kerbVibration) > 0.01 || Math.Abs(data.GameOldData.Raw.Physics.kerbVibration) > 0.01) ? 1 : 0;
                }
                // The sample must be added before Analyse runs, so the analysis includes this
                // tick.
                kd.AddSample(feedbackData);
                for (int i = 0; i < 4; i++)
                {
                    var result = kd.Analyse(i);
                    // Scales the detector output by speed: result / speed / 10 * 1000 equals
                    // result * 100 / speed. For example, 0.5 at 100 km/h stays 0.5.
                    feedbackData.directionchanges[i] = result.Item1 / GD_SpeedKmh() / 10d * 1000;
                    feedbackData.overallamplitude[i] = result.Item2 / GD_SpeedKmh() / 10d * 1000;
                    // Adds one more rumble step when the scaled amplitude exceeds 0.6 above 40
                    // km/h, on top of the kerb-vibration value set earlier.
                    feedbackData.WheelRumble[i] += (feedbackData.overallamplitude[i] > 0.6 && GD_SpeedKmh() > 40 ? 1 : 0).Clamp(0, 1);
                }
            }
            return feedbackData;
        }

        /// <summary>
        /// The shared-memory reader starts as soon as the manager is built, and Exit stops it.
        /// </summary>
        public ACCManager()
        {
            datareader = new ACCReader();
            datareader.Start();
        }

        protected override bool IsGameInMenus() => false;

        private bool IsRace => NewData.Raw.Graphics.Session == AC_SESSION_TYPE.AC_RACE;

        /// <summary>
        /// Snapshot produced by CheckGameRunning; it is refreshed nowhere else.
        /// </summary>
        public ACCRawData LastData { get; private set; }
        public TrackData TrackData { get; private set; }
        public RealtimeUpdate RealtimeData { get; private set; }
        /// <summary>
        /// Shared between the UDP event thread and CheckGameRunning, which copies it into
        /// LastData.Cars.
        /// </summary>
        public ConcurrentDictionary<int, RealtimeCarUpdate> RealtimeCarUpdates { get; private set; }

        /// <summary>
        /// The raw gear is shifted down by one: raw 0 gives "R", raw 1 gives "N", and raw 2 gives
        /// "1".
        /// </summary>
        public static string GetGear(int gear)
        {
            gear -= 1;
            if (gear == 0)
                return "N";
            else if (gear == -1)
                return "R";
            return gear.ToString();
        }

        /// <summary>
        /// Lap lengths in metres keyed by lowercase track id. GD_TrackLength prefers these over the
        /// broadcast track length.
        /// </summary>
        private static Dictionary<string, double> trackLength = new Dictionary<string, double>
        {
            ["barcelona"] = 4655,
            ["brands_hatch"] = 3908,
            ["donington"] = 4020,
            ["hungaroring"] = 4381,
            ["imola"] = 4959,
            ["kyalami"] = 4522,
            ["laguna_seca"] = 3602,
            ["misano"] = 4226,
            ["monza"] = 5793,
            ["mount_panorama"] = 6213,
            ["nurburgring"] = 5137,
            ["oulton_park"] = 4307,
            ["paul_ricard"] = 5842,
            ["silverstone"] = 5891,
            ["snetterton"] = 4779,
            ["spa"] = 7004,
            ["suzuka"] = 5807,
            ["zandvoort"] = 4252,
            ["zolder"] = 4011,
        };

        private CorrectionLookupTable it()
        {
            return CorrectionLookupTable.For(this, "BrakeBias", GD_CarModel());
        }

        /// <summary>
        /// Lowercases the track id before the lookup. For example, "Spa" finds 7004. Unknown ids
        /// fall back to the broadcast track's metres, or 0 when no track data exists.
        /// </summary>
        protected override double GD_TrackLength() => trackLength.GetValueOrDefault(GD_TrackId()?.ToLower() ?? "", (float?)NewData.Raw.Track?.TrackMeters ?? 0);

        /// <summary>
        /// Normalised lap progress from shared memory, 0 to 1 around the lap.
        /// </summary>
        protected override double GD_TrackPositionPercent() => NewData.Raw.Graphics.NormalizedCarPosition;

        /// <summary>
        /// Decodes a fixed-size, zero-padded UTF-8 byte buffer into a string.
        /// </summary>
        public static string getNameFromBytes(byte[] name)
        {
            // Trailing nulls and whitespace are removed first, but a null inside the text can
            // still remain.
            var str = Encoding.UTF8.GetString(name).TrimEnd('\0').Trim();
            // Cuts at the first remaining null. For example, "abc\0xyz" becomes "abc".
            var nullIdx = str.IndexOf('\0');
            if (nullIdx >= 0)
                str = str.Substring(0, nullIdx);
            return str;
        }

        /// <summary>
        /// Disconnects and disposes the broadcast client if one exists, then stops the
        /// shared-memory reader started by the constructor.
        /// </summary>
        public override void Exit()
        {
            client?.Disconnect();
            client?.Dispose();
            datareader.Stop();
        }

        /// <summary>
        /// Both readings are multiplied by 1000 and the larger is returned, so whichever system the
        /// car reports wins.
        /// </summary>
        protected override double GD_ERSStored() => Math.Max((float)(NewData.Raw.Physics.KersCurrentKJ * 1000), (float)(NewData.Raw.Physics.ErsPowerLevel * 1000));

        protected override double GD_ERSMax() => Math.Max(NewData.Raw.StaticInfo.KersMaxJ, NewData.Raw.StaticInfo.ErsMaxJ);

        /// <summary>
        /// The game's engine map is zero-based; adding one shows map 0 as 1.
        /// </summary>
        protected override int? GD_EngineMap() => NewData.Raw.Graphics.EngineMap + 1;

        /// <summary>
        /// Reads one sample directly from shared memory, bypassing the reader thread. Realtime and
        /// Track are new empty instances, not broadcast data.
        /// </summary>
        public override ACCRawData GetDataSample()
        {
            // Each struct is boxed into an object so the helper can fill it through the ref
            // parameter; the casts in the return unbox the filled copies.
            object rawPhysics = new Physics();
            SharedMemoryHelper.FillSharedMemory(ref rawPhysics);
            object rawGraphics = new Graphics();
            SharedMemoryHelper.FillSharedMemory(ref rawGraphics);
            object rawStaticInfo = new StaticInfo();
            SharedMemoryHelper.FillSharedMemory(ref rawStaticInfo);
            return new ACCRawData { Realtime = new RealtimeUpdate(), Track = new TrackData(), Graphics = (Graphics)rawGraphics, Physics = (Physics)rawPhysics, StaticInfo = (StaticInfo)rawStaticInfo };
        }

        /// <summary>
        /// The broadcast feed counts as alive while its last message is under 5 seconds old.
        /// </summary>
        private bool IsBroadcastAlive() => (DateTime.Now - client.LastDataReceived).TotalSeconds < 5;

        /// <summary>
        /// In spectator mode the only test is broadcast freshness; otherwise shared-memory status
        /// decides.
        /// </summary>
        public override bool IsGameInRace()
        {
            if (SpectatorMode)
                return IsBroadcastAlive();

            // Live or paused counts as in race, but only while the current lap time is below the
            // 214748300 cutoff that the lap-time getters also treat as no time.
            var ret = (NewData.Raw.Graphics.Status == AC_STATUS.AC_LIVE || NewData.Raw.Graphics.Status == AC_STATUS.AC_PAUSE) && data.GameNewData.Raw.Graphics.iCurrentTime < 214748300;
            this.client.SetStatus(ret);
            return ret;
        }

        protected override int GD_ABSActive() => NewData.Raw.Physics.Abs > 0 ? 1 : 0;

        [NotAvailable]
        protected override int GD_ABSLevel() => NewData.Raw.Graphics.ABS;

        /// <summary>
        /// In spectator mode this uses the broadcast ambient temperature, or 0 when no broadcast
        /// update has arrived.
        /// </summary>
        protected override double GD_AirTemperature()
        {
            if (SpectatorMode)
                return RealtimeData?.AmbientTemp ?? default;
            return NewData.Raw.Physics.AirTemp;
        }

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest() => null;

        /// <summary>
        /// Times at or above the 214748300 cutoff are reported as zero rather than converted.
        /// </summary>
        protected override TimeSpan GD_BestLapTime() => TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.iBestTime >= 214748300 ? 0 : data.GameNewData.Raw.Graphics.iBestTime);

        /// <summary>
        /// Raw pedal values of 0 to 1 are scaled to a percentage.
        /// </summary>
        protected override double GD_Brake() => data.GameNewData.Raw.Physics.Brake * 100;

        protected override double? GD_BrakeBias()
        {
            // Looks up or creates the correction table for the current car once, then applies it
            // to the raw bias as a percentage. For example, a raw 0.58 is passed in as 58.
            return BrakeBiasCorrection.GetOrAdd(GD_CarModel(), () => CorrectionLookupTable.For(this, "BrakeBias", GD_CarModel())).Apply((float?)NewData.Raw.Physics.BrakeBias * 100);
        }

        protected override double GD_BrakeTemperatureFrontLeft() => NewData.Raw.Physics.BrakeTemp[0];

        protected override double GD_BrakeTemperatureFrontRight() => NewData.Raw.Physics.BrakeTemp[1];

        protected override double GD_BrakeTemperatureRearLeft() => NewData.Raw.Physics.BrakeTemp[2];

        protected override double GD_BrakeTemperatureRearRight() => NewData.Raw.Physics.BrakeTemp[3];

        /// <summary>
        /// Finds the player's slot in CarIDs and returns that slot's world coordinates as doubles.
        /// </summary>
        protected override double[] GD_CarCoordinates()
        {
            var index = Array.IndexOf(data.GameNewData.Raw.Graphics.CarIDs, data.GameNewData.Raw.Graphics.PlayerCarID);
            // A missing player is mapped to an index far past any array length, so the bounds
            // check below returns null instead of throwing.
            if (index == -1)
                index = 999999;
            if (index >= data.GameNewData.Raw.Graphics.CarCoordinates.Length)
            {
                return null;
            }
            return data.GameNewData.Raw.Graphics.CarCoordinates[index].Coordinates().Select(i => (double)i).ToArray();
        }

        protected override double GD_CarDamage1() => data.GameNewData.Raw.Physics.CarDamage[0];

        protected override double GD_CarDamage2() => data.GameNewData.Raw.Physics.CarDamage[1];

        protected override double GD_CarDamage3() => data.GameNewData.Raw.Physics.CarDamage[2];

        protected override double GD_CarDamage4() => data.GameNewData.Raw.Physics.CarDamage[3];

        protected override double GD_CarDamage5() => data.GameNewData.Raw.Physics.CarDamage[4];

        protected override string GD_CarModel()
        {
            return NewData.Raw.StaticInfo.CarModel;
        }

        /// <summary>
        /// Inverts the raw clutch value: raw 1 gives 0 and raw 0 gives 100.
        /// </summary>
        protected override double GD_Clutch() => 100 - NewData.Raw.Physics.Clutch * 100;

        protected override int GD_CompletedLaps() => data.GameNewData.Raw.Graphics.CompletedLaps;

        /// <summary>
        /// Applies the same invalid-time cutoff as the best and last lap times.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime() => TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.iCurrentTime >= 214748300 ? 0 : data.GameNewData.Raw.Graphics.iCurrentTime);

        /// <summary>
        /// Converts the zero-based sector index to one-based. PreParseData relies on the 1 to 3
        /// range this produces.
        /// </summary>
        protected override int GD_CurrentSectorIndex() => NewData.Raw.Graphics.CurrentSectorIndex + 1;

        protected override double GD_OrientationPitch() => -GeometryUtilities.RadianToDegree(-NewData.Raw.Physics.Pitch);

        protected override double GD_OrientationRoll() => GeometryUtilities.RadianToDegree(-NewData.Raw.Physics.Roll);

        protected override double GD_OrientationYaw() => -GeometryUtilities.RadianToDegree(-NewData.Raw.Physics.Heading);

        protected override double? GD_DeltaToAllTimeBest() => null;

        /// <summary>
        /// Converts the millisecond delta to seconds. For example, -250 becomes -0.25.
        /// </summary>
        protected override double? GD_DeltaToSessionBest() => (double)NewData.Raw.Graphics.iDeltaLapTime / 1000;

        protected override int GD_DRSAvailable() => NewData.Raw.Physics.DrsAvailable;

        protected override int GD_DRSEnabled() => (int)NewData.Raw.Physics.Drs;

        [NotAvailable]
        protected override double GD_OilPressure() => default;

        [NotAvailable]
        protected override double GD_OilTemperature() => default;

        protected override double GD_WaterTemperature() => NewData.Raw.Physics.waterTemperature;

        [NotAvailable]
        protected override double GD_EngineTorque() => default;

        protected override int GD_Flag_Black() => NewData.Raw.Graphics.Flag == AC_FLAGS.ACC_BLACK_FLAG ? 1 : 0;

        protected override int GD_Flag_Blue() => NewData.Raw.Graphics.Flag == AC_FLAGS.ACC_BLUE_FLAG ? 1 : 0;

        protected override int GD_Flag_Orange() => NewData.Raw.Graphics.Flag == AC_FLAGS.ACC_ORANGE_FLAG ? 1 : 0;

        protected override int GD_Flag_Green() => NewData.Raw.Graphics.Flag == AC_FLAGS.ACC_GREEN_FLAG ? 1 : 0;

        protected override int GD_Flag_Checkered() => NewData.Raw.Graphics.Flag == AC_FLAGS.ACC_CHECKERED_FLAG ? 1 : 0;

        protected override int GD_Flag_White() => NewData.Raw.Graphics.Flag == AC_FLAGS.ACC_WHITE_FLAG ? 1 : 0;

        protected override int GD_Flag_Yellow() => NewData.Raw.Graphics.Flag == AC_FLAGS.ACC_YELLOW_FLAG ? 1 : 0;

        protected override double GD_Fuel() => data.GameNewData.Raw.Physics.Fuel;

        protected override double GD_Throttle() => data.GameNewData.Raw.Physics.Gas * 100d;

        protected override string GD_Gear() => GetGear(NewData.Raw.Physics.Gear);

        protected override int GD_IsInPit() => data.GameNewData.Raw.Graphics.IsInPit > 0 ? 1 : 0;

        protected override int GD_IsInPitLane() => data.GameNewData.Raw.Graphics.IsInPitLane > 0 ? 1 : 0;

        /// <summary>
        /// The last lap uses the same cutoff; invalid values become zero.
        /// </summary>
        protected override TimeSpan GD_LastLapTime() => TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.iLastTime >= 214748300 ? 0 : data.GameNewData.Raw.Graphics.iLastTime);

        /// <summary>
        /// The most recently completed sector's time in milliseconds. Unlike the lap times, no
        /// cutoff is applied here.
        /// </summary>
        private TimeSpan LastSectorTime() => TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.LastSectorTime);

        /// <summary>
        /// Sector splits for the lap in progress, set and cleared by PreParseData; null means the
        /// sector is not yet known.
        /// </summary>
        private TimeSpan? Sector1 = null;
        private TimeSpan? Sector2 = null;
        protected override TimeSpan? GD_Sector1Time() => Sector1;

        protected override TimeSpan? GD_Sector2Time() => Sector2;

        protected override double GD_MaxFuel() => (float)data.GameNewData.Raw.StaticInfo.MaxFuel;

        protected override double GD_MaxRpm() => data.GameNewData.Raw.StaticInfo.MaxRpm;

        [NotAvailable]
        protected override double GD_MaxTurbo() => default;

        /// <summary>
        /// Builds opponents from the broadcast car snapshot. Without both cars and a realtime
        /// update, it defers to the base implementation.
        /// </summary>
        protected override List<Opponent> GD_Opponents()
        {
            if (NewData.Raw.Cars != null && data.GameNewData.Raw.Realtime != null)
            {
                return NewData.Raw.Cars.Select(i =>
                {
                    // In race sessions positions come from the progress ordering computed on each
                    // car update; in other sessions they come from the game's own ranking.
                    bool isRace = data.GameNewData.Raw.Realtime.SessionType == RaceSessionType.Race;

                    // In spectator mode no car is marked as the player.
                    var isPlayer = !SpectatorMode && i.Value.CarIndex == data.GameNewData.Raw.Graphics.PlayerCarID;
                    // Coordinates are matched by car index through CarIDs. A missing car maps past
                    // the end of the array, so Coordinates is null.
                    var idx = Array.IndexOf(data.GameNewData.Raw.Graphics.CarIDs, i.Value.CarIndex);
                    if (idx == -1)
                        idx = 999999;
                    // Lap times default to zero when the game sends none. Each sector value is
                    // null when its split is missing.
                    return new Opponent
                    {
                        Coordinates = idx < data.GameNewData.Raw.Graphics.CarCoordinates.Length ? data.GameNewData.Raw.Graphics.CarCoordinates[idx].Coordinates().Select(coord => (double)coord).ToArray() : null,
                        Name = i.Value.CarEntry.Drivers[i.Value.DriverIndex].FirstName + " " + i.Value.CarEntry.Drivers[i.Value.DriverIndex].LastName,
                        BestLapTime = TimeSpan.FromMilliseconds(i.Value.BestSessionLap.LaptimeMS ?? 0),
                        LastLapTime = TimeSpan.FromMilliseconds(i.Value.LastLap.LaptimeMS ?? 0),
                        CurrentLap = i.Value.Laps,
                        TrackPositionPercent = i.Value.SplinePosition,                        
                        IsCarInPit = i.Value.CarLocation.ToString().ToLower().Contains("pit"),                        
                        IsCarInPitLane = i.Value.CarLocation.ToString().ToLower().Contains("pit"),                        
                        Position = isRace ? i.Value.RacePosition : i.Value.Position,                        
                        Speed = i.Value.Kmh,
                        CarNumber = i.Value.CarEntry.RaceNumber.ToString(),
                        BestLapSector1 = i.Value.BestSessionLap?.Splits[0] == null ? default(double?) : i.Value.BestSessionLap?.Splits[0],
                        BestLapSector2 = i.Value.BestSessionLap?.Splits[1] == null ? default(double?) : i.Value.BestSessionLap?.Splits[1],
                        BestLapSector3 = i.Value.BestSessionLap?.Splits[2] == null ? default(double?) : i.Value.BestSessionLap?.Splits[2],
                        LastLapSector1 = i.Value.LastLap?.Splits[0] == null ? default(double?) : i.Value.LastLap?.Splits[0],
                        LastLapSector2 = i.Value.LastLap?.Splits[1] == null ? default(double?) : i.Value.LastLap?.Splits[1],
                        LastLapSector3 = i.Value.LastLap?.Splits[2] == null ? default(double?) : i.Value.LastLap?.Splits[2],
                        IsPlayer = isPlayer
                    };
                }).ToList();
            }

            return base.GD_Opponents();
        }

        protected override int GD_PitLimiterOn() => data.GameNewData.Raw.Physics.PitLimiterOn > 0 ? 1 : 0;

        protected override int GD_Position() => data.GameNewData.Raw.Graphics.Position;

        /// <summary>
        /// Spectator mode uses the broadcast track temperature, or 0 without a broadcast update.
        /// </summary>
        protected override double GD_RoadTemperature()
        {
            if (SpectatorMode)
                return RealtimeData?.TrackTemp ?? default;
            return NewData.Raw.Physics.RoadTemp;
        }

        protected override double GD_Rpms() => data.GameNewData.Raw.Physics.Rpms;

        /// <summary>
        /// Spectator mode uses the broadcast remaining time, or zero without an update; otherwise
        /// the shared-memory milliseconds are converted.
        /// </summary>
        protected override TimeSpan GD_SessionTimeLeft()
        {
            if (SpectatorMode)
                return RealtimeData?.RemainingTime ?? default;
            return TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.SessionTimeLeft);
        }

        /// <summary>
        /// Outside spectator mode the enum prefix is stripped. For example, AC_RACE becomes "RACE".
        /// </summary>
        protected override string GD_SessionTypeName()
        {
            if (SpectatorMode)
                return (RealtimeData?.SessionType).ToString();
            return data.GameNewData.Raw.Graphics.Session.ToString().Replace("AC_", "");
        }
        protected override double GD_SpeedKmh() => data.GameNewData.Raw.Physics.SpeedKmh;

        protected override int GD_TCActive() => NewData.Raw.Physics.TC > 0 ? 1 : 0;

        [NotAvailable]
        protected override int GD_TCLevel() => NewData.Raw.Graphics.TC;

        protected override int GD_TotalLaps() => data.GameNewData.Raw.Graphics.NumberOfLaps;

        /// <summary>
        /// The game reports this literal text when there is no real configuration, so it is turned
        /// into null.
        /// </summary>
        protected override string GD_TrackConfig()
        {
            if (NewData.Raw.StaticInfo.TrackConfiguration == "track config")
                return null;
            return NewData.Raw.StaticInfo.TrackConfiguration;
        }

        /// <summary>
        /// Prefers the broadcast track name and falls back to shared memory when no track message
        /// is held.
        /// </summary>
        protected override string GD_TrackName() => TrackData?.TrackName ?? NewData.Raw.StaticInfo.Track;

        /// <summary>
        /// In spectator mode this returns null until a track message arrives, so GD_TrackLength
        /// then falls back to the broadcast track's length.
        /// </summary>
        protected override string GD_TrackId()
        {
            if (SpectatorMode)
                return TrackData?.TrackName;
            return NewData.Raw.StaticInfo.Track;
        }

        protected override double GD_Turbo() => data.GameNewData.Raw.Physics.Turbo;

        protected override double GD_TyreTemperatureFrontLeft() => data.GameNewData.Raw.Physics.TyreCoreTemperature[0];

        protected override double GD_TyreTemperatureFrontRight() => data.GameNewData.Raw.Physics.TyreCoreTemperature[1];

        protected override double GD_TyreTemperatureRearLeft() => data.GameNewData.Raw.Physics.TyreCoreTemperature[2];

        protected override double GD_TyreTemperatureRearRight() => data.GameNewData.Raw.Physics.TyreCoreTemperature[3];

        protected override double GD_TyreTemperatureFrontLeftInner() => NewData.Raw.Physics.TyreTempO[0];

        protected override double GD_TyreTemperatureFrontLeftMiddle() => NewData.Raw.Physics.TyreTempM[0];

        protected override double GD_TyreTemperatureFrontLeftOuter() => NewData.Raw.Physics.TyreTempI[0];

        protected override double GD_TyreTemperatureFrontRightInner() => NewData.Raw.Physics.TyreTempI[1];

        protected override double GD_TyreTemperatureFrontRightMiddle() => NewData.Raw.Physics.TyreTempM[1];

        protected override double GD_TyreTemperatureFrontRightOuter() => NewData.Raw.Physics.TyreTempO[1];

        protected override double GD_TyreTemperatureRearLeftInner() => NewData.Raw.Physics.TyreTempO[2];

        protected override double GD_TyreTemperatureRearLeftMiddle() => NewData.Raw.Physics.TyreTempM[2];

        protected override double GD_TyreTemperatureRearLeftOuter() => NewData.Raw.Physics.TyreTempI[2];

        protected override double GD_TyreTemperatureRearRightInner() => NewData.Raw.Physics.TyreTempI[3];

        protected override double GD_TyreTemperatureRearRightMiddle() => NewData.Raw.Physics.TyreTempM[3];

        protected override double GD_TyreTemperatureRearRightOuter() => NewData.Raw.Physics.TyreTempO[3];

        /// <summary>
        /// Dirt levels from 0 to 1 are scaled to a percentage.
        /// </summary>
        protected override double GD_TyreDirtFrontLeft() => data.GameNewData.Raw.Physics.TyreDirtyLevel[0] * 100;

        protected override double GD_TyreDirtFrontRight() => data.GameNewData.Raw.Physics.TyreDirtyLevel[1] * 100;

        protected override double GD_TyreDirtRearLeft() => data.GameNewData.Raw.Physics.TyreDirtyLevel[2] * 100;

        protected override double GD_TyreDirtRearRight() => data.GameNewData.Raw.Physics.TyreDirtyLevel[3] * 100;

        protected override double GD_TyrePressureFrontLeft() => (data.GameNewData.Raw.Physics.WheelsPressure[0]);

        protected override double GD_TyrePressureFrontRight() => (data.GameNewData.Raw.Physics.WheelsPressure[1]);

        protected override double GD_TyrePressureRearLeft() => (data.GameNewData.Raw.Physics.WheelsPressure[2]);

        protected override double GD_TyrePressureRearRight() => (data.GameNewData.Raw.Physics.WheelsPressure[3]);

        protected override double GD_TyreWearFrontLeft() => data.GameNewData.Raw.Physics.TyreWear[0];

        protected override double GD_TyreWearFrontRight() => data.GameNewData.Raw.Physics.TyreWear[1];

        protected override double GD_TyreWearRearLeft() => data.GameNewData.Raw.Physics.TyreWear[2];

        protected override double GD_TyreWearRearRight() => data.GameNewData.Raw.Physics.TyreWear[3];

        /// <summary>
        /// Hands over the snapshot made by the latest CheckGameRunning call, so it is only as fresh
        /// as that call.
        /// </summary>
        protected override ACCRawData GetNewRawData() => LastData;

        public override bool IsSpectating() => SpectatorMode;

        /// <summary>
        /// Also drives reconnection. Spectators always try to connect, and drivers try only while
        /// not paused.
        /// </summary>
        protected override bool IsGamePaused()
        {
            if (SpectatorMode)
            {
                client.AutoConnect();
                return false;
            }

            // Only the paused status counts; the client is told the game is active whenever it is
            // not paused.
            var ret = NewData.Raw.Graphics.Status == AC_STATUS.AC_PAUSE;
            this.client.SetStatus(!ret);
            if (!ret)
            {
                client.AutoConnect();
            }

            return ret;
        }

        public override int GD_TurnIndicatorLeft() => NewData.Raw.Graphics.directionLightsLeft > 0 ? 1 : 0;

        public override int GD_TurnIndicatorRight() => NewData.Raw.Graphics.directionLightsRight > 0 ? 1 : 0;

        /// <summary>
        /// Runs the full running check and forwards its result to the broadcast client.
        /// </summary>
        protected override bool IsGameRunning()
        {
            var ret = CheckGameRunning();
            this.client.SetStatus(ret);
            return ret;
        }

        /// <summary>
        /// Records sector splits as the car crosses sector boundaries. It runs on every tick, so
        /// each value is rewritten while the car stays in a sector.
        /// </summary>
        protected override void PreParseData()
        {
            if (data.GameRunning)
            {
                var sector = GD_CurrentSectorIndex();
                // In sector 2 the last completed sector is sector 1. A zero or negative time is
                // stored as null.
                if (sector == 2)
                {
                    Sector1 = LastSectorTime();
                    if (Sector1 <= TimeSpan.Zero)
                    {
                        Sector1 = null;
                    }
                }

                // In sector 3 the last completed sector is sector 2.
                if (sector == 3)
                {
                    Sector2 = LastSectorTime();
                    if (Sector2 <= TimeSpan.Zero)
                    {
                        Sector2 = null;
                    }
                }
                // Back in sector 1 a new lap has begun, so both splits are cleared.
                if (sector == 1)
                {
                    Sector1 = null;
                    Sector2 = null;
                }
            }
        }


        /// <summary>
        /// Builds LastData as a side effect, then decides whether the game is running.
        /// </summary>
        private bool CheckGameRunning()
        {
            // With no game process found, nothing is read and LastData stays as it was.
            var ret = GetGameProcess() != null;
            if (!ret)
            {
                return false;
            }

            ret = ret && datareader.IsRunning;

            if (!ret)
            {
                return false;
            }
            // The snapshot copies the concurrent car map into a plain dictionary, so later
            // broadcast inserts do not change this sample's set of cars.
            var gameData = datareader.GetData();
            LastData = new ACCRawData
            {
                StaticInfo = gameData.StaticInfo,
                Graphics = gameData.Graphics,
                Physics = gameData.Physics,
                Cars = RealtimeCarUpdates == null ? null : RealtimeCarUpdates.ToDictionary(i => i.Key, i => i.Value),
                Track = this.TrackData,
                Realtime = this.RealtimeData
            };

            // Spectators skip the packet staleness test because their data comes from the
            // broadcast feed.
            if (SpectatorMode)
                return true;

            // Marks the time of the most recent packet id change. The first reading only seeds
            // lastPacketId.
            if (LastData.Graphics.PacketId != lastPacketId && lastPacketId != null)
                lastPacketIdChange = DateTime.Now;
            lastPacketId = LastData.Graphics.PacketId;

            // Shared memory that has not changed its packet id for 10 seconds is treated as a
            // stopped game.
            ret = ret && lastPacketIdChange > DateTime.Now.AddSeconds(-10);
            return ret && LastData.Graphics.Status != AC_STATUS.AC_OFF;
        }
        /// <summary>
        /// This game needs no separate reader per port, so the call is refused.
        /// </summary>
        public IDisposable GetNewReader(int port) => throw new NotSupportedException();

        /// <summary>
        /// Starts at construction time, so the first 10 seconds count as fresh before any packet id
        /// change is seen.
        /// </summary>
        DateTime lastPacketIdChange = DateTime.Now;
        int? lastPacketId = null;

        [NotAvailable]
        protected override double GD_Handbrake() => default;
    }
}
