/*
 * Runs a timed telemetry loop for one game: each tick replaces the frame container, reads a raw
 * sample through the subclass, and fills a new status snapshot through the many GD_ accessors that
 * each game implements. After parsing it compares the previous and new snapshots to detect changes
 * of track, car, session and lap, raises the matching events, and then publishes the frame through
 * DataUpdated. Shared state lives in two places: the per-frame GameData, which is rebuilt by
 * SwapData, and the persist object, which survives across frames for lap ids, sectors, odometers
 * and tyre wear. The same pipeline can record raw samples to a telemetry file or play one back
 * instead of reading the game. SetGameName must run before Stop, recording or any car settings
 * lookup, because it creates CarManager.
 */
using GameReader;
using GameReaderCommon.Feedback;
using GameReaderCommon.GameProviders;
using GameReaderCommon.GameSettings;
using GameReaderCommon.GameSettings.Car;
using GameReaderCommon.GameSettings.Scripts;
using GameReaderCommon.Helper;
using GameReaderCommon.Providers;
using GameReaderCommon.Replays;
using LiteDB;
using log4net;
using SimHub;
using SimHub.Plugins.Styles;
using TaltaZa.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using TaltaZa;
using System.Collections.ObjectModel;



namespace GameReaderCommon
{
    public abstract partial class GameManagerBase<rawDataType, readerType, serializationType> : IGameManager, ICarManager, IGameActionsProvider
        where readerType : IDisposable
        where serializationType : new()
    {
        #region virtual
        /// <summary>
        /// Subclasses read these orientation angles from their raw data. When yaw calibration is
        /// off, ComputeWorldOrientationYaw copies the snapshot's OrientationYaw unchanged.
        /// </summary>
        protected abstract double GD_OrientationPitch();
        protected abstract double GD_OrientationRoll();
        protected abstract double GD_OrientationYaw();
        /// <summary>
        /// Both return null unless a subclass overrides them, so callers must treat null as "not
        /// reported".
        /// </summary>
        public virtual List<string> GetGameReportedPressedButtons() { return null; }
        public virtual Dictionary<int, double> GetSectorDefinitions() { return null; }
        #endregion
        /// <summary>
        /// This is passed to every new StatusData, and the fuel, distance and temperature
        /// conversion helpers read it, so changing it affects the next frame that is built.
        /// </summary>
        public GameUnitSettings GameUnitSettings { get; set; } = new GameUnitSettings();
        public abstract int GD_TurnIndicatorLeft();
        public abstract int GD_TurnIndicatorRight();
        public abstract void Exit();

        #region private
        /// <summary>
        /// SwapData replaces this object on every tick, so a reference captured earlier keeps
        /// pointing at the previous frame's container.
        /// </summary>
        protected GameData<rawDataType> data = new GameData<rawDataType>();
        /// <summary>
        /// Guards replacing and closing ReplayReader and ReplayWriter in the ReplayMode setter
        /// against ReplayLoop reading a record at the same moment.
        /// </summary>
        private object ReplayLock = new object();
        int _UDPPort;
        public Func<int> LatencyProvider = null;
        protected abstract GameReaderCommon.Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities();
        /// <summary>
        /// Throttles LowFuelLapsAlert: CheckLowFuelAlert starts it, waits for it to elapse, then
        /// resets it.
        /// </summary>
        AlertManager lowFuelAlertManager = new AlertManager();
        /// <summary>
        /// The ReplayMode setter creates a fresh instance each time recording starts, and
        /// WriteMetadata fills in its start and end dates when the writer is closed.
        /// </summary>
        private ReplayMetadata ReplayMetadata = new ReplayMetadata();
        #endregion

        /// <summary>
        /// The loop is only created here and ticks every 10 ms once enabled; nothing polls until
        /// Enabled or Start sets the timer on. The fake car and track names give the frame
        /// placeholder names until the game reports real ones.
        /// </summary>
        public GameManagerBase()
        {
            persist.FakeCarName = GetFakeName("DC_");
            persist.FakeTrackName = GetFakeName("DT_");
            timer = GameLoopFactory.CreateGameLoop();
            timer.Interval = 10;
            timer.Elapsed += PollLoop;

        }

        #region Events
        /// <summary>
        /// Each event is raised through a null check, so having no subscribers is allowed. Lap,
        /// car, track and session events are followed by a new LapId, which means handlers still
        /// see the old LapId.
        /// </summary>
        public event CarChangedDelegate CarChanged;
        public event DataUpdatedDelegate DataUpdated;
        public event GameRunningChangedDelegate GameStateChanged;
        public event NewLapDelegate NewLap;
        public event SessionRestartDelegate SessionRestart;
        public event TrackChangedDelegate TrackChanged;
        public event LowFuelLapsAlertDelegate LowFuelLapsAlert;
        public event DataSampleChangedDelegate DataSampleChanged;
        #endregion
        /// <summary>
        /// One point in the rolling window used for instant consumption: the time of the previous
        /// packet, the session odometer in metres, and the unconverted fuel level.
        /// </summary>
        class OdoData
        {
            public DateTime time;
            public double odo;
            public double fuel;
        }

        #region Properties
        /// <summary>
        /// Stays null until SetGameName runs, and Stop, CheckLowFuelAlert and SetRedlineInfos
        /// dereference it.
        /// </summary>
        public CarManager CarManager { get; private set; }

        public string DetectedInstallPath { get; set; }

        /// <summary>
        /// The flag and the loop's own Enabled state are kept in step here; ReplayLoop reasserts
        /// the loop state from this flag after every replay tick.
        /// </summary>
        public bool Enabled
        {
            get => enabled; set
            {
                enabled = value;
                timer.Enabled = value;

            }
        }

        public GameData GameData { get => data; }

        public IGameInstallManager InstallManager { get; set; }

        public rawDataType LastNetworkData { get; private set; }

        public LeaderBoardGapMode LeaderBoardGapMode { get; set; }

        /// <summary>
        /// The new mode is stored before the lock is taken, so a tick can enter ReplayLoop before
        /// the reader exists; ReplayLoop treats a null reader as "not in race". Inside the lock,
        /// the writer and reader for the mode being left are closed first, and only then is the one
        /// for the new mode opened.
        /// </summary>
        public ReplayModes ReplayMode
        {
            get => _ReplayMode; set
            {
                _ReplayMode = value;
                lock (ReplayLock)
                {
                    if (value != ReplayModes.Record)
                    {
                        // The property is cleared before the metadata is written and the writer
                        // closed, so PollLoop's null check stops any further writes once it sees
                        // null.
                        var orw = ReplayWriter;
                        ReplayWriter = null;
                        if (orw != null)
                        {
                            WriteMetadata(orw);
                            orw.Close();
                            orw = null;
                        }
                    }
                    if (value != ReplayModes.Replay)
                    {
                        var or = ReplayReader;
                        if (ReplayReader != null)
                        {
                            ReplayReader = null;
                            or.Close();
                        }
                    }


                    // A reader is opened only when RequestedReplay names an existing file;
                    // otherwise ReplayReader stays null and playback shows no race.
                    if (value == ReplayModes.Replay)
                    {
                        InitReplayReader(gameName);
                    }
                    // Recordings go to a folder named after the game, plus a subfolder for the
                    // reader subcode when one is set; for example, game "X" with subcode "Y"
                    // writes under ReplayPath\X\Y.
                    if (value == ReplayModes.Record)
                    {
                        ReplayMetadata = new ReplayMetadata();
                        InitReplayWriter(gameName + (readerSubcode == null ? string.Empty : "\\" + readerSubcode));
                    }
                    _ReplayMode = value;
                    Logging.Current.Info("Replay mode : " + value.ToString());
                }
            }
        }

        /// <summary>
        /// Metadata is written only if the writer recorded at least one sample (WriteStart has a
        /// value). It is saved beside the recording as FileName plus ".metadata", which is the name
        /// pattern GetReplays reads back.
        /// </summary>
        private void WriteMetadata(ReplayWriter<serializationType> orw)
        {
            if (orw.WriteStart != null)
            {
                this.ReplayMetadata.StartDate = orw.WriteStart.GetValueOrDefault();
                ReplayMetadata.EndDate = orw.LastWrite;
                ReplayMetadata.ToJsonFile($"{orw.FileName}.metadata");
            }
        }

        public IReplayReader<serializationType> ReplayReader { get; private set; }

        public ReplayWriter<serializationType> ReplayWriter { get; private set; }

        public ITrackStatisticsProvider TrackStatisticsProvider { get; set; }

        public IFuelStatisticsProvider FuelStatisticsProvider { get; set; }

        /// <summary>
        /// The setter truncates to whole milliseconds, so 10.9 becomes 10.
        /// </summary>
        public double UpdateInterval { get => timer.Interval; set => timer.Interval = (int)value; }

        /// <summary>
        /// The old reader is disposed before a new one is built for the new port, and its forward
        /// target list is moved onto the new reader when both readers support forwarding. The
        /// subclass must implement IUDPGame and return a readerType, or the casts throw
        /// InvalidCastException.
        /// </summary>
        public virtual int UDPPort
        {
            get
            {
                return _UDPPort;
            }
            set
            {
                var forwardTargets = new List<IPEndPoint>();
                if (datareader is IUDPForward iuf)
                    forwardTargets = iuf.UDPForwardTargets;
                if (this._UDPPort != 0 && this.datareader != null && System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                }
                this.datareader?.Dispose();

                var newreader = (this as IUDPGame).GetNewReader(value);

                if (newreader is IUDPForward iuf2)
                {
                    iuf2.UDPForwardTargets = forwardTargets;
                }
                this.datareader = (readerType)newreader;
                this._UDPPort = value;
            }
        }

        public virtual List<IPEndPoint> UDPForwardTargets
        {
            get
            {
                if (this is IUDPForward)
                {
                    return (datareader as IUDPForward).UDPForwardTargets;
                }
                return null;
            }
            set
            {
                if (this is IUDPForward)
                {
                    (datareader as IUDPForward).UDPForwardTargets = value;
                }
            }
        }

        public double MinimumTyreWear { get; set; }

        #endregion Properties

        #region Game Data Abstract

        /// <summary>
        /// These read through the current data field, so after SwapData they point at the new
        /// container's snapshots.
        /// </summary>
        protected StatusData<rawDataType> NewData { get => data.GameNewData; }
        protected StatusData<rawDataType> OldData { get => data.GameOldData; }
        public DateTime PitEnter { get; private set; }
        #endregion

        #region Public
        virtual protected FeedbackData GD_FeedbackData()
        {
            return new FeedbackData();
        }

        /// <summary>
        /// The capabilities object returned by the subclass is changed in place, with GameFeatures
        /// copied onto it before it is handed back.
        /// </summary>
        public virtual GameReaderCommon.Feedback.FeedbackCapabilities GetFeedbackCapabilities()
        {
            var capabilities = GD_GetFeedbackCapabilities();
            capabilities.GameFeatures = this.GameFeatures;
            return capabilities;
        }

        /// <summary>
        /// The name can be set once; a second call throws UnauthorizedAccessException. It also
        /// creates CarManager, whose settings are keyed by this name.
        /// </summary>
        public void SetGameName(string gameName)
        {
            if (this.gameName != null)
            {
                throw new UnauthorizedAccessException();
            }
            this.gameName = gameName;
            CarManager = new CarManager(gameName);
        }

        /// <summary>
        /// Like the game name, the subcode is set once; it adds a subfolder to the recording and
        /// replay paths.
        /// </summary>
        public void SetReaderSubCode(string code)
        {
            if (readerSubcode != null)
            {
                throw new UnauthorizedAccessException();
            }
            readerSubcode = code;
        }

        #endregion
        #region Game Data Virtual

        public virtual bool AutoInstall()
        {
            return false;
        }
        public string GameName()
        {
            return gameName;
        }

        protected virtual double? GD_AccelerationSway() => default;

        protected virtual double? GD_AccelerationHeave() => default;

        protected virtual double? GD_AccelerationSurge() => default;

        public virtual bool UseYawCalibration()
        {
            return false;
        }

        public virtual GameCar GetCar(string carCode)
        {
            return null;
        }

        public virtual bool GD_EmulateFuel()
        {
            return false;
        }

        public virtual IEnumerable<KeyValuePair<string, Action>> GetGameActions()
        {
            yield break;
        }

        /// <summary>
        /// Every lap, car, track, session or state event ends here, so each new lap starts with a
        /// fresh id, no sector times and a zero top speed.
        /// </summary>
        private void ResetLapId()
        {
            persist.LapId = Guid.NewGuid();
            persist.SectorTimes.Clear();
            persist.LapMaxSpeed = 0;
        }

        /// <summary>
        /// The process scan runs only when no process is cached or exit events could not be enabled
        /// on it, and at most once every 2 s. Names are tried in the order of the processes array
        /// and the first match wins. If enabling EnableRaisingEvents throws, the error is swallowed
        /// and the process is still returned. Because the flag stays false, the next call after 2 s
        /// scans again.
        /// </summary>
        public Process GetGameProcess()
        {
            if (lastprocess == null || !lastprocess.EnableRaisingEvents)
            {

                if ((DateTime.Now - lastCheck).TotalMilliseconds > 2000)
                {
                    var oldprocess = lastprocess;
                    var processes = Process.GetProcesses();
                    foreach (var p in this.processes)
                    {
                        lastprocess = GetProcess(processes, p);
                        if (lastprocess != null)
                        {
                            if (oldprocess == null || oldprocess.EnableRaisingEvents)
                            {

                                try
                                {
                                    lastprocess.EnableRaisingEvents = true;

                                    // When the game exits, the cached Process is disposed and
                                    // cleared, so the next call scans again without waiting for a
                                    // failed check.
                                    lastprocess.Exited += (a, b) =>
                                    {
                                        lastprocess.Dispose();
                                        lastprocess = null;
                                    };
                                }
                                catch
                                {

                                }
                                break;
                            }
                        }
                    }
                    // Every Process object from the scan except the one kept is disposed right
                    // away, which avoids holding handles for all running processes.
                    foreach (var p in processes)
                    {
                        if (p != lastprocess) p.Dispose();
                    }
                    if (oldprocess != lastprocess)
                    {
                        oldprocess?.Dispose();
                        oldprocess = null;
                    }
                    lastCheck = DateTime.Now;
                }
            }
            return lastprocess;
        }

        public virtual IEnumerable<string> GetProcesseNames()
        {
            return this.processes;
        }

        /// <summary>
        /// Names are merged, lowercased and de-duplicated, so adding "Game" when "game" is already
        /// listed leaves a single entry. GetProcess compares without regard to case anyway. A null
        /// array throws from Union.
        /// </summary>
        public virtual void AddProcessNames(string[] names)
        {
            this.processes = names.Union(this.processes).Select(i => i.ToLower()).Distinct().ToArray();
        }

        public object GetRawDataSample()
        {
            return GetDataSample();
        }

        public virtual GameTrack GetTrack(string trackCode)
        {
            return null;
        }

        /// <summary>
        /// The event fires before the lap id is reset, so handlers still see the old LapId. Passing
        /// null signals that the car is gone.
        /// </summary>
        public void RaiseCarChanged(string newCar)
        {
            CarChanged?.Invoke(newCar, this);
            ResetLapId();
        }

        public void RaiseDataUpdated(ref GameData data)
        {
            DataUpdated?.Invoke(data, this);
        }

        /// <summary>
        /// Sector data, the session id, the green-flag limiter and the lap-invalid latch are reset
        /// before handlers run, so handlers already see the new session state.
        /// </summary>
        public void RaiseGameStateChanged(bool running)
        {
            persist.ResetLapSectors();
            persist.ResetSessionId();
            GreenLimiter.reset();
            lapInvalidated = false;
            GameStateChanged?.Invoke(running, this);
            ResetLapId();
        }

        public void RaiseDataSampleChanged(object rawData)
        {
            DataSampleChanged?.Invoke(this, rawData);
        }

        /// <summary>
        /// The order matters. AddLapHistoryEntry records the lap and clears the sector times. Tyre
        /// wear is then shifted, with the previous lap-end values moving into the "2" slots and the
        /// current wear becoming the new lap-end values. SetTyreWearStatistics computes the per-lap
        /// difference, SetSectorData publishes the sector view of the finished lap, and only then
        /// are handlers notified and the lap id renewed.
        /// </summary>
        public void RaiseNewLap(int completedLapNumber, bool testLap)
        {
            var lhe = AddLapHistoryEntry(testLap);
            Logging.Current.Info($"New {(testLap ? "in" : "")}valid lap detected : {lhe.Laptime}, (LapId :{lhe.LapId})");
            try
            {
                // The file path is relative to the working directory, and one JSON line is written
                // per lap. Any write failure is ignored, so logging never blocks the lap event.
                File.AppendAllText("Logs\\LapLog.txt", Newtonsoft.Json.JsonConvert.SerializeObject(lhe) + "\r\n");
            }
            catch { }
            persist.LastLapTyreWearFrontLeft2 = persist.LastLapTyreWearFrontLeft;
            persist.LastLapTyreWearFrontRight2 = persist.LastLapTyreWearFrontRight;
            persist.LastLapTyreWearRearLeft2 = persist.LastLapTyreWearRearLeft;
            persist.LastLapTyreWearRearRight2 = persist.LastLapTyreWearRearRight;
            persist.LastLapTyreWearFrontLeft = data.NewData.TyreWearFrontLeft;
            persist.LastLapTyreWearFrontRight = data.NewData.TyreWearFrontRight;
            persist.LastLapTyreWearRearLeft = data.NewData.TyreWearRearLeft;
            persist.LastLapTyreWearRearRight = data.NewData.TyreWearRearRight;
            SetTyreWearStatistics();
            SetSectorData();
            NewLap?.Invoke(completedLapNumber, testLap, this);
            ResetLapId();
        }

        protected void SetSectorTime(int currentSectorIndex, TimeSpan slt)
        {
            persist.StoreStectorTime(currentSectorIndex, slt);
        }

        public void RaiseSessionRestart()
        {
            SessionRestart?.Invoke(this);
            ResetLapId();
        }

        public void RaiseTrackChanged(string newTrack)
        {
            TrackChanged?.Invoke(newTrack, this);
            ResetLapId();
        }

        public void ResetMaxSpeed()
        {
            persist.SessionMaxSpeed = 0;
        }

        public virtual int? GD_SpotterCarLeft() => default;
        public virtual int? GD_SpotterCarRight() => default;

        /// <summary>
        /// Start only enables the loop; nothing else is initialised here.
        /// </summary>
        public virtual void Start()
        {
            Enabled = true;
        }

        /// <summary>
        /// The loop is stopped first so no tick runs while car settings are saved and the replay
        /// files are closed. The writer gets its metadata before closing, as in the ReplayMode
        /// setter. CarManager must exist, so SetGameName has to have run.
        /// </summary>
        public void Stop()
        {
            Enabled = false;
            CarManager.Save();
            if (ReplayWriter != null)
            {
                WriteMetadata(ReplayWriter);
                ReplayWriter.Close();
            }
            if (ReplayReader != null)
            {
                ReplayReader.Close();
            }
            Exit();
        }

        public virtual double[] ToAbsoluteCoordinates(double[] source)
        {
            return source;
        }

        /// <summary>
        /// A restart is assumed in two cases: the lap number goes down while no best lap exists,
        /// for example lap 5 then lap 1 with a zero best; or a positive best lap time grows, for
        /// example 1:30 then 1:32. Session, sector, limiter, invalid-lap and pit-stop state is
        /// cleared before the event is raised, and a failing handler is only logged.
        /// </summary>
        protected virtual void CheckSessionRestart()
        {

            if (data.GameOldData != null)
            {
                int oldLap = data.GameOldData.CurrentLap;
                int newLap = data.GameNewData.CurrentLap;
            }
            if (data.GameOldData != null
                && (
                (data.GameOldData.CurrentLap > data.GameNewData.CurrentLap && data.NewData.BestLapTime <= TimeSpan.Zero)
                ||
                (data.OldData.BestLapTime > TimeSpan.Zero && data.OldData.BestLapTime < data.NewData.BestLapTime)
                ))
            {
                persist.ResetSessionId();
                persist.ResetLapSectors();
                GreenLimiter.reset();
                lapInvalidated = false;
                LastPitStopDuration = 0;
                SecureDo(() => RaiseSessionRestart());
            }
        }

        protected virtual double[] GD_RelativeCarCoordinates()
        {
            return null;
        }

        /// <summary>
        /// By default the car id is the model name and the track id is the track name, unless a
        /// game overrides them.
        /// </summary>
        protected virtual string GD_CarId() => GD_CarModel();
        protected virtual bool GD_MapAllowed() => true;
        protected virtual double? GD_EstimatedFuelRemaingLaps() => default;
        protected virtual List<Opponent> GD_Opponents() => new List<Opponent>();

        /// <summary>
        /// The engine counts as on above 300 rpm, so 250 rpm gives 0. The started check uses the
        /// same threshold, so by default both flags agree.
        /// </summary>
        [Computed]
        protected virtual int GD_EngineIgnitionOn()
        {
            return GD_Rpms() > 300 ? 1 : 0;
        }

        [Computed]
        protected virtual int GD_EngineStarted()
        {
            return GD_EngineIgnitionOn() > 0 && GD_Rpms() > 300 ? 1 : 0;
        }

        protected virtual TimeSpan? GD_Sector1Time() => default;
        protected virtual string GD_TrackId() => GD_TrackName();

        #endregion GameData

        #region Abstract Methods
        public abstract bool IsGameInRace();
        public abstract rawDataType GetDataSample();
        protected abstract rawDataType DeSerialize(ref serializationType value);

        #endregion Abstract Methods

        #region Data Methods

        protected abstract int GD_ABSActive();

        protected abstract int GD_ABSLevel();

        protected abstract double GD_AirTemperature();

        protected abstract TimeSpan? GD_AllTimeBest();

        protected abstract TimeSpan GD_BestLapTime();

        protected abstract double GD_Brake();

        protected abstract double GD_Handbrake();

        protected abstract double? GD_BrakeBias();

        protected abstract double GD_BrakeTemperatureFrontLeft();

        protected abstract double GD_BrakeTemperatureFrontRight();

        protected abstract double GD_BrakeTemperatureRearLeft();

        protected abstract double GD_BrakeTemperatureRearRight();

        protected abstract double[] GD_CarCoordinates();

        protected abstract double GD_CarDamage1();

        protected abstract double GD_CarDamage2();

        protected abstract double GD_CarDamage3();

        protected abstract double GD_CarDamage4();

        protected abstract double GD_CarDamage5();

        protected abstract string GD_CarModel();

        protected abstract double GD_Clutch();

        protected abstract int GD_CompletedLaps();

        protected abstract TimeSpan GD_CurrentLapTime();

        protected abstract int GD_CurrentSectorIndex();

        protected abstract double? GD_DeltaToAllTimeBest();

        protected abstract double? GD_DeltaToSessionBest();

        protected abstract int GD_DRSAvailable();

        protected abstract int GD_DRSEnabled();

        protected abstract double GD_EngineTorque();

        protected abstract int GD_Flag_Orange();

        protected abstract int GD_Flag_Black();

        protected abstract int GD_Flag_Blue();

        protected abstract int GD_Flag_Checkered();

        protected abstract int GD_Flag_Green();

        protected abstract int GD_Flag_White();

        protected abstract int GD_Flag_Yellow();

        protected abstract double GD_Fuel();

        protected abstract string GD_Gear();

        protected abstract int GD_IsInPit();

        protected abstract int GD_IsInPitLane();

        protected abstract TimeSpan GD_LastLapTime();

        protected abstract int GD_MaxGears();

        protected abstract double GD_MaxFuel();

        protected abstract double GD_MaxRpm();

        protected abstract double GD_MaxTurbo();

        protected abstract double GD_OilPressure();

        protected abstract double GD_OilTemperature();

        protected abstract int GD_PitLimiterOn();

        protected abstract int GD_Position();

        protected abstract double GD_RoadTemperature();

        protected abstract double GD_Rpms();

        protected abstract TimeSpan? GD_Sector2Time();

        protected abstract TimeSpan GD_SessionTimeLeft();

        protected abstract string GD_SessionTypeName();

        protected abstract double GD_SpeedKmh();

        protected abstract int GD_TCActive();
        protected abstract int? GD_EngineMap();
        protected abstract int GD_TCLevel();

        protected abstract double GD_Throttle();

        protected abstract int GD_TotalLaps();

        protected abstract string GD_TrackConfig();

        protected abstract double GD_TrackLength();

        protected abstract string GD_TrackName();

        protected abstract double GD_Turbo();

        protected abstract double GD_TyreDirtFrontLeft();

        protected abstract double GD_TyreDirtFrontRight();

        protected abstract double GD_TyreDirtRearLeft();

        protected abstract double GD_TyreDirtRearRight();

        protected abstract double GD_TyrePressureFrontLeft();

        protected abstract double GD_TyrePressureFrontRight();

        protected abstract double GD_TyrePressureRearLeft();

        protected abstract double GD_TyrePressureRearRight();

        protected abstract double GD_TyreTemperatureFrontLeft();

        protected abstract double GD_TyreTemperatureFrontLeftInner();

        protected abstract double GD_TyreTemperatureFrontLeftMiddle();

        protected abstract double GD_TyreTemperatureFrontLeftOuter();

        protected abstract double GD_TyreTemperatureFrontRight();

        protected abstract double GD_TyreTemperatureFrontRightInner();

        protected abstract double GD_TyreTemperatureFrontRightMiddle();

        protected abstract double GD_TyreTemperatureFrontRightOuter();

        protected abstract double GD_TyreTemperatureRearLeft();

        protected abstract double GD_TyreTemperatureRearLeftInner();

        protected abstract double GD_TyreTemperatureRearLeftMiddle();

        protected abstract double GD_TyreTemperatureRearLeftOuter();

        protected abstract double GD_TyreTemperatureRearRight();

        protected abstract double GD_TyreTemperatureRearRightInner();

        protected abstract double GD_TyreTemperatureRearRightMiddle();

        protected abstract double GD_TyreTemperatureRearRightOuter();

        protected abstract double GD_TyreWearFrontLeft();

        protected abstract double GD_TyreWearFrontRight();

        protected abstract double GD_TyreWearRearLeft();

        protected abstract double GD_TyreWearRearRight();

        protected abstract double GD_WaterTemperature();

        protected abstract rawDataType GetNewRawData();

        protected abstract bool IsGameInMenus();

        protected abstract bool IsGamePaused();

        protected abstract bool IsGameRunning();

        protected abstract void PreParseData();

        protected abstract serializationType Serialize(ref rawDataType value);

        protected abstract double GD_TrackPositionPercent();

        public virtual bool IsSpectating()
        {
            return false;
        }

        #endregion Data Methods

        #region Methods


        /// <summary>
        /// Each tick either hands off to ReplayLoop or reads the live game. The paused flag is read
        /// before SwapData because the new container starts with GamePaused unset. While the game
        /// runs and is in a race and not paused, the sample is recorded, parsed by the subclass and
        /// then the base, checked for changes in a fixed order, and published. Exceptions are
        /// logged and the next tick runs as usual.
        /// </summary>
        protected void PollLoop(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (ReplayMode == ReplayModes.Replay)
                {
                    ReplayLoop();
                    return;
                }
                var paused = data?.GamePaused == true;
                SwapData();
                bool isInRace = false;
                if (IsGameRunning())
                {
                    // The raw sample is taken once per tick, and every later GD_ call parses this
                    // same snapshot.
                    data.GameNewData = new StatusData<rawDataType>(GameUnitSettings) { Raw = GetNewRawData() };
                    isInRace = IsGameInRace();
                    if (isInRace)
                    {
                        data.IsGameInRace = isInRace;
                        var gp = IsGamePaused();
                        #region Log pause
                        // Only changes between the previous frame's pause flag and the current one
                        // are logged, not every paused tick.
                        if (paused != gp)
                        {
                            if (gp)
                                Logging.Current.Info("Game paused : true");
                            else
                                Logging.Current.Info("Game paused : false");
                        }
                        #endregion Log pause
                        if (!gp)
                        {
                            data.GamePaused = gp;
                            data.Spectating = IsSpectating();
                            SetGameState(true);
                            // The raw sample is written before PreParseData, so a replay feeds the
                            // same input through the full parse again.
                            if (ReplayMode == ReplayModes.Record && ReplayWriter != null)
                            {
                                var cr = data.GameNewData.Raw;
                                ReplayWriter.Write(Serialize(ref cr));
                            }
                            // Subclass parsing runs before the base's derived values. The track
                            // and car checks run before the session restart and lap checks, and
                            // the low-fuel alert and DataUpdated come last, so handlers see a
                            // fully built frame.
                            PreParseData();
                            PreParseDataBase();
                            CheckTrackChanged();
                            CheckCarChanged();
                            CheckSessionRestart();
                            CheckLapChanged();
                            CheckLowFuelAlert();
                            SendDataUpdatedEvent();
                        }
                        else if (gp && data.OldData != null)
                        {
                            data.GamePaused = gp;
                            data.GameNewData = data.GameOldData;
                            SendDataUpdatedEvent();
                        }
                    }
                }
                if (!isInRace)
                {
                    if (data.IsGameInRace)
                    {
                        RaiseTrackChanged(null);
                        RaiseCarChanged(null);
                        data.IsGameInRace = isInRace;
                        persist.FakeCarName = GetFakeName("DC_");
                        persist.FakeTrackName = GetFakeName("DT_");
                    }

                    // Outside a race the new snapshot is null, so DataUpdated handlers must accept
                    // a frame without current data.
                    SetGameState(false);
                    data.GameNewData = null;
                    SendDataUpdatedEvent();
                }

            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex.ToString());
            }
        }

        /// <summary>
        /// A repeat setting of 0 or less is raised to 1. The alert runs only while the car's fuel
        /// alert flag is on. Each time it elapses, it is reset before the event passes on the
        /// remaining-laps figure.
        /// </summary>
        private void CheckLowFuelAlert()
        {
            lowFuelAlertManager.AlertRecurency = Math.Max(1, CarManager.GameSettings.RepeatLowFuelAlertEvery);

            this.lowFuelAlertManager.Started = data.NewData.CarSettings_FuelAlertActive > 0;
            if (lowFuelAlertManager.Elapsed)
            {
                this.lowFuelAlertManager.Reset();
                LowFuelLapsAlert?.Invoke(data.NewData.CarSettings_FuelAlertFuelRemainingLaps, this);
            }
        }
        protected virtual double GD_ERSMax() => 0;
        protected virtual double GD_ERSStored() => 0;
        protected virtual double GD_Redline() => 0;

        /// <summary>
        /// Car settings are fetched, or registered from the current values, through EnsureCar. Each
        /// override then replaces the game value, for example MaxRpm 8000 with RedLinePercent 95
        /// and no override gives a 7600 redline. The shift lights are bands below the gear redline:
        /// with 8000 max, ShiftLight1 5 and ShiftLight2 3, sl1 is 400 and sl2 is 240. With a 7600
        /// gear redline, light 1 uses the range 6960 to 7360 and light 2 uses 7360 to 7600.
        /// </summary>
        private void SetRedlineInfos()
        {
            CarSettings carSettings = CarManager.EnsureCar(data.NewData.CarId, data.NewData.CarModel, data.NewData.MaxRpm, data.NewData.MaxFuel, data.NewData.Gear, data.NewData.Redline);
            var globalsettings = CarManager.GameSettings;
            data.NewData.CarSettings_MaxRPM = carSettings.OverrideMaxRpm ? carSettings.MaxRpm : data.NewData.MaxRpm;
            data.NewData.CarSettings_MaxFUEL = carSettings.OverrideMaxFuel ? carSettings.MaxFuel : data.NewData.MaxFuel;
            data.NewData.CarSettings_RedLineRPM = carSettings.OverrideRedline ? carSettings.Redline : data.NewData.MaxRpm * globalsettings.RedLinePercent / 100;
            data.NewData.CarSettings_CurrentGearRedLineRPM = GetCurentGearRedlineRPM(carSettings, globalsettings);
            // The value holds absolute rpm when the redline is overridden and a percentage
            // otherwise, so consumers must check the override flag.
            data.NewData.CarSettings_RPMRedLineSetting = carSettings.OverrideRedline ? carSettings.Redline : globalsettings.RedLinePercent;
            data.NewData.CarSettings_RPMRedLinePerGearOverride = carSettings.EnablePerGearRedline ? 1 : 0;
            data.NewData.CarSettings_CurrentDisplayedRPMPercent = Math.Max(0, 0d.Offset(data.NewData.CarSettings_MaxRPM, data.NewData.Rpms)) * 100;
            data.NewData.CarSettings_RPMRedLineReached = (data.NewData.CarSettings_CurrentGearRedLineRPM <= data.NewData.Rpms && data.NewData.CarSettings_MaxRPM > 0) ? 1 : 0;
            data.NewData.CarSettings_RedLineDisplayedPercent = Math.Max(0, 0d.Offset(data.NewData.CarSettings_MaxRPM, data.NewData.CarSettings_CurrentGearRedLineRPM)) * 100;
            var sl1 = data.NewData.CarSettings_MaxRPM * globalsettings.ShiftLight1 / 100;
            var sl2 = data.NewData.CarSettings_MaxRPM * globalsettings.ShiftLight2 / 100;
            data.NewData.CarSettings_RPMShiftLight1 = (data.NewData.CarSettings_CurrentGearRedLineRPM - sl1 - sl2).Offset(data.NewData.CarSettings_CurrentGearRedLineRPM - sl2, data.NewData.Rpms);
            data.NewData.CarSettings_RPMShiftLight2 = (data.NewData.CarSettings_CurrentGearRedLineRPM - sl2).Offset(data.NewData.CarSettings_CurrentGearRedLineRPM, data.NewData.Rpms);
            GetMaxGear(carSettings);
        }

        /// <summary>
        /// The gear redline is chosen in this order: a per-gear value when per-gear mode is on and
        /// the gear has one; otherwise, when per-gear mode is off, a percentage of the redline the
        /// game reports (for example 7000 at 98 gives 6860); then the global percentage of MaxRpm
        /// unless the redline is overridden; and finally the car's override. Per-gear mode with no
        /// entry for the gear skips the game-reported branch.
        /// </summary>
        private double GetCurentGearRedlineRPM(CarSettings carSettings, GameSettings.Car.GameSettings globalsettings)
        {
            if (carSettings.EnablePerGearRedline)
            {
                var gearredline = carSettings.GetRedline(data.NewData.Gear);
                if (gearredline != null)
                    return gearredline.Value;
            }
            else if (data.NewData.Redline > 0 && globalsettings.SyncPerGearRedlineFromGameWhenPossible)
            {
                return data.NewData.Redline * globalsettings.PercentOfGameReportedRedline / 100;
            }
            if (!carSettings.OverrideRedline)
                return data.NewData.MaxRpm * globalsettings.RedLinePercent / 100;
            return carSettings.Redline;
        }

        /// <summary>
        /// The factor is the standard litre-to-US-gallon ratio when the local unit is gallons, and
        /// 1 otherwise. Every fuel value read from the game is multiplied by it.
        /// </summary>
        private double GetFuelConvertRatio()
        {
            var result = 1.0;
            if (GameUnitSettings.LocalFuelUnit == LocalFuelUnit.Gallons)
            {
                result = 0.264172;
            }


            return result;
        }

        /// <summary>
        /// With real fuel, the level is read from the game and converted. With emulated fuel, the
        /// tank is fixed at 100 and drains in proportion to time, rpm and throttle: 0.01 s at 6000
        /// rpm and full throttle gives 0.01*6000*100/100*0.005/1000 = 0.0003. On the first frame
        /// FuelRaw starts at 100 and Fuel keeps its default.
        /// </summary>
        private void ComputreFuelStatsAndOdo()
        {
            double ftr = GetFuelConvertRatio();
            if (!GD_EmulateFuel())
            {
                data.NewData.MaxFuel = GD_MaxFuel() * ftr;
                data.NewData.Fuel = GD_Fuel() * ftr;
                data.NewData.FuelRaw = GD_Fuel();
            }
            else
            {
                data.NewData.MaxFuel = 100;
                if (OldData != null)
                {

                    double oldFuel = OldData.FuelRaw;
                    var delta = data.NewData.PacketTime - OldData.PacketTime;
                    data.NewData.FuelRaw = oldFuel - delta.TotalSeconds * data.NewData.Rpms * data.NewData.Throttle / 100 * 0.005 / 1000;
                    data.NewData.Fuel = data.NewData.FuelRaw * ftr;
                }
                else
                {
                    data.NewData.FuelRaw = 100;
                }
            }
            // FuelRaw is compared with the unconverted maximum, so the percentage does not
            // depend on the fuel unit.
            if (data.NewData != null && data.NewData.MaxFuel > 0)
            {
                data.NewData.FuelPercent = data.NewData.FuelRaw / (GD_EmulateFuel() ? data.NewData.MaxFuel : GD_MaxFuel()) * 100;
            }

            // Stint distance is cleared on every frame spent in the pits or pit lane, so a stint
            // counts from pit exit.
            if (data.NewData.IsInPit > 0 || data.NewData.IsInPitLane > 0)
            {
                persist.StintOdo = 0;
            }
            // Distance is added with the trapezoid rule, and only when both frames are moving and
            // less than 1 s apart, so pauses and gaps add nothing. For example, 100 and 110 km/h
            // over 0.01 s add 105*(0.01/3600)*1000 ≈ 0.29 m.
            if (data.OldData != null && !data.GamePaused && data.OldData.SpeedKmh > 0 && data.NewData.SpeedKmh > 0)
            {
                if ((data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds < 1)
                {
                    var odopart = (data.OldData.SpeedKmh + data.NewData.SpeedKmh) / 2 * (data.NewData.PacketTime - data.OldData.PacketTime).TotalHours * 1000; // in metres
                    this.persist.SessionOdo += odopart;
                    this.persist.StintOdo += odopart;
                    // The window keeps about 20 s of samples. The sample just added can never be
                    // removed, since its time equals the cut-off time, so First() always has an
                    // element.
                    var q = new OdoData() { fuel = data.NewData.FuelRaw, odo = persist.SessionOdo, time = data.OldData.PacketTime };
                    odoSamples.Enqueue(q);
                    while (odoSamples.Count > 0 && (data.OldData.PacketTime - odoSamples.Peek().time).TotalSeconds > 20)
                    {
                        odoSamples.Dequeue();
                    }
                    var old = odoSamples.First();
                    var odovariation = q.odo - old.odo;
                    var fuelvariation = -(q.fuel - old.fuel);
                    var tv = q.time - old.time;

                    // Consumption is computed only when distance grew and fuel fell, so refuelling
                    // or standing still leaves the values at their defaults. For example, 0.5 fuel
                    // over 2000 m gives 0.5/2000*1000*100 = 25 L/100km, which is about 11.3 miles
                    // per imperial gallon.
                    if (odovariation > 0 && fuelvariation > 0)
                    {
                        data.NewData.InstantConsumption_L100KM = (fuelvariation / odovariation * 1000) * 100;
                        data.NewData.InstantConsumption_MPG_UK = 454.60900000000004 / (1.609344 * data.NewData.InstantConsumption_L100KM);
                        data.NewData.InstantConsumption_MPG_US = 378.5411784 / (1.609344 * data.NewData.InstantConsumption_L100KM);
                    }
                }
            }
            data.NewData.SessionOdo = persist.SessionOdo;
            data.NewData.SessionOdo = ToLocalSpeedUnit(persist.SessionOdo);
            data.NewData.StintOdo = persist.StintOdo;
            data.NewData.StintOdoLocalUnit = ToLocalSpeedUnit(data.NewData.StintOdo);
        }

        /// <summary>
        /// Non-metre units multiply by the kilometre-to-mile factor, so 1000 becomes about 621.37.
        /// </summary>
        private double ToLocalSpeedUnit(double value)
        {
            if (GameUnitSettings.LocalSpeedUnit == LocalSpeedUnit.Meter) return value;
            else return value * 0.6213712096214294;
        }

        /// <summary>
        /// Sectors 1 and 2 come from the game, and the splits of the current lap are read back from
        /// persist. Because RaiseNewLap calls this after the lap was added to history, the "last
        /// lap" values describe the lap just completed.
        /// </summary>
        private void SetSectorData()
        {
            data.NewData.CurrentSectorIndex = GD_CurrentSectorIndex();
            TimeSpan? s1t = GD_Sector1Time();
            TimeSpan? s2t = GD_Sector2Time();
            persist.StoreStectorTime(1, s1t);
            persist.StoreStectorTime(2, s2t);
            data.NewData.SectorDetails = persist.SectorTimes.Select(i => i.Value).ToList().AsReadOnly();
            data.NewData.Sector1Time = persist.GetCurrentLapSectorSplit(1);
            data.NewData.Sector2Time = persist.GetCurrentLapSectorSplit(2);
            data.NewData.LastSectorTime = persist.GetLastSectorTime();

            LapHistoryEntry lastlap = persist.SessionLapHistory.LastOrDefault();
            data.NewData.Sector1LastLapTime = lastlap?.GetSectorTime(1);
            data.NewData.Sector2LastLapTime = lastlap?.GetSectorTime(2);
            data.NewData.Sector3LastLapTime = lastlap?.GetSectorTime(3);

            var bestlap = persist.GetSessionBestLap();
            data.NewData.Sector1BestLapTime = bestlap?.GetSectorTime(1);
            data.NewData.Sector2BestLapTime = bestlap?.GetSectorTime(2);
            data.NewData.Sector3BestLapTime = bestlap?.GetSectorTime(3);

            data.NewData.Sector1BestTime = persist.GetBestSectorTime(1);
            data.NewData.Sector2BestTime = persist.GetBestSectorTime(2);
            data.NewData.Sector3BestTime = persist.GetBestSectorTime(3);
        }

        /// <summary>
        /// With calibration, heading comes from the car's movement across the last three positions
        /// in the x/z plane. It is updated only after more than 0.25 units of travel, so a
        /// stationary car keeps its previous heading. AngleBetween gives -180..180 measured from
        /// (0,-1), and adding 180 shifts this to 0..360; moving along -z gives 180.
        /// </summary>
        private void ComputeWorldOrientationYaw()
        {
            if (UseYawCalibration() && data.NewData.CarCoordinates != null)
            {
                _prevcoordines.Enqueue(data.NewData.CarCoordinates);
                if (_prevcoordines.Count > 3)
                {
                    _prevcoordines.Dequeue();
                }
                if (Distance(_prevcoordines.Last(), _prevcoordines.First()) > 0.25)
                {
                    LastYawAngle = 180 + Vector.AngleBetween(new Vector(0, -1), new Vector(_prevcoordines.Last()[0] - _prevcoordines.First()[0], _prevcoordines.Last()[2] - _prevcoordines.First()[2]));
                }

                data.NewData.OrientationYawWorld = LastYawAngle;
            }
            else
            {
                data.NewData.OrientationYawWorld = data.NewData.OrientationYaw;
            }
        }

        /// <summary>
        /// Maps an angle into (-180, 180]: 270 becomes -90 and -190 becomes 170. Adding 3600 first
        /// keeps the remainder positive for inputs above -3600.
        /// </summary>
        double normalizeAngle(double v)
        {
            v = (v + 3600) % 360;
            if (v > 180) v -= 360;
            return v;
        }

        /// <summary>
        /// Each wheel's running minimum and maximum are carried over from the previous frame, and a
        /// reading of exactly 0 is skipped. Landing forces are computed only once a previous frame
        /// exists; front uses wheels 0 and 1, rear uses wheels 2 and 3.
        /// </summary>
        private void ComputeSuspensionPositionData()
        {
            for (int i = 0; i < 4; i++)
            {
                if (data.NewData.FeedbackData.SuspensionPosition[i] != 0)
                {
                    data.NewData.FeedbackData.SuspensionPositionMax[i] = Math.Max(data.OldData?.FeedbackData?.SuspensionPositionMax[i] ?? data.NewData.FeedbackData.SuspensionPosition[i], data.NewData.FeedbackData.SuspensionPosition[i]);
                    data.NewData.FeedbackData.SuspensionPositionMin[i] = Math.Min(data.OldData?.FeedbackData?.SuspensionPositionMin[i] ?? data.NewData.FeedbackData.SuspensionPosition[i], data.NewData.FeedbackData.SuspensionPosition[i]);

                }

            }
            if (data.OldData != null)
            {
                data.NewData.FeedbackData.LandingFrontForce = Math.Max(IsLanding(0), IsLanding(1));
                data.NewData.FeedbackData.LandingRearForce = Math.Max(IsLanding(2), IsLanding(3));
            }
        }
        /// <summary>
        /// Straight-line distance in three dimensions; both arrays need at least three elements.
        /// </summary>
        static double Distance(double[] a, double[] b) => (double)Math.Sqrt(Math.Pow(b[0] - a[0], 2) + Math.Pow(b[1] - a[1], 2) + Math.Pow(b[2] - a[2], 2));
        /// <summary>
        /// Spotter values from the game win whenever either side is reported, with the missing side
        /// set to 0. Otherwise, above 5 km/h and not in reverse, the nearest opponent within 10
        /// units in each side's angle band is used, and the draft estimate is taken from cars
        /// within 30 degrees ahead and 80 units.
        /// </summary>
        private void SetSpotterData()
        {
            int? sl = GD_SpotterCarLeft();
            int? sr = GD_SpotterCarRight();
            if (sl != null || sr != null)
            {
                data.NewData.SpotterCarLeft = sl.GetValueOrDefault();
                data.NewData.SpotterCarRight = sr.GetValueOrDefault();
            }
            else if (data.NewData.SpeedKmh > 5 && data.NewData.Gear != "R")
            {
                var cnd = data.NewData.Opponents.Where(i => !i.IsPlayer && i.RelativeVectorAngleToPlayer.IsBetween(-45, -135) && i.RelativeVectorLengthToPlayer < 10).OrderBy(i => i.RelativeVectorLengthToPlayer).FirstOrDefault();
                var cnr = data.NewData.Opponents.Where(i => !i.IsPlayer && i.RelativeVectorAngleToPlayer.IsBetween(45, 135) && i.RelativeVectorLengthToPlayer < 10).OrderBy(i => i.RelativeVectorLengthToPlayer).FirstOrDefault();

                data.NewData.SpotterCarLeft = cnd == null ? 0 : 1;
                data.NewData.SpotterCarRight = cnr == null ? 0 : 1;

                data.NewData.SpotterCarLeftDistance = cnd == null ? 0 : cnd.RelativeVectorLengthToPlayer;
                data.NewData.SpotterCarRightDistance = cnr == null ? 0 : cnr.RelativeVectorLengthToPlayer;

                data.NewData.SpotterCarLeftAngle = cnd == null ? 0 : cnd.RelativeVectorAngleToPlayer;
                data.NewData.SpotterCarRightAngle = cnr == null ? 0 : cnr.RelativeVectorAngleToPlayer;
                var opps = data.NewData.Opponents.Where(i => !i.IsPlayer && i.RelativeVectorAngleToPlayer.IsBetween(-30, 30) && i.RelativeVectorLengthToPlayer < 80);
                if (opps.Any())
                {
                    data.NewData.DraftEstimate = opps.Max(GetDraftValue).Clamp(0, 1);
                }
            }
        }

        /// <summary>
        /// The first factor uses the opponent's absolute angle with Offset over 2..20. The second
        /// uses the distance with Offset over 2..60, clamped to 0..1 and squared. Their product is
        /// also stored on the opponent, so each call made by Max updates that opponent.
        /// </summary>
        private double GetDraftValue(Opponent arg)
        {
            double distanceFactor = 1 - 2d.Offset(20, Math.Abs(arg.RelativeVectorAngleToPlayer));
            double angleFactor = Math.Pow((1 - 2d.Offset(60, Math.Abs(arg.RelativeVectorLengthToPlayer))).Clamp(0, 1), 2);
            arg.DraftEstimate = distanceFactor * angleFactor;

            return arg.DraftEstimate;
        }

        /// <summary>
        /// Keeps the last three positions for the wheel and returns 0 until three are held or below
        /// 60 km/h. Otherwise it returns the spread divided by 80, so readings 10, 40 and 50 give
        /// 0.5. The queue is filled even at low speed, so the history stays current.
        /// </summary>
        private double IsLanding(int basedix)
        {
            int len = 3;
            oldSuspensionPosition[basedix].Enqueue(data.NewData.FeedbackData.SuspensionPosition[basedix]);
            while (oldSuspensionPosition[basedix].Count > len)
            {
                oldSuspensionPosition[basedix].Dequeue();
            }
            if (oldSuspensionPosition[basedix].Count < len)
                return 0;
            if (data.NewData.SpeedKmh < 60)
                return 0;
            var min = oldSuspensionPosition[basedix].Min();
            var res = (oldSuspensionPosition[basedix].Max() - min) / 80;
            return res;
        }

        /// <summary>
        /// Every value must lie within tolerance times the mean of that mean. With tolerance 0.1,
        /// the values 9, 10 and 11 pass because each is within 1 of 10. A mean of 0 requires every
        /// value to be 0, and an empty array makes Average throw.
        /// </summary>
        public bool AreClose(double tolerance, params double[] values)
        {
            double mean = values.Average();
            foreach (var v in values)
            {
                if (Math.Abs(v - mean) > Math.Abs(mean * tolerance))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The game's gear count wins when positive. Next comes the car settings value once the car
        /// model is known. Otherwise the highest numeric gear seen so far is kept from frame to
        /// frame.
        /// </summary>
        private void GetMaxGear(CarSettings carSettings)
        {
            var mg = GD_MaxGears();
            if (mg > 0)
            {
                data.NewData.CarSettings_MaxGears = mg;
            }
            else if (data.NewData.CarModel != null)
            {
                data.NewData.CarSettings_MaxGears = (int)carSettings.MaxGears;
            }
            else if (int.TryParse(data.NewData.Gear, out var gear))
            {
                data.NewData.CarSettings_MaxGears = Math.Max(gear, data?.OldData?.CarSettings_MaxGears ?? 0);
            }
        }

        /// <summary>
        /// The window is 150 ms, and the angle difference helper handles the wrap between -180 and
        /// 180.
        /// </summary>
        private double GetYawChangePerSecond()
        {
            return GetchangePerSecond(YawQueue, data.NewData.FeedbackData.OrientationYaw, 150,
                (a, b) => { return GeometryUtilities.AnglesDifference(a, b); }
                );
        }

        /// <summary>
        /// Each call adds the current value. Once more than two samples exist, samples older than
        /// the window are dropped while at least two remain. The rate is the change from the oldest
        /// kept sample divided by the elapsed seconds, so 10 then 20 over 0.1 s gives 100 per
        /// second.
        /// </summary>
        private double GetchangePerSecond(Queue<KeyValuePair<DateTime, double>> queue, double d, double delay = 250, Func<double, double, double> extractvalue = null)
        {
            var result = 0.0d;
            queue.Enqueue(new KeyValuePair<DateTime, double>(data.NewData.PacketTime, d));
            if (queue.Count > 2)
            {
                while (queue.Count > 2 && (data.NewData.PacketTime - queue.Peek().Key).TotalMilliseconds > delay)
                {
                    queue.Dequeue();
                }
                var old = queue.Peek();
                if (extractvalue == null)
                    result = (d - old.Value) / (data.NewData.PacketTime - old.Key).TotalSeconds;
                else
                    result = extractvalue(d, old.Value) / (data.NewData.PacketTime - old.Key).TotalSeconds;
            }
            return result;
        }

        /// <summary>
        /// N gives 0, R gives -1, a numeric gear gives its number, and anything else gives 0.
        /// </summary>
        private int GearToInt(string gear)
        {
            if (gear == "N") return 0;
            if (gear == "R") return -1;
            if (int.TryParse(gear, out var result)) return result;
            return 0;
        }


        /// <summary>
        /// One recorded sample is read per tick under the lock and run through the same parse and
        /// check steps as live data, without pause handling or recording. At the end of the file
        /// the reader is rewound, and that tick acts as leaving the race: fresh fake names, top
        /// speed reset, state off and null car and track events. The finally block keeps the loop's
        /// enabled state matched to the flag.
        /// </summary>
        protected void ReplayLoop()
        {
            try
            {
                SwapData();
                bool isInRace = false;
                if (ReplayReader != null)
                {
                    bool newread = false;
                    serializationType cr = default;
                    lock (ReplayLock)
                    {
                        newread = ReplayReader.Read(true);
                        if (newread) cr = ReplayReader.Data;
                    }
                    if (newread)
                    {
                        data.GameNewData = new StatusData<rawDataType>(GameUnitSettings) { Raw = DeSerialize(ref cr) };
                        data.GameReplay = true;

                        isInRace = true;

                        if (isInRace)
                        {
                            SetGameState(true);
                            PreParseData();
                            PreParseDataBase();
                            CheckTrackChanged();
                            CheckCarChanged();
                            CheckSessionRestart();
                            CheckLapChanged();
                            CheckLowFuelAlert();
                            SendDataUpdatedEvent();
                        }
                    }
                    else
                    {
                        Logging.Current.Info("Replay restarted");
                        isInRace = false;
                        if (ReplayReader != null)
                        {
                            ReplayReader.Reset();
                        }
                    }
                }
                if (!isInRace)
                {



                    persist.FakeCarName = GetFakeName("DC_");
                    persist.FakeTrackName = GetFakeName("DT_");
                    persist.SessionMaxSpeed = 0;
                    SetGameState(false);
                    data.GameNewData = null;

                    RaiseTrackChanged(null);
                    RaiseCarChanged(null);
                    SendDataUpdatedEvent();
                }
            }
            catch (Exception e)
            {
                Logging.Current.Error(e);
            }
            finally
            {
                if (timer.Enabled != enabled) timer.Enabled = enabled;
            }
        }

        /// <summary>
        /// Wraps event raising so an exception in a handler is logged as a warning and the rest of
        /// the frame still runs.
        /// </summary>
        protected void SecureDo(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Logging.Current.Warn(e);
            }
        }

        /// <summary>
        /// Nothing is sent while the manager is disabled, and FrameTime is stamped just before
        /// handlers run.
        /// </summary>
        protected void SendDataUpdatedEvent()
        {
            if (DataUpdated != null && Enabled)
            {
                data.FrameTime = DateTime.Now;
                DataUpdated(data, this);
            }
        }

        /// <summary>
        /// For int input the guard can never trigger, because the largest int is far below the
        /// TimeSpan limit in milliseconds.
        /// </summary>
        protected TimeSpan TimeSpanFromMilliseconds(int milliseconds)
        {
            if (milliseconds > TimeSpan.MaxValue.TotalMilliseconds)
            {
                return TimeSpan.MaxValue;
            }
            return TimeSpan.FromMilliseconds(milliseconds);
        }

        /// <summary>
        /// Float values above the TimeSpan limit return MaxValue instead of letting
        /// FromMilliseconds throw OverflowException.
        /// </summary>
        protected TimeSpan TimeSpanFromMilliseconds(float milliseconds)
        {
            if (milliseconds > TimeSpan.MaxValue.TotalMilliseconds)
            {
                return TimeSpan.MaxValue;
            }
            return TimeSpan.FromMilliseconds(milliseconds);
        }

        protected TimeSpan TimeSpanFromSeconds(int seconds)
        {
            if (seconds > TimeSpan.MaxValue.TotalSeconds)
            {
                return TimeSpan.MaxValue;
            }
            else
            {
                return TimeSpan.FromSeconds((double)seconds);
            }
        }

        /// <summary>
        /// The optional floor replaces smaller results, so -1 s with a zero Minimum gives
        /// TimeSpan.Zero.
        /// </summary>
        protected TimeSpan TimeSpanFromSeconds(float seconds, TimeSpan? Minimum = null)
        {
            if (seconds > TimeSpan.MaxValue.TotalSeconds)
            {
                return TimeSpan.MaxValue;
            }
            else
            {
                var result = TimeSpan.FromSeconds((double)seconds);
                if (Minimum != null && result < Minimum)
                {
                    result = Minimum.Value;
                }
                return result;
            }
        }

        /// <summary>
        /// Only positive values are kept; zero, negative and null give null.
        /// </summary>
        private static double? CleanTime(double? value)
        {
            return value > 0 ? value : default;
        }

        private static Process GetProcess(IEnumerable<Process> processes, string a)
        {
            return processes.FirstOrDefault(i => i.ProcessName.Equals(a, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// The event fires only when a known previous car differs from the new one, so the first
        /// frame after no car raises nothing, while a car turning null raises with null.
        /// </summary>
        private void CheckCarChanged()
        {
            var oldcar = data.OldData?.CarModel;
            var newcar = data.NewData?.CarModel;
            if (oldcar != null && oldcar != newcar)
                SecureDo(() => RaiseCarChanged(newcar));
        }

        /// <summary>
        /// By default a new lap is detected from a drop in lap time. Games can combine trigger
        /// flags, and set the 1 s delay for the zero-timer restart trigger.
        /// </summary>
        protected virtual NewLapTrigger NewLapTrigger => NewLapTrigger.LapTime;

        protected virtual double LapZeroTimerRestartDelaySeconds => 1;

        public double LastPitStopDuration { get; private set; }
        public string ReplayPath { get; set; }
        public GameFeatures GameFeatures { get; set; }

        private object mainLooplock = new object();
        /// <summary>
        /// Holds the state that must outlive SwapData, such as the session and lap ids, sector
        /// times, odometers, tyre wear and fake names.
        /// </summary>
        GameStatusPersistance persist = new GameStatusPersistance();
        protected readerType datareader;
        ReplayModes _ReplayMode;
        /// <summary>
        /// The last three car positions for calibrated yaw.
        /// </summary>
        Queue<double[]> _prevcoordines = new Queue<double[]>();
        bool enabled = false;
        string gameName;
        string readerSubcode;
        /// <summary>
        /// Fuel and distance samples from the last 20 s for instant consumption.
        /// </summary>
        Queue<OdoData> odoSamples = new Queue<OdoData>();
        TimeLimiter GreenLimiter = new TimeLimiter();
        /// <summary>
        /// Lowercased process names, searched in order by GetGameProcess.
        /// </summary>
        string[] processes = new string[] { };
        DateTime lastCheck = new DateTime();
        Process lastprocess;
        IGameLoop timer;
        /// <summary>
        /// One three-sample history per wheel, indexed 0 to 3, used by IsLanding.
        /// </summary>
        Queue<double>[] oldSuspensionPosition = new Queue<double>[] { new Queue<double>(), new Queue<double>(), new Queue<double>(), new Queue<double>() };
        Queue<KeyValuePair<DateTime, double>> YawQueue = new Queue<KeyValuePair<DateTime, double>>();
        /// <summary>
        /// Last computed world heading, kept while the car moves too little to give a new one.
        /// </summary>
        double LastYawAngle = 0;
        /// <summary>
        /// Set by any frame that reports an invalid lap, and cleared at the next lap boundary or
        /// restart.
        /// </summary>
        private bool lapInvalidated = false;
        private NoiseBuster rpmNoiseBuster = new NoiseBuster();
        private NoiseBuster speedNoiseBuster = new NoiseBuster();
        private NoiseBuster speedNoiseBusterLocal = new NoiseBuster();
        private NoiseBuster speedNoiseBusterMph = new NoiseBuster();

        protected virtual bool GD_IsLapValid() => true;



        protected void ResetLapInvalidatedStatus()
        {
            this.lapInvalidated = false;
        }

        /// <summary>
        /// The finished lap counts as a test lap when there is no earlier frame, when it lasted 5 s
        /// or less, or when track, car or session type changed between the two frames.
        /// </summary>
        protected virtual bool IsPreviousLapTest()
        {
            return data.GameOldData == null ||
                    data.GameNewData.LastLapTime <= TimeSpan.FromSeconds(5) ||
                    data.GameOldData.TrackIdWithConfig != data.GameNewData.TrackIdWithConfig ||
                    data.GameOldData.CarModel != data.GameNewData.CarModel ||
                    data.GameOldData.SessionTypeName != data.GameNewData.SessionTypeName;
        }

        /// <summary>
        /// The enabled triggers are ORed together. LapTime fires when the current lap time falls by
        /// more than 5 s, for example 92 s to 0.3 s. LapNumber fires on any increase. The
        /// zero-timer triggers apply only before any lap is completed: one fires when the timer
        /// starts from zero, the other when it crosses the delay, for example 0.5 s to 1.02 s with
        /// a 1 s delay. The completed lap number passed on is CurrentLap minus 2, floored at 0, so
        /// lap 3 reports 1.
        /// </summary>
        private void CheckLapChanged()
        {

            if (data.GameOldData != null)
            {

                bool newlap = false;
                if (NewLapTrigger.HasFlag(NewLapTrigger.LapTime))
                {
                    newlap |= (data.GameOldData.CurrentLapTime - data.GameNewData.CurrentLapTime).TotalSeconds > 5;
                }
                if (NewLapTrigger.HasFlag(NewLapTrigger.LapNumber))
                {
                    newlap |= data.GameOldData.CurrentLap < data.GameNewData.CurrentLap;
                }
                if (NewLapTrigger.HasFlag(NewLapTrigger.LapZeroTimerStart))
                {
                    newlap |= data.GameOldData.CurrentLapTime <= TimeSpan.Zero && data.GameNewData.CurrentLapTime > TimeSpan.Zero && data.NewData.CompletedLaps == 0;
                }
                if (NewLapTrigger.HasFlag(NewLapTrigger.LapZeroTimerRestart))
                {
                    newlap |= data.GameOldData.CurrentLapTime > TimeSpan.Zero && data.GameOldData.CurrentLapTime < TimeSpan.FromSeconds(LapZeroTimerRestartDelaySeconds) && data.GameNewData.CurrentLapTime >= TimeSpan.FromSeconds(LapZeroTimerRestartDelaySeconds) && data.NewData.CompletedLaps == 0;
                }
                if (newlap)
                {
                    bool istestlap = this.lapInvalidated || IsPreviousLapTest();
                    SecureDo(() => RaiseNewLap(Math.Max(data.GameNewData.CurrentLap - 2, 0), istestlap));
                    this.lapInvalidated = false;
                }
                else if (!data.NewData.IsLapValid)
                {
                    this.lapInvalidated = true;
                }
            }
        }

        /// <summary>
        /// When no sector is stored, or the last stored one differs from the lap time by more than
        /// 2 s, the lap time is stored as the next sector; a last index of 2 stores index 3.
        /// OldData and TrackStatisticsProvider are dereferenced, so both must be set. The all-time
        /// best is read before and after TrackNewLap, and deltas are set only for valid laps with
        /// positive times. Sectors and top speed are cleared before returning.
        /// </summary>
        private LapHistoryEntry AddLapHistoryEntry(bool isPreviousLapTest)
        {
            var lastsector = persist.SectorTimes.Select(i => i.Value).OrderByDescending(i => i.SectorIndex).FirstOrDefault();
            if (lastsector == null || Math.Abs((data.NewData.LastLapTime - lastsector.SectorTime).TotalSeconds) > 2)
            {
                persist.StoreStectorTime((lastsector?.SectorIndex ?? 0) + 1, data.NewData.LastLapTime);
            }

            LapHistoryEntry lhe = new LapHistoryEntry()
            {
                RecordedAt = DateTime.Now,
                LapNumber = data.NewData.CompletedLaps,
                NewBestLaptime = data.NewData.BestLapTime,
                PreviousBestLaptime = data.OldData.BestLapTime,
                Laptime = data.NewData.LastLapTime,
                IsValid = !isPreviousLapTest,
                FuelAtLapEnd = data.NewData.Fuel,
                PreviousSimHubAllTimeBest = TimeSpan.FromSeconds(TrackStatisticsProvider.GetAllTimeBestLap() ?? 0),
                LapId = persist.LapId,
                SessionId = persist.SessionId,
                SectorDetails = persist.SectorTimes.Select(i => i.Value).ToList().AsReadOnly(),
                LapMaxSpeed = persist.LapMaxSpeed
            };

            persist.SessionLapHistory.Add(lhe);
            data.NewData.SessionLapHistory = persist.SessionLapHistory.ToList();


            GameData currentGameData = data;
            TrackStatisticsProvider.TrackNewLap(data.NewData.CompletedLaps, isPreviousLapTest, ref currentGameData, persist.SectorTimes);

            lhe.NewSimHubAllTimeBest = TimeSpan.FromSeconds(TrackStatisticsProvider.GetAllTimeBestLap() ?? 0);
            if (lhe.IsValid && lhe.Laptime > TimeSpan.Zero && lhe.PreviousBestLaptime > TimeSpan.Zero)
            {
                lhe.LapDeltaVsPreviousSessionBest = (lhe.Laptime - lhe.PreviousBestLaptime).TotalSeconds;
            }
            if (lhe.IsValid && lhe.Laptime > TimeSpan.Zero && lhe.PreviousSimHubAllTimeBest > TimeSpan.Zero)
            {
                lhe.LapDeltaVsPreviousAllTimeBest = (lhe.Laptime - lhe.PreviousSimHubAllTimeBest).TotalSeconds;
            }
            persist.LapMaxSpeed = 0;
            persist.SectorTimes.Clear();
            return lhe;
        }

        /// <summary>
        /// This follows the same rule as CheckCarChanged, but compares the track id with its
        /// configuration.
        /// </summary>
        private void CheckTrackChanged()
        {
            var oldtrack = data.OldData?.TrackIdWithConfig;
            var newtrack = data.NewData?.TrackIdWithConfig;
            if (oldtrack != null && oldtrack != newtrack)
                SecureDo(() => RaiseTrackChanged(newtrack));
        }

        /// <summary>
        /// Each opponent's x/z position is rotated about the player by minus the world yaw. The
        /// vector from that point to the player is therefore expressed relative to the car's
        /// heading. Its angle from (0,-1) is normalised to -180..180. A zero-length vector leaves
        /// the previous angle in place, and the player entry gets no relative values.
        /// </summary>
        private void ComputeOpponentsSpotterAngleAndDistance(List<Opponent> Opponents, Opponent player)
        {
            if (player != null && player.Coordinates != null)
            {
                var rt = new System.Windows.Media.RotateTransform() { Angle = -NewData.OrientationYawWorld, CenterX = player.Coordinates[0], CenterY = player.Coordinates[2] };
                foreach (var opp in Opponents.Where(i => i.Coordinates != null))
                {
                    Point p2 = rt.Transform(new Point(opp.Coordinates[0], opp.Coordinates[2]));
                    if (!opp.IsPlayer)
                    {
                        opp.RelativeCoordinatesToPlayer = new System.Drawing.PointF((float)(player.Coordinates[0] - p2.X), (float)(player.Coordinates[2] - p2.Y));
                        var v = new Vector(opp.RelativeCoordinatesToPlayer.Value.X, opp.RelativeCoordinatesToPlayer.Value.Y);
                        var v2 = new Vector(0, -1);
                        opp.RelativeVectorLengthToPlayer = v.Length;
                        if (v.Length > 0)
                        {
                            opp.RelativeVectorAngleToPlayer = normalizeAngle(Vector.AngleBetween(v2, v));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The input is in Celsius: 100 gives 212 in Fahrenheit and 373.15 in Kelvin. Any other
        /// unit returns the Celsius value.
        /// </summary>
        private double ConvertTemperature(double celsiustemperature)
        {
            switch (GameUnitSettings.LocalTemperatureUnit)
            {
                case LocalTemperatureUnit.Celcius:
                    return celsiustemperature;
                case LocalTemperatureUnit.Fahrenheit:
                    return celsiustemperature * 1.8 + 32;
                case LocalTemperatureUnit.Kelvin:
                    return celsiustemperature + 273.15;
                default:
                    return celsiustemperature;
            }
        }

        /// <summary>
        /// The prefix is followed by an underscore and twelve digits of local time, with the hour
        /// on a 12-hour clock; "DC_" therefore produces "DC__" plus digits.
        /// </summary>
        private string GetFakeName(string start)
        {
            return start + "_" + DateTime.Now.ToString("yyMMddhhmmss");
        }

        /// <summary>
        /// Lists the *.telemetry.json files in the game's replay folder, or none if the folder is
        /// missing. Each file's metadata is read from its path plus ".metadata", and the metadata
        /// start date, when present, replaces the file write time. Entries are returned newest
        /// first. ReplayPath must be set, or Path.Combine throws.
        /// </summary>
        public ObservableCollection<ReplayEntry> GetReplays()
        {
            List<string> replays = new List<string>();
            string target = Path.Combine(ReplayPath, (this.gameName + (this.readerSubcode == null ? string.Empty : ("\\" + readerSubcode))));
            if (Directory.Exists(target))
            {
                replays = Directory.GetFiles(target, "*.telemetry.json").ToList();
            }
            var ordered = replays
                .Select(i => new ReplayEntry() { Description = null, Path = i, FileName = Path.GetFileNameWithoutExtension(i), Date = File.GetLastWriteTime(i).ToString("dd/MM/yy HH:mm"), RecordDate = File.GetLastWriteTime(i), Metadata = $"{i}.metadata".FromJsonFile<ReplayMetadata>(), MetadataFileName = i + ".metadata", IndexFileName = i + "idx" })
                .ToList();
            foreach (var item in ordered)
            {
                item.RecordDate = item.Metadata?.StartDate ?? item.RecordDate;
            }
            ordered = ordered.OrderByDescending(i => i.Metadata?.StartDate ?? i.RecordDate).ToList();
            return new ObservableCollection<ReplayEntry>(ordered);
        }

        private void InitReplayReader(string gameName)
        {
            if (File.Exists(RequestedReplay))
            {
                ReplayReader = ReaderFactory.GetReader<serializationType>(RequestedReplay);
                return;
            }
        }

        public ReplayStatus GetReplayStatus()
        {
            return ReplayReader?.GetStatus();
        }

        public int ReplayScreenCaptureFPS { get; set; }
        public string RequestedReplay { get; set; }

        /// <summary>
        /// Each recording gets a file named from the current local date and time under ReplayPath
        /// and the given folder. It is also given the process names and the capture frame rate.
        /// </summary>
        private void InitReplayWriter(string gameName)
        {
            ReplayWriter = new ReplayWriter<serializationType>(
                Path.Combine(ReplayPath, gameName, (DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".telemetry.json")),
                this.GetProcesseNames().ToArray(), this.ReplayScreenCaptureFPS);
        }




        /// <summary>
        /// Returns the smallest positive time, or null when none is positive.
        /// </summary>
        private double? MinSector(params double?[] times)
        {
            var temp = times.Where(i => i.HasValue && i.Value > 0).ToList();
            if (temp.Any())
            {
                return temp.Min();
            }
            return null;
        }

        /// <summary>
        /// The event is raised only on an actual change of the running state, and a failing handler
        /// is only logged.
        /// </summary>
        private void SetGameState(bool running)
        {
            if (data.GameRunning != running)
            {
                Logging.Current.DebugFormat($"New game running state :{running}");
                data.GameRunning = running;
                SecureDo(() => RaiseGameStateChanged(running));
            }

        }

        /// <summary>
        /// Wear is treated as a falling value: a lap-end value of 95 followed by 93 gives 2, and a
        /// rise gives 0.
        /// </summary>
        private void SetTyreWearStatistics()
        {
            data.NewData.LastLapTyreWearFrontLeft = Math.Max(0, persist.LastLapTyreWearFrontLeft2 - persist.LastLapTyreWearFrontLeft);
            data.NewData.LastLapTyreWearFrontRight = Math.Max(0, persist.LastLapTyreWearFrontRight2 - persist.LastLapTyreWearFrontRight);
            data.NewData.LastLapTyreWearRearLeft = Math.Max(0, persist.LastLapTyreWearRearLeft2 - persist.LastLapTyreWearRearLeft);
            data.NewData.LastLapTyreWearRearRight = Math.Max(0, persist.LastLapTyreWearRearRight2 - persist.LastLapTyreWearRearRight);
        }

        /// <summary>
        /// Each tick starts from a new container that keeps only the previous new snapshot as the
        /// old one, plus the running flag, ids, session start and game path. Pause, race,
        /// spectating and replay flags start at their defaults. Ids are copied now, so a reset
        /// later in the same frame shows up on the next frame.
        /// </summary>
        private void SwapData()
        {
            var b = data;
            data = new GameData<rawDataType>();
            data.GameOldData = b.GameNewData;
            data.GameRunning = b.GameRunning;
            data.SessionId = persist.SessionId;
            data.LapId = persist.LapId;
            data.SessionStartDate = persist.SessionStartDate;
            data.GamePath = b.GamePath;
        }

        #endregion Methods



        /// <summary>
        /// Delegates to the game loop's own measurement of its last tick.
        /// </summary>
        public double GetLastFrameDuration()
        {
            return timer.GetLastFrameDuration();
        }
    }
}
