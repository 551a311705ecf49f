/*
 * Runs the per-tick telemetry pipeline shared by the game readers. The game loop timer calls
 * PollLoop, which moves the last sample into GameOldData through SwapData and reads a new raw
 * sample. PreParseDataBase then fills a StatusData from the overridable GD_ hooks, and track, car,
 * session and lap changes are checked before DataUpdated is raised. In replay mode ReplayLoop
 * feeds the same steps from a ReplayReader, and in record mode each live raw sample is serialized
 * to a ReplayWriter. Odometer, fuel use, opponent gaps, pit tracking, sector splits and motion
 * values depend on state kept across ticks in persist, in the queues here and in the previous
 * sample, so SwapData must run before each new sample is built.
 */
using GameReaderCommon.Feedback;
using GameReaderCommon.GameSettings.Car;
using static SimHub.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using TaltaZa;
using TaltaZa.Extensions;
using System.Windows;
using Vector = System.Windows.Vector;
using GameReaderCommon.Delta;
using System.Runtime.CompilerServices;
using GameReaderCommon.Replays;
using System.IO;
using SimHub.Plugins;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using GameReaderCommon.GameSettings;

namespace GameReaderCommon
{
    public abstract partial class GameManagerBase<rawDataType, readerType, serializationType> : IGameManager, ICarManager, IGameActionsProvider where readerType : IDisposable where serializationType : new()
    {
        /// <summary>
        /// Turns successive yaw angles and the guessed game time into yaw velocity and acceleration
        /// in PreParseDataBase. It keeps its own history across ticks.
        /// </summary>
        private AngleAccelerationCleaner YawAccelerationCleaner = new AngleAccelerationCleaner();

        private ColorPalette ColorPalette = new ColorPalette();

        /// <summary>
        /// The frame container is replaced, not changed in place, on every tick. SwapData builds a
        /// new GameData whose GameOldData is the previous GameNewData.
        /// </summary>
        protected GameData<rawDataType> data = new GameData<rawDataType>();
        private GameFamily gameFamily = GameFamily.Racing;
        /// <summary>
        /// State that outlives SwapData: lap and session ids, sector times, lap history, odometers,
        /// max speeds, tyre wear snapshots, fake names and the motion filters.
        /// </summary>
        private GameStatusPersistance persist = new GameStatusPersistance();
        /// <summary>
        /// Process names that GetGameProcess looks for, in search order. AddProcessNames merges new
        /// names into it in lower case.
        /// </summary>
        private string[] processes = new string[0];

        /// <summary>
        /// Runs only while a live race is unpaused, or while a replay plays. Its Elapsed becomes
        /// GuessedElaspedGameTime, the clock used for deltas, micro-sector timing and yaw velocity,
        /// so paused time is left out.
        /// </summary>
        private Stopwatch swGameElapsedGuess = new Stopwatch();
        /// <summary>
        /// Time-stamped yaw samples kept by GetYawChangePerSecond for its 150 ms rate window.
        /// </summary>
        private Queue<KeyValuePair<DateTime, double>> YawQueue = new Queue<KeyValuePair<DateTime, double>>();
        #region Constructor
        /// <summary>
        /// Fake names are set first so a game that reports no car or track name has placeholders
        /// from the first sample. The loop's Elapsed is wired to PollLoop, but nothing polls until
        /// Enabled is set to true.
        /// </summary>
        public GameManagerBase()
        {
            ResetFakeNames();

            timer = Createtimer();
            timer.Elapsed += PollLoop;
        }
        /// <summary>
        /// Factory for the loop that drives PollLoop; readers can override it to supply another
        /// IGameLoop.
        /// </summary>
        protected virtual IGameLoop Createtimer()
        {
            return GameLoopFactory.CreateGameLoop();
        }
        public void SetHighPrecision()
        {

        }
        /// <summary>
        /// Frame duration as measured by the game loop itself, not by the sample timestamps.
        /// </summary>
        public double GetLastFrameDuration()
        {
            return timer.GetLastFrameDuration();
        }
        #endregion

        #region Public properties
        public CarManager CarManager { get; private set; }

        public string DetectedInstallPath { get; set; }

        /// <summary>
        /// The field and the loop timer are kept in step. ReplayLoop's finally block applies the
        /// field to the timer again if the two differ.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }

            set
            {
                enabled = value;
                timer.Enabled = value;
            }
        }
        public GameData GameData
        {
            get { return data; }
        }

        public IGameInstallManager InstallManager { get; set; }
        public rawDataType LastNetworkData { get; private set; }
        /// <summary>
        /// Null when the current reader does not implement IUDPStatus.
        /// </summary>
        public GameReaderCommon.UDP.IUDPStatus UDPStatus { get { return datareader as GameReaderCommon.UDP.IUDPStatus; } }

        public LeaderBoardGapMode LeaderBoardGapMode { get; set; }
        public SimhubGapMode SimhubGapMode { get; set; }
        public LeaderboardRelativeMode LeaderboardRelativeMode { get; set; }
        private ReplayModes _ReplayMode;
        /// <summary>
        /// Switching mode under ReplayLock follows a fixed order. Leaving Record writes the
        /// metadata file and closes the writer. Leaving Replay closes the reader. Entering Replay
        /// opens RequestedReplay. Entering Record starts a new metadata object and a new
        /// timestamped file. Setting the same mode again runs the same steps, so choosing Record
        /// twice closes the current recording and starts another.
        /// </summary>
        public ReplayModes ReplayMode
        {
            get { return _ReplayMode; }
            set
            {
                // The mode is stored before the lock is taken and again at the end, so a tick that
                // runs in between already follows the new mode.
                _ReplayMode = value;
                lock (ReplayLock)
                {
                    if (value != ReplayModes.Record)
                    {
                        var replayWriter = ReplayWriter;
                        // The property is cleared before the writer is closed, so the poll loop,
                        // which only writes when ReplayWriter is non-null, stops using it first.
                        ReplayWriter = null;
                        if (replayWriter != null)
                        {
                            WriteMetadata(replayWriter);
                            replayWriter.Close();
                            replayWriter = null;
                        }
                    }

                    if (value != ReplayModes.Replay)
                    {
                        var replayReader = ReplayReader;

                        if (replayReader != null)
                        {
                            ReplayReader = null;
                            replayReader.Close();
                        }
                    }


                    if (value == ReplayModes.Replay)
                    {
                        // ReplayReader stays null when RequestedReplay is not an existing file.
                        // ReplayLoop then publishes a not-running state on every tick.
                        InitReplayReader(gameName);
                    }


                    if (value == ReplayModes.Record)
                    {
                        // GameAndReader stores the game and reader sub-path relative to
                        // ReplayPath, so a replay can be matched to its reader.
                        this.ReplayMetadata = new ReplayMetadata() { GameAndReader = GetRelativeGameAndReaderReplayPath() };
                        InitReplayWriter(gameName + (readerSubcode != null ? "\\" + readerSubcode : string.Empty));
                    }
                    _ReplayMode = value;
                    SimHub.Logging.Current.Info("Replay mode : " + value.ToString());
                }
            }
        }

        /// <summary>
        /// Writes the metadata side file only when the writer recorded at least one frame, which is
        /// what sets WriteStart. Start and end dates come from the writer. The file is the replay
        /// name plus ".metadata", the name GetReplays reads back.
        /// </summary>
        private void WriteMetadata(ReplayWriter<serializationType> orw)
        {
            if (orw.WriteStart.HasValue)
            {
                this.ReplayMetadata.StartDate = orw.WriteStart.Value;
                this.ReplayMetadata.EndDate = orw.LastWrite;
                this.ReplayMetadata.ToJsonFile(orw.FileName + ".metadata", false);
            }
        }

        public IReplayReader<serializationType> ReplayReader { get; private set; }

        public ReplayWriter<serializationType> ReplayWriter { get; private set; }
        public ITrackStatisticsProvider TrackStatisticsProvider { get; set; }
        public IFuelStatisticsProvider FuelStatisticsProvider { get; set; }
        public virtual double UpdateInterval { get { return timer.Interval; } }

        /// <summary>
        /// Shorthands for the current and previous samples of the container that SwapData last
        /// created.
        /// </summary>
        protected StatusData<rawDataType> NewData { get { return data.GameNewData; } }
        protected StatusData<rawDataType> OldData { get { return data.GameOldData; } }

        #endregion

        #region Public methods

        public string GameName()
        {
            return gameName;
        }

        public string GameDisplayName { get; set; }

        public virtual bool IsCustomGame { get { return false; } }
        public virtual bool GD_EmulateFuel()
        {
            return false;
        }

        public virtual bool UseYawCalibration()
        {
            return false;
        }

        public virtual GameCar GetCar(string carCode)
        {
            return null;
        }
        public virtual IEnumerable<KeyValuePair<string, System.Action>> GetGameActions()
        {

            yield break;
        }

        /// <summary>
        /// Gives the next lap a fresh LapId and empty sector times and lap max speed. It runs at
        /// the end of every car, track, game-state, session-restart and new-lap event, so handlers
        /// still see the ids of the lap that just ended.
        /// </summary>
        private void ResetLapId()
        {
            persist.LapId = Guid.NewGuid();
            persist.SectorTimes.Clear();
            persist.LapMaxSpeed = 0; // reset at lap start
        }

        // wait for game process
        private DateTime lastCheck;
        private Process lastprocess;
        /// <summary>
        /// Returns the cached process while it is watched for exit. Otherwise it rescans at most
        /// every 2 seconds, in the order of the processes array. A match is subscribed to and the
        /// search stops only when there was no previous process or that process was being watched.
        /// The Exited handler disposes and clears the cache, so the next call scans again.
        /// </summary>
        public Process GetGameProcess()
        {
            if (lastprocess == null || !lastprocess.EnableRaisingEvents)
            {
                if ((DateTime.UtcNow - lastCheck).TotalMilliseconds > 2000)
                {
                    var originalprocess = lastprocess;
                    var cachedProcesses = TaltaZa.FastProcessHelper.GetProcesses(new HashSet<string>(processes)).ToList();
                    foreach (var i in processes)
                    {
                        lastprocess = GetProcess(cachedProcesses, i);
                        if (lastprocess != null)
                        {
                            if (originalprocess == null || originalprocess.EnableRaisingEvents)
                            {
                                // Subscribing to exit events can throw for a process this one may
                                // not query. The error is ignored and the process is returned
                                // unwatched, so later calls keep rescanning every 2 seconds.
                                try
                                {
                                    lastprocess.EnableRaisingEvents = true;
                                    lastprocess.Exited += (a, b) =>
                                    {
                                        this.lastprocess.Dispose();
                                        this.lastprocess = null;
                                    };
                                }
                                catch { }
                                break;
                            }
                        }
                    }
                    // The old Process object is disposed only when the scan picked a different
                    // one; the same instance is kept otherwise.
                    if (originalprocess != lastprocess)
                    {
                        originalprocess?.Dispose();
                        originalprocess = null;
                    }
                    lastCheck = DateTime.UtcNow;
                }
            }
            return lastprocess;
        }

        public virtual IEnumerable<string> GetProcesseNames()
        {
            return processes;
        }
        public virtual void AddProcessNames(string[] names)
        {
            // The new names come first in the union, so they are searched before the ones already
            // known. Everything is lower-cased and duplicates are removed. For example,
            // {"Game.exe"} added to {"game.exe"} leaves one entry, "game.exe".
            processes = names.Union(processes).Select(i => i.ToLower()).Distinct().ToArray();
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
        /// Raises a car changed event.
        /// </summary>
        /// <param name="newCar">The new car code</param>
        public void RaiseCarChanged(string newCar)
        {
            CarChanged?.Invoke(newCar, this);
            ResetLapId();
        }
        /// <summary>
        /// Raises a game state changed event. This de facto reset the lap id.
        /// </summary>
        /// <param name="running">The new running state</param>
        public void RaiseGameStateChanged(bool running)
        {
            persist.ResetLapSectors();
            persist.ResetSessionId();
            GreenLimiter.reset();
            lapInvalidated = false;
            GameStateChanged?.Invoke(running, this);
            ResetLapId();
        }

        /// <summary>
        /// Raises a new data sample available event
        /// </summary>
        /// <param name="newData">The new data sample</param>
        public void RaiseDataSampleChanged(object rawData)
        {
            DataSampleChanged?.Invoke(this, rawData);
        }

        /// <summary>
        /// Raises a new lap event
        /// </summary>
        /// <param name="completedLapNumber">The new completed lap number</param>
        public void RaiseNewLap(int completedLapNumber, bool testLap)
        {
            var new_lap_history = AddLapHistoryEntry(testLap);
            SimHub.Logging.Current.Info($"New {(testLap ? "in" : "")}valid lap detected : {new_lap_history.Laptime}, (LapId :{new_lap_history.LapId})");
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
            this.NewLap?.Invoke(completedLapNumber, testLap, this);
            ResetLapId();
        }

        /// <summary>
        /// Lets a reader push a sector time that it measured itself into the same per-lap store
        /// that SetSectorData fills.
        /// </summary>
        protected void SetSectorTime(int currentSectorIndex, TimeSpan slt)
        {
            persist.StoreStectorTime(currentSectorIndex, slt);
        }

        /// <summary>
        /// Raises a session restart event.
        /// </summary>
        public void RaiseSessionRestart()
        {
            data.NewData.IsSessionRestart = true;
            persist.ResetSessionId();
            persist.ResetLapSectors();
            GreenLimiter.reset();
            lapInvalidated = false;
            LastPitStopDuration = 0;
            this.SessionRestart?.Invoke(this);
            ResetLapId();
        }

        /// <summary>
        /// Raises a track changed event.
        /// </summary>
        /// <param name="newTrack">The new track code</param>
        public void RaiseTrackChanged(string newTrack)
        {
            TrackChanged?.Invoke(newTrack, this);
            ResetLapId();
        }
        /// <summary>
        /// Only the session maximum is cleared; the per-lap maximum is reset by ResetLapId and
        /// AddLapHistoryEntry.
        /// </summary>
        public void ResetMaxSpeed()
        {
            persist.SessionMaxSpeed = 0;
        }



        public virtual int? GD_SpotterCarLeft()
        {
            return null;
        }

        public virtual int? GD_SpotterCarRight()
        {
            return null;
        }

        public virtual void Start()
        {
            Enabled = true;
        }

        /// <summary>
        /// Stops the helper and the loop before saving car settings and closing replay files, so no
        /// tick writes into a closing writer. The writer's metadata is written before it is closed,
        /// and the reader-specific Exit runs last.
        /// </summary>
        public void Stop()
        {
            this.timerHelperRequest.Stop();
            Enabled = false;
            this.CarManager?.Save();
            if (this.ReplayWriter != null)
            {
                WriteMetadata(this.ReplayWriter);
                this.ReplayWriter.Close();
            }
            this.ReplayReader?.Close();
            Exit();
        }
        public virtual double[] ToAbsoluteCoordinates(double[] source)
        {
            return source;
        }

        /// <summary>
        /// Uses two checks against the previous sample. Either the lap counter went down while no
        /// best lap exists yet, or the best lap got slower, since a best time can only improve
        /// within a session. For example, a best of 90.0 s followed by 91.0 s counts as a restart.
        /// After that the reader's HasSessionReset is asked. True makes the caller skip the
        /// low-fuel check and DataUpdated for this tick.
        /// </summary>
        protected virtual bool CheckSessionRestart()
        {
            if (data.GameOldData != null)
            {
                if ((data.GameOldData.CurrentLap > data.GameNewData.CurrentLap && data.NewData.BestLapTime <= TimeSpan.Zero)
                    || (data.OldData.BestLapTime > TimeSpan.Zero && ((data.OldData.BestLapTime < data.NewData.BestLapTime))))
                {
                    // SecureDo keeps an exception in a restart handler from aborting the rest of
                    // the tick.
                    SecureDo(() => RaiseSessionRestart());
                    return true;
                }
            }
            var hasSessionReset = HasSessionReset();
            if (hasSessionReset)
            {
                persist.ResetSessionId();
                SecureDo(() => RaiseSessionRestart());
                return true;
            }
            return false;
        }

        protected virtual double[] GD_RelativeCarCoordinates()
        {
            return null;
        }

        // return a car id, if a car has multiple controller types. Like slot cars.
        protected virtual string GD_CarId()
        {
            return GD_CarModel();
        }

        protected virtual bool GD_MapAllowed()
        {
            return true;
        }

        protected virtual double? GD_EstimatedFuelRemaingLaps()
        {
            return null;
        }

        protected virtual List<GameReaderCommon.Opponent> GD_Opponents()
        {
            return new List<GameReaderCommon.Opponent>();
        }
        public virtual List<string> GetOpponentsGameSpecificDataKeys()
        {
            return new List<string>();
        }
        /// <summary>
        /// Treats the engine as switched on whenever it turns above 300 rpm.
        /// </summary>
        [Computed]
        protected virtual int GD_EngineIgnitionOn()
        {
            return GD_Rpms() > 300 ? 1 : 0;
        }

        [Computed]
        protected virtual int GD_EngineStarted()
        {
            // With the default ignition hook this gives the same result as EngineIgnitionOn. It
            // differs only when a reader overrides the ignition check.
            return GD_EngineIgnitionOn() > 0 && GD_Rpms() > 300 ? 1 : 0;
        }

        protected virtual double? GD_PitLimiterSpeed()
        {
            return null;
        }

        protected virtual TimeSpan? GD_Sector1Time()
        {
            return null;
        }

        protected virtual bool GD_SpeedKmhCanhBeConverted()
        {
            return true;
        }

        protected virtual string GD_TrackId()
        {
            return GD_TrackName();
        }
        [NotAvailable]
        protected virtual double? GD_AccelerationSway()
        {
            return null;
        }
        [NotAvailable]
        protected virtual double? GD_AccelerationHeave()
        {
            return null;
        }


        [NotAvailable]
        protected virtual double? GD_AccelerationSurge()
        {
            return null;
        }

        [NotAvailable]
        protected virtual double? GD_RollChangeVelocity()
        {
            return null;
        }

        [NotAvailable]
        protected virtual double? GD_PitchChangeVelocity()
        {
            return null;
        }

        [NotAvailable]
        protected virtual double? GD_YawChangeVelocity()
        {
            return null;
        }

        /// <summary>
        /// Three sectors unless a reader says otherwise. SetSectorData copies this into
        /// SectorsCount every tick.
        /// </summary>
        public virtual int? GD_SectorsCount()
        {
            return 3;
        }

        protected virtual bool GD_IsLapValid()
        {
            return true;
        }

        public virtual bool IsSpectating()
        {
            return false;
        }

        #endregion

        #region Main Poll Loop

        /// <summary>
        /// Raise events for a new data sample.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 
        protected void PollLoop(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (ReplayMode == ReplayModes.Replay)
                {
                    timerHelperRequest.Start();
                    this.swGameElapsedGuess.Start();
                    ReplayLoop();
                    return;
                }


                // Read before SwapData, because SwapData does not copy GamePaused into the new
                // container.
                bool wasinpause = data?.GamePaused == true;
                SwapData();
                bool isInRace = false;

                if (IsGameRunning())
                {
                    timerHelperRequest.Start();
                    // Create new data entry
                    data.GameNewData = new StatusData<rawDataType>(GameUnitSettings) { Raw = GetNewRawData() };
                    // Taken even when paused; the stopwatch is stopped then, so the value stands
                    // still.
                    data.NewData.GuessedElaspedGameTime = swGameElapsedGuess.Elapsed;

                    // is game running
                    if (IsGameInRace())
                    {
                        data.IsGameInRace = isInRace = true;
                        var paused = IsGamePaused();
                        // Logs only when the pause state changes, not on every tick.
                        if (wasinpause != paused)
                        {
                            if (paused)
                            {
                                SimHub.Logging.Current.Info("Game paused : true");
                            }
                            else SimHub.Logging.Current.Info("Game paused : false");
                        }
                        if (!paused)
                        {
                            swGameElapsedGuess.Start();
                            // This is a real new packet
                            data.GamePaused = paused;
                            data.Spectating = IsSpectating();
                            SetGameState(true);
                            // Only unpaused in-race samples are recorded, so a replay holds no
                            // pause frames.
                            if (ReplayMode == ReplayModes.Record && ReplayWriter != null)
                            {
                                var raw = data.GameNewData.Raw;
                                ReplayWriter.Write(Serialize(ref raw));
                            }

                            // The reader's own parsing runs first, so the shared step below can
                            // read fields it filled in, and PostParseData can then adjust the
                            // shared results.
                            PreParseData();
                            PreParseDataBase();
                            PostParseData();

                            // Car and track checks compare against the previous sample. On the
                            // first in-race sample OldData is null, so no change event is raised.
                            CheckTrackChanged();
                            CheckCarChanged();

                            // A detected restart only suppresses the fuel alert and DataUpdated.
                            // The lap check below still runs on the same tick.
                            var hassessionreset = CheckSessionRestart();
                            CheckLapChanged();

                            if (!hassessionreset)
                            {
                                CheckLowFuelAlert();
                                SendDataUpdatedEvent();
                            }
                        }
                        else if (paused && data.OldData != null)
                        {
                            swGameElapsedGuess.Stop();
                            // Expected behavior maintain values
                            data.GamePaused = paused;
                            data.GameNewData = data.GameOldData;
                            SendDataUpdatedEvent();
                        }
                        else
                        {
                            swGameElapsedGuess.Stop();
                        }
                    }
                    else
                    {
                        // ok the request is false as the game is running without a race
                    }
                }
                else
                {
                    // Stops the helper request when the process is gone, the same as Stop does.
                    timerHelperRequest.Stop();
                }




                // Runs when the game is not running or not in a race. If the container still
                // reports a race in progress, track and car are cleared through their events and
                // fresh fake names are made for the next unnamed session. The game state then goes
                // to not running and DataUpdated fires with a null GameNewData on every such tick.
                if (!isInRace)
                {
                    if (data.IsGameInRace)
                    {
                        RaiseTrackChanged(null);
                        RaiseCarChanged(null);
                        data.IsGameInRace = isInRace;
                        ResetFakeNames();
                    }

                    SetGameState(false);
                    // Special case for dataupdated event.
                    // Compared to alert event that doesn't rise outiside the game, this event rise also when the game is not running
                    // so we can detect that game is quitting
                    data.GameNewData = null;
                    SendDataUpdatedEvent();
                }
            }
            catch (Exception ex)
            {
                SimHub.Logging.Current.Error(ex.ToString());
            }

        }

        /// <summary>
        /// Placeholders used when the game reports no car or track name. The timestamp makes each
        /// race session's names different.
        /// </summary>
        protected void ResetFakeNames()
        {
            persist.FakeCarName = GetFakeName("DC_");
            persist.FakeTrackName = GetFakeName("DT_");
        }

        /// <summary>
        /// The alert manager is armed while the sample's fuel alert flag is set. The repeat
        /// interval comes from the game settings and is never below 1. Each time the manager
        /// reports Elapsed, it is reset and LowFuelLapsAlert fires with the laps of fuel left.
        /// </summary>
        void CheckLowFuelAlert()
        {
            lowFuelAlertManager.AlertRecurency = Math.Max(1, CarManager.GameSettings.RepeatLowFuelAlertEvery);
            lowFuelAlertManager.Started = data.NewData.CarSettings_FuelAlertActive > 0;
            if (lowFuelAlertManager.Elapsed)
            {
                lowFuelAlertManager.Reset();
                this.LowFuelLapsAlert?.Invoke(data.NewData.CarSettings_FuelAlertFuelRemainingLaps, this);
            }
        }

        /// <summary>
        /// Hook that runs after the shared parsing, for readers that need to correct or add
        /// computed values.
        /// </summary>
        protected virtual void PostParseData()
        {

        }

        protected virtual double GD_ERSMax()
        {
            return 0;
        }

        protected virtual double GD_ERSStored()
        {
            return 0;
        }

        protected virtual double GD_Redline()
        {
            return 0;
        }

        public virtual DateTime? GD_PacketTime()
        {
            return null;
        }

        protected virtual bool GS_IsGameReplay()
        {
            return false;
        }

        /// <summary>
        /// Compute basic information.
        /// </summary>
        protected void PreParseDataBase()
        {


            // Milliseconds of guessed game time since the previous sample. It is 0.016 when there
            // is none.
            double deltaT = GetDT();


            // Stays 1 when the pressure unit is neither bar nor kPa, so the game's value passes
            // through unchanged.
            double deltaBartoDisplayFactor = 1;


            double fuelConvertRatio = GetFuelConvertRatio();

            data.GameInMenu = IsGameInMenus();

            // Falls back to the local clock when the game gives no timestamp. Pit timing, odometer
            // and rate calculations all use PacketTime.
            NewData.PacketTime = GD_PacketTime() ?? DateTime.Now;

            data.NewData.Spectating = IsSpectating();
            data.NewData.IsGameReplay = GS_IsGameReplay();
            data.NewData.Gear = GD_Gear();
            // Absolute value, so reversing still gives a positive speed.
            data.NewData.SpeedKmh = Math.Abs(GD_SpeedKmh());
            data.NewData.Flag_Orange = GD_Flag_Orange();
            data.NewData.Flag_Black = GD_Flag_Black();
            data.NewData.Flag_Blue = GD_Flag_Blue();
            data.NewData.Flag_Yellow = GD_Flag_Yellow();
            data.NewData.Flag_White = GD_Flag_White();
            data.NewData.Flag_Checkered = GD_Flag_Checkered();
            // The green flag goes through GreenLimiter, a TimeLimiter reset on session restart and
            // on game-state change.
            data.NewData.Flag_Green = GreenLimiter.Filter(GD_Flag_Green());


            // 0.0689476 and 6.89476 are the psi-to-bar and psi-to-kPa ratios, so the game's
            // pressures are taken as psi. For example, 30 psi gives 2.07 bar after rounding.
            if (GameUnitSettings.LocalPressureUnit == LocalPressureUnit.Bar)
            {
                deltaBartoDisplayFactor = 0.0689476;
            }
            else if (GameUnitSettings.LocalPressureUnit == LocalPressureUnit.Kpa)
            {
                deltaBartoDisplayFactor = 6.89476;
            }
            data.NewData.OilPressure = Math.Round(GD_OilPressure() * deltaBartoDisplayFactor, 2);
            data.NewData.OilTemperature = Math.Round(ConvertDegreesCToUserUnit(GD_OilTemperature()), 2);
            data.NewData.WaterTemperature = Math.Round(ConvertDegreesCToUserUnit(GD_WaterTemperature()), 2);
            data.NewData.AirTemperature = Math.Round(ConvertDegreesCToUserUnit(GD_AirTemperature()), 2);
            data.NewData.RoadTemperature = Math.Round(ConvertDegreesCToUserUnit(GD_RoadTemperature()), 2);

            data.NewData.CarModel = GD_CarModel();
            data.NewData.CarId = GD_CarId();

            data.NewData.TrackId = GD_TrackId();
            data.NewData.TrackName = GD_TrackName();
            data.NewData.TrackConfig = GD_TrackConfig();

            data.NewData.CurrentLapTime = GD_CurrentLapTime();
            data.NewData.LastLapTime = GD_LastLapTime();

            data.NewData.BestLapTime = GD_BestLapTime();
            data.NewData.SessionTimeLeft = GD_SessionTimeLeft();

            data.NewData.DeltaToAllTimeBest = GD_DeltaToAllTimeBest();
            // The game's all-time best is preferred. Otherwise SimHub's stored best, in seconds,
            // is used, and a missing value becomes TimeSpan.Zero.
            data.NewData.AllTimeBest = GD_AllTimeBest() ?? TimeSpan.FromSeconds(TrackStatisticsProvider.GetAllTimeBestLap() ?? 0);

            data.NewData.DeltaToSessionBest = GD_DeltaToSessionBest();

            data.NewData.SessionTypeName = GD_SessionTypeName();

            data.NewData.CompletedLaps = GD_CompletedLaps();
            data.NewData.IsLapValid = GD_IsLapValid();
            // Copies the sticky flag that CheckLapChanged sets when any sample in the current lap
            // was reported invalid.
            data.NewData.LapInvalidated = this.lapInvalidated;



            data.NewData.TotalLaps = GD_TotalLaps();

            // Each wheel's wear goes through Map with MinimumTyreWear and 100 as the input bounds
            // and 0 to 100 as the output range, with clamping on.
            data.NewData.TyreWearFrontLeft = GD_TyreWearFrontLeft().Map(MinimumTyreWear, 100, 0, 100, true);
            data.NewData.TyreWearFrontRight = GD_TyreWearFrontRight().Map(MinimumTyreWear, 100, 0, 100, true);
            data.NewData.TyreWearRearLeft = GD_TyreWearRearLeft().Map(MinimumTyreWear, 100, 0, 100, true);
            data.NewData.TyreWearRearRight = GD_TyreWearRearRight().Map(MinimumTyreWear, 100, 0, 100, true);

            data.NewData.TyreDirtFrontLeft = GD_TyreDirtFrontLeft();
            data.NewData.TyreDirtFrontRight = GD_TyreDirtFrontRight();
            data.NewData.TyreDirtRearLeft = GD_TyreDirtRearLeft();
            data.NewData.TyreDirtRearRight = GD_TyreDirtRearRight();

            data.NewData.TyrePressureFrontLeft = Math.Round(GD_TyrePressureFrontLeft() * deltaBartoDisplayFactor, 2);
            data.NewData.TyrePressureFrontRight = Math.Round(GD_TyrePressureFrontRight() * deltaBartoDisplayFactor, 2);
            data.NewData.TyrePressureRearLeft = Math.Round(GD_TyrePressureRearLeft() * deltaBartoDisplayFactor, 2);
            data.NewData.TyrePressureRearRight = Math.Round(GD_TyrePressureRearRight() * deltaBartoDisplayFactor, 2);

            data.NewData.BrakeTemperatureFrontLeft = Math.Round(ConvertDegreesCToUserUnit(GD_BrakeTemperatureFrontLeft()), 2);
            data.NewData.BrakeTemperatureFrontRight = Math.Round(ConvertDegreesCToUserUnit(GD_BrakeTemperatureFrontRight()), 2);
            data.NewData.BrakeTemperatureRearLeft = Math.Round(ConvertDegreesCToUserUnit(GD_BrakeTemperatureRearLeft()), 2);
            data.NewData.BrakeTemperatureRearRight = Math.Round(ConvertDegreesCToUserUnit(GD_BrakeTemperatureRearRight()), 2);

            data.NewData.TyreTemperatureFrontLeft = Math.Round(ConvertDegreesCToUserUnit(GD_TyreTemperatureFrontLeft()), 2);
            data.NewData.TyreTemperatureFrontRight = Math.Round(ConvertDegreesCToUserUnit(GD_TyreTemperatureFrontRight()), 2);
            data.NewData.TyreTemperatureRearLeft = Math.Round(ConvertDegreesCToUserUnit(GD_TyreTemperatureRearLeft()), 2);
            data.NewData.TyreTemperatureRearRight = Math.Round(ConvertDegreesCToUserUnit(GD_TyreTemperatureRearRight()), 2);

            data.NewData.TyreTemperatureFrontLeftInner = Math.Round(ConvertDegreesCToUserUnit(GD_TyreTemperatureFrontLeftInner()), 2);
            data.NewData.TyreTemperatureFrontLeftMiddle = Math.Round(ConvertDegreesCToUserUnit(GD_TyreTemperatureFrontLeftMiddle()), 2);
            data.NewData.TyreTemperatureFrontLeftOuter = Math.Round(ConvertDegreesCToUserUnit(GD_TyreTemperatureFrontLeftOuter()), 2);

            data.NewData.TyreTemperatureFrontRightInner = Math.Round(ConvertDegreesCToUserUnit(GD_TyreTemperatureFrontRightInner()), 2);
            data.NewData.TyreTemperatureFrontRightMiddle = Math.Round(ConvertDegreesCToUserUnit(GD_TyreTemperatureFrontRightMiddle()), 2);
            data.NewData.TyreTemperatureFrontRightOuter = Math.Round(ConvertDegreesCToUserUnit(GD_TyreTemperatureFrontRightOuter()), 2);

            data.NewData.TyreTemperatureRearLeftInner = Math.Round(ConvertDegreesCToUserUnit(GD_TyreTemperatureRearLeftInner()), 2);
            data.NewData.TyreTemperatureRearLeftMiddle = Math.Round(ConvertDegreesCToUserUnit(GD_TyreTemperatureRearLeftMiddle()), 2);
            data.NewData.TyreTemperatureRearLeftOuter = Math.Round(ConvertDegreesCToUserUnit(GD_TyreTemperatureRearLeftOuter()), 2);

            data.NewData.TyreTemperatureRearRightInner = Math.Round(ConvertDegreesCToUserUnit(GD_TyreTemperatureRearRightInner()), 2);
            data.NewData.TyreTemperatureRearRightMiddle = Math.Round(ConvertDegreesCToUserUnit(GD_TyreTemperatureRearRightMiddle()), 2);
            data.NewData.TyreTemperatureRearRightOuter = Math.Round(ConvertDegreesCToUserUnit(GD_TyreTemperatureRearRightOuter()), 2);

            data.NewData.CarDamage1 = GD_CarDamage1();
            data.NewData.CarDamage2 = GD_CarDamage2();
            data.NewData.CarDamage3 = GD_CarDamage3();
            data.NewData.CarDamage4 = GD_CarDamage4();
            data.NewData.CarDamage5 = GD_CarDamage5();


            data.NewData.TurnIndicatorLeft = GD_TurnIndicatorLeft();
            data.NewData.TurnIndicatorRight = GD_TurnIndicatorRight();
            data.NewData.PushToPassActive = GD_PushToPassActive();
            data.NewData.IsInPitLane = GD_IsInPitLane();
            data.NewData.IsInPit = GD_IsInPit();
            // A pit entry is a change from 0 to non-zero in IsInPit. On the first sample, a
            // missing old value counts as 0, so starting in the pit counts as entering it.
            if (data.NewData.IsInPit > 0 && (data.OldData?.IsInPit ?? 0) == 0) // Pit Enter
            {
                this.PitEnter = data.NewData.PacketTime;
            }
            if (data.NewData.IsInPit > 0)
            {
                // Seconds since the recorded pit entry, measured on PacketTime.
                data.NewData.IsInPitSince = (this.data.NewData.PacketTime - PitEnter).TotalSeconds;
            }
            else
            {
                // On leaving the pit, the last in-pit duration is kept as LastPitStopDuration
                // until the session restarts. If the previous sample showed 23.4 s in the pit,
                // 23.4 is kept.
                if (data.OldData?.IsInPitSince > 0)
                {
                    this.LastPitStopDuration = data.OldData.IsInPitSince;
                }
                data.NewData.IsInPitSince = 0;
            }

            data.NewData.LastPitStopDuration = this.LastPitStopDuration;

            var pitspeed = GD_PitLimiterSpeed();
            if (pitspeed != null)
            {
                // Stored in the local speed unit and in m/s (km/h divided by 3.6). Both are left
                // untouched when the game reports no limiter speed.
                data.NewData.PitLimiterSpeed = KmhToLocalSpeedUnit(pitspeed.Value);
                data.NewData.PitLimiterSpeedMs = pitspeed.Value / 3.6;
            }
            data.NewData.PitLimiterOn = GD_PitLimiterOn();
            data.NewData.EngineTorque = GD_EngineTorque();

            // Also called from RaiseNewLap, so sector fields reflect the lap history entry added
            // there.
            SetSectorData();

            data.NewData.Rpms = GD_Rpms();
            data.NewData.MaxRpm = GD_MaxRpm();

            data.NewData.CarCoordinates = GD_CarCoordinates();
            data.NewData.RelativeCarCoordinates = GD_RelativeCarCoordinates();

            data.NewData.TrackPositionPercent = NormalizeTrackPosition(GD_TrackPositionPercent());


            data.NewData.Position = GD_Position();

            data.NewData.Clutch = GD_Clutch();
            data.NewData.Throttle = GD_Throttle();
            data.NewData.Brake = GD_Brake();
            data.NewData.Handbrake = GD_Handbrake();

            data.NewData.Turbo = GD_Turbo();
            data.NewData.MaxTurbo = GD_MaxTurbo();


            data.NewData.EstimatedFuelRemaingLaps = GD_EstimatedFuelRemaingLaps();

            // A missing bias becomes 0, rounded to one decimal.
            data.NewData.BrakeBias = Math.Round(GD_BrakeBias() ?? 0, 1);


            data.NewData.MapAllowed = GD_MapAllowed();

            data.NewData.ERSMax = GD_ERSMax();
            data.NewData.ERSStored = GD_ERSStored();
            // 2 stored of 4 max gives 50. A zero max gives 0 instead of a division by zero.
            data.NewData.ERSPercent = data.NewData.ERSMax > 0 ? data.NewData.ERSStored / data.NewData.ERSMax * 100 : 0;


            // Must run after speed, rpm, throttle, pit state and PacketTime are set, because fuel
            // emulation, stint reset and odometer read them.
            ComputreFuelStatsAndOdo();
            // Calc driving aid and calibration data




            data.NewData.DRSEnabled = GD_DRSEnabled();
            data.NewData.DRSAvailable = GD_DRSAvailable();

            data.NewData.TCLevel = GD_TCLevel();
            data.NewData.TCActive = GD_TCActive();
            data.NewData.EngineMap = GD_EngineMap() ?? -1;

            data.NewData.ABSLevel = GD_ABSLevel();
            data.NewData.ABSActive = GD_ABSActive();

            data.NewData.EngineIgnitionOn = GD_EngineIgnitionOn();
            data.NewData.EngineStarted = GD_EngineStarted();

            data.NewData.AccelerationSway = GD_AccelerationSway();
            data.NewData.AccelerationSurge = GD_AccelerationSurge();
            data.NewData.AccelerationHeave = GD_AccelerationHeave();


            data.NewData.RollChangeVelocity = GD_RollChangeVelocity();
            data.NewData.PitchChangeVelocity = GD_PitchChangeVelocity();
            data.NewData.YawChangeVelocity = GD_YawChangeVelocity();

            data.NewData.GroundSpeedKmH = GD_GroundSpeedKmH();
            data.NewData.GroundSpeedLocal = KmhToLocalSpeedUnit(data.NewData.GroundSpeedKmH);


            // Negative counts from the game are clamped to 0 before CurrentLap and RemainingLaps
            // are derived. For example, 20 total and 5 completed give current lap 6 and 15
            // remaining.
            data.NewData.CompletedLaps = Math.Max(0, data.NewData.CompletedLaps);
            data.NewData.TotalLaps = Math.Max(0, data.NewData.TotalLaps);

            data.NewData.CurrentLap = data.NewData.CompletedLaps + 1;
            data.NewData.RemainingLaps = Math.Max(data.NewData.TotalLaps - data.NewData.CompletedLaps, 0);

            // Running maximum of the previous sample's peak and the current torque.
            data.NewData.MaxEngineTorque = Math.Max(Math.Max(data.GameOldData?.MaxEngineTorque ?? 0, data.NewData.MaxEngineTorque), data.NewData.EngineTorque);

            if (data.NewData.BestLapTime < TimeSpan.Zero)
            {
                data.NewData.BestLapTime = TimeSpan.Zero;
            }
            if (data.NewData.LastLapTime < TimeSpan.Zero)
            {
                data.NewData.LastLapTime = TimeSpan.Zero;
            }
            // When the game reports no max rpm, the highest rpm seen so far is used; a previous
            // 7200 and a current 7350 give 7350.
            if (data.NewData.MaxRpm <= 0)
            {
                data.NewData.MaxRpm = Math.Max(Math.Max(data.GameOldData?.MaxRpm ?? 0, data.NewData.MaxRpm), data.NewData.Rpms);
            }

            data.NewData.Rpms = Math.Max(0, data.NewData.Rpms);
            data.NewData.Redline = GD_Redline();

            // Same fallback for tank size. MaxFuel was already set by ComputreFuelStatsAndOdo, so
            // this only applies when that gave 0 or less.
            if (data.NewData.MaxFuel <= 0)
            {
                data.NewData.MaxFuel = Math.Max(Math.Max(data.GameOldData?.MaxFuel ?? 0, data.NewData.MaxFuel), data.NewData.Fuel);
            }
            // Same fallback for boost when the game reports no maximum.
            if (data.NewData.MaxTurbo <= 0)
            {
                data.NewData.MaxTurbo = Math.Max(Math.Max(data.GameOldData?.MaxTurbo ?? 0, data.NewData.MaxTurbo), data.NewData.Turbo);
            }


            // Some games report a speed that must not be converted; SpeedMph then just holds the
            // km/h value.
            bool speedkmhcanconvert = GD_SpeedKmhCanhBeConverted();

            data.NewData.SpeedMph = Math.Round(data.NewData.SpeedKmh * (speedkmhcanconvert ? 0.6213712F : 1F), 2);
            data.NewData.SpeedKmh = Math.Round(data.NewData.SpeedKmh, 2);


            // Tyre dirt level
            var tyreDirtyLevels = new double[] { data.NewData.TyreDirtFrontLeft, data.NewData.TyreDirtFrontRight, data.NewData.TyreDirtRearLeft, data.NewData.TyreDirtRearRight };
            // Each aggregate is over a fixed-size array, so Average, Max and Min never see an
            // empty sequence.
            data.NewData.TyresDirtyLevelAvg = tyreDirtyLevels.Average();
            data.NewData.TyresDirtyLevelMax = tyreDirtyLevels.Max();
            data.NewData.TyresDirtyLevelMin = tyreDirtyLevels.Min();

            // Tyre brake temperature
            var tyreBrakeTemperatures = new double[] { data.NewData.BrakeTemperatureFrontLeft, data.NewData.BrakeTemperatureFrontRight, data.NewData.BrakeTemperatureRearLeft, data.NewData.BrakeTemperatureRearRight };
            data.NewData.BrakesTemperatureAvg = tyreBrakeTemperatures.Average();
            data.NewData.BrakesTemperatureMax = tyreBrakeTemperatures.Max();
            data.NewData.BrakesTemperatureMin = tyreBrakeTemperatures.Min();

            // Tyre temperature
            var tyreTemperatures = new double[] { data.NewData.TyreTemperatureFrontLeft, data.NewData.TyreTemperatureFrontRight, data.NewData.TyreTemperatureRearLeft, data.NewData.TyreTemperatureRearRight };
            data.NewData.TyresTemperatureAvg = tyreTemperatures.Average();
            data.NewData.TyresTemperatureMax = tyreTemperatures.Max();
            data.NewData.TyresTemperatureMin = tyreTemperatures.Min();

            // Tyre wear
            var tyreWears = new double[] { data.NewData.TyreWearFrontLeft, data.NewData.TyreWearFrontRight, data.NewData.TyreWearRearLeft, data.NewData.TyreWearRearRight };
            data.NewData.TyresWearAvg = tyreWears.Average();
            data.NewData.TyresWearMax = tyreWears.Max();
            data.NewData.TyresWearMin = tyreWears.Min();
            // Refreshes last-lap tyre wear each tick from the snapshots that RaiseNewLap keeps.
            SetTyreWearStatistics();

            // Car damage
            var carDamages = new double[] { data.NewData.CarDamage1, data.NewData.CarDamage2, data.NewData.CarDamage3, data.NewData.CarDamage4, data.NewData.CarDamage5 };
            data.NewData.CarDamagesAvg = carDamages.Average();
            data.NewData.CarDamagesMax = carDamages.Max();
            data.NewData.CarDamagesMin = carDamages.Min();

            // Filtered values start as plain copies; nothing in this method filters them.
            data.NewData.FilteredRpms = data.NewData.Rpms;
            data.NewData.FilteredSpeedKmh = data.NewData.SpeedKmh;
            data.NewData.FilteredSpeedMph = data.NewData.SpeedMph;

            // Compute turbo position
            if (data.NewData.MaxTurbo > 0)
            {
                // For example, 1.2 boost with 1.5 max gives 80. The value is left alone when max
                // is 0.
                data.NewData.TurboPercent = data.NewData.Turbo / data.NewData.MaxTurbo * 100;
            }

            // Needs MaxRpm, MaxFuel, Gear and Redline set above. It also sets CarSettings_MaxGears
            // through GetMaxGear.
            SetRedlineInfos();

            // Missing names fall back to the fake names made by ResetFakeNames. The car id falls
            // back to the model that has just been resolved.
            if (data.NewData.CarModel == null)
            {
                data.NewData.CarModel = persist.FakeCarName;
            }
            if (data.NewData.CarId == null)
            {
                data.NewData.CarId = data.NewData.CarModel;
            }
            if (data.NewData.TrackName == null)
            {
                data.NewData.TrackName = persist.FakeTrackName;
            }
            if (data.NewData.TrackId == null)
            {
                data.NewData.TrackId = persist.FakeTrackName;
            }

            // The session and lap maxima live in persist, so they survive SwapData. ResetMaxSpeed
            // and the lap resets clear them.
            persist.SessionMaxSpeed = Math.Max(data.NewData.SpeedKmh, persist.SessionMaxSpeed);
            persist.LapMaxSpeed = Math.Max(data.NewData.SpeedKmh, persist.LapMaxSpeed);
            data.NewData.MaxSpeedKmh = persist.SessionMaxSpeed;
            data.NewData.MaxSpeedMph = Math.Round(persist.SessionMaxSpeed * 0.6213712096214294, 2);
            this.data.NewData.MaxSpeedLocal = this.GameUnitSettings.LocalSpeedUnit == LocalSpeedUnit.Kmh ? this.data.NewData.MaxSpeedKmh : this.data.NewData.MaxSpeedMph;

            if (this.GameUnitSettings.LocalSpeedUnit == LocalSpeedUnit.Kmh)
            {
                data.NewData.SpeedLocal = data.NewData.SpeedKmh;
                data.NewData.SpeedLocalUnit = "KMH";
            }
            else
            {
                data.NewData.SpeedLocal = data.NewData.SpeedMph;
                data.NewData.SpeedLocalUnit = "MPH";
            }
            data.NewData.FilteredSpeedLocal = data.NewData.SpeedLocal;

            // Flags
            if (data.NewData.Flag_Black > 0)
            {
                data.NewData.Flag_Name = "Black";
            }
            else if (data.NewData.Flag_Blue > 0)
            {
                data.NewData.Flag_Name = "Blue";
            }
            else if (data.NewData.Flag_White > 0)
            {
                data.NewData.Flag_Name = "White";
            }
            else if (data.NewData.Flag_Yellow > 0)
            {
                data.NewData.Flag_Name = "Yellow";
            }
            else if (data.NewData.Flag_Checkered > 0)
            {
                data.NewData.Flag_Name = "Checkered";
            }

            // A copy, so laps added later do not change this sample's list.
            data.NewData.SessionLapHistory = persist.SessionLapHistory.ToList();

            // Track
            data.NewData.TrackLength = GD_TrackLength();
            // ReportedTrackLength keeps the game's value. TrackLength falls back to the statistics
            // provider when the game reports 0 or less. A 5000 m track at 0.25 gives 1250 m.
            data.NewData.ReportedTrackLength = GD_TrackLength();
            if (data.NewData.TrackLength <= 0)
            {
                data.NewData.TrackLength = TrackStatisticsProvider.GetTrackLength();
            }
            data.NewData.TrackPositionMeters = data.NewData.TrackLength * data.NewData.TrackPositionPercent;
            data.NewData.ReplayMode = ReplayModesString.AsString(ReplayMode);

            // Opponents
            data.NewData.Opponents = GD_Opponents() ?? new List<Opponent>();
            // Sorted by live position, then official position, then best lap. A zero position or a
            // missing lap time sorts last (9999 or 9999 days). This order decides the leader in
            // ComputeOpponentsData and PlayerLeaderboardPosition below.
            data.NewData.Opponents = data.NewData.Opponents.OrderBy(i => i.LivePosition == 0 ? 9999 : i.LivePosition).ThenBy(i => i.Position == 0 ? 9999 : i.Position).ThenBy(i => i.BestLapTime > TimeSpan.Zero ? i.BestLapTime : TimeSpan.FromDays(9999)).ToList();


            data.NewData.OrientationYaw = GameManagerBaseMaths.NormalizeAngle(GD_OrientationYaw());
            data.NewData.OrientationPitch = GameManagerBaseMaths.NormalizeAngle(GD_OrientationPitch());
            data.NewData.OrientationRoll = GameManagerBaseMaths.NormalizeAngle(GD_OrientationRoll());

            // Yaw velocity and acceleration come from the cleaner. Roll acceleration is the
            // wrapped angle difference divided by deltaT.
            if (data.OldData != null && deltaT > 0)
            {
                data.NewData.OrientationYawVelocity = YawAccelerationCleaner.GetVelocity(data.NewData.OrientationYaw, data.NewData.GuessedElaspedGameTime);
                data.NewData.OrientationYawAcceleration = YawAccelerationCleaner.LastAcceleration;
                data.NewData.OrientationRollAcceleration = GeometryUtilities.AnglesDifference(data.NewData.OrientationRoll, data.OldData.OrientationRoll) / deltaT;
            }

            // Must run before ComputeOpponentsData, whose spotter rotation uses
            // OrientationYawWorld.
            ComputeWorldOrientationYaw();

            if (!IsSpectating())
            {
                // When not spectating and the game lists no player, a synthetic entry named "Me"
                // is added so gaps, positions and spotter have a reference car.
                if (data.NewData.Opponents.Count == 0 || !data.NewData.Opponents.Any(i => i.IsPlayer))
                {
                    data.NewData.Opponents.Add(new Opponent()
                    {
                        CarName = data.NewData.CarModel,
                        BestLapTime = data.NewData.BestLapTime,
                        Coordinates = data.NewData.CarCoordinates,
                        IsPlayer = true,
                        Position = data.NewData.Position,
                        Name = "Me"
                    });
                }
            }

            data.NewData.PlayerName = data.NewData.Opponents.FirstOrDefault(i => i.IsPlayer)?.Name;
            // Also sets NewData.CarClass from the player entry, which the class-based lists below
            // filter on.
            ComputeOpponentsData(data.NewData.Opponents);
            // A null class is grouped under the empty string, and the group's first entry supplies
            // the class name and colours.
            data.NewData.OpponentsClassses = data.NewData.Opponents.GroupBy(i => i.CarClass ?? "").Select(i => new LeaderboardCarClassDescription()
            {
                ClassName = i.First().CarClass,
                ClassColor = i.First().CarClassColor,
                ClassTextColor = i.First().CarClassTextColor,
                CarModels = i.Select(j => j.CarName).Where(j => !string.IsNullOrWhiteSpace(j)).Distinct().ToList(),
                Opponents = i.ToList()
            }).ToList();
            data.NewData.OpponentsPlayerClass = data.NewData.Opponents.Where(i => i.CarClass == data.NewData.CarClass).ToList();
            // Ahead means relative distance 0 or less, behind means more than 0, and each list is
            // ordered nearest first. Opponents with no relative distance are left out, and
            // FilterRelativeOpponents applies the pit and connection rules.
            data.NewData.OpponentsAheadOnTrack = data.NewData.Opponents.Where(i => i.RelativeDistanceToPlayer is not null and <= 0 && FilterRelativeOpponents(i)).OrderBy(i => -i.RelativeDistanceToPlayer).ToList();
            data.NewData.OpponentsBehindOnTrack = data.NewData.Opponents.Where(i => i.RelativeDistanceToPlayer is not null and > 0 && FilterRelativeOpponents(i)).OrderBy(i => i.RelativeDistanceToPlayer).ToList();

            // The player-class versions also require a connected car with coordinates. A null
            // relative distance fails both comparisons.
            data.NewData.OpponentsAheadOnTrackPlayerClass = data.NewData.Opponents.Where(i => i.IsConnected && i.Coordinates != null && i.RelativeDistanceToPlayer <= 0 && i.CarClass == data.NewData.CarClass && FilterRelativeOpponents(i)).OrderBy(i => -i.RelativeDistanceToPlayer).ToList();
            data.NewData.OpponentsBehindOnTrackPlayerClass = data.NewData.Opponents.Where(i => i.IsConnected && i.Coordinates != null && i.RelativeDistanceToPlayer > 0 && i.CarClass == data.NewData.CarClass && FilterRelativeOpponents(i)).OrderBy(i => i.RelativeDistanceToPlayer).ToList();
            data.NewData.OpponentsCount = data.NewData.Opponents.Count();
            data.NewData.PlayerClassOpponentsCount = data.NewData.OpponentsPlayerClass.Count();
            var playerindex = data.NewData.Opponents.FindIndex(i => i.IsPlayer);
            // 1-based place in the sorted list, or -1 when there is no player entry.
            data.NewData.PlayerLeaderboardPosition = playerindex >= 0 ? playerindex + 1 : -1;
            var player = data.NewData.Opponents.FirstOrDefault(i => i.IsPlayer);
            data.NewData.SelfsplitDelta = player?.SplitDeltaSelf;
            data.NewData.BestSplitDelta = player?.SplitDeltaBestLapOpponent;




            // PreParsed values with computing So we can use them also 
            var feedback_data = GD_FeedbackData();
            feedback_data.SetTCActive(data.NewData.TCActive);
            feedback_data.SetABSActive(data.NewData.ABSActive);
            feedback_data.SetPitchChangeVelocity(data.NewData.PitchChangeVelocity);
            feedback_data.SetRollChangeVelocity(data.NewData.RollChangeVelocity);
            feedback_data.SetYawChangeVelocity(data.NewData.YawChangeVelocity);
            feedback_data.SetPitchChangeVelocitySanitized(data.NewData.PitchChangeVelocity);
            feedback_data.SetRollChangeVelocitySanitized(data.NewData.RollChangeVelocity);
            feedback_data.SetYawChangeVelocitySanitized(data.NewData.YawChangeVelocity);
            feedback_data.SetGroundSpeed(data.NewData.GroundSpeedKmH);
            data.NewData.FeedbackData = feedback_data;

            // Orientation sanitizer
            var capabilities = this.GetFeedbackCapabilities(true);
            // When the capabilities ask for it, orientation goes through the gimbal-lock
            // sanitizer, and its outputs are normalized again. Otherwise the sanitized angles
            // equal the raw ones.
            if (capabilities.UseGimbleLockSanitizer)
            {
                MotionSanitizer.Telemetry results = persist.MotionSanitizer.Process(data.NewData.OrientationPitch, data.NewData.OrientationRoll, data.NewData.OrientationYaw);
                NewData.OrientationYawSanitized = GameManagerBaseMaths.NormalizeAngle(results.Y);
                NewData.OrientationPitchSanitized = GameManagerBaseMaths.NormalizeAngle(results.P);
                NewData.OrientationRollSanitized = GameManagerBaseMaths.NormalizeAngle(results.R);
            }
            else
            {
                NewData.OrientationYawSanitized = data.NewData.OrientationYaw;
                NewData.OrientationPitchSanitized = data.NewData.OrientationPitch;
                NewData.OrientationRollSanitized = data.NewData.OrientationRoll;
            }

            // Orientation angular velocity filter
            if (capabilities.RollChangeVelocityEstimated || capabilities.YawChangeVelocityEstimated || capabilities.PitchChangeVelocityEstimated)
            {
                var (raw_rateZ, raw_RateY, raw_RateX) = persist.angularRateFilter.Update(NewData.OrientationYaw, NewData.OrientationPitch, NewData.OrientationRoll);
                var (rateZ, RateY, RateX) = persist.angularRateFilterSanitized.Update(NewData.OrientationYawSanitized, NewData.OrientationPitchSanitized, NewData.OrientationRollSanitized);
                if (capabilities.RollChangeVelocityEstimated)
                {
                    NewData.RollChangeVelocitySanitized = RateX;
                    NewData.RollChangeVelocity = raw_RateX;
                    feedback_data.SetRollChangeVelocity(data.NewData.RollChangeVelocity);
                    feedback_data.SetRollChangeVelocitySanitized(data.NewData.RollChangeVelocitySanitized);
                }
                if (capabilities.PitchChangeVelocityEstimated)
                {
                    NewData.PitchChangeVelocitySanitized = -RateY;
                    NewData.PitchChangeVelocity = -raw_RateY;
                    feedback_data.SetPitchChangeVelocity(data.NewData.PitchChangeVelocity);
                    feedback_data.SetPitchChangeVelocitySanitized(data.NewData.PitchChangeVelocitySanitized);
                }
                if (capabilities.YawChangeVelocityEstimated)
                {
                    NewData.YawChangeVelocitySanitized = rateZ;
                    NewData.YawChangeVelocity = raw_rateZ;
                    feedback_data.SetYawChangeVelocity(data.NewData.YawChangeVelocity);
                    feedback_data.SetYawChangeVelocitySanitized(data.NewData.YawChangeVelocitySanitized);
                }
            }

            // Wheel RGS
            if (capabilities.WheelsSpeed && !capabilities.WheelsRPS)
            {
                // When only wheel speeds are reported, wheel RPS is taken as the speed divided by
                // the constant 1.9.
                for (int k = 0; k < 4; k++)
                {
                    data.NewData.FeedbackData.WheelRPS[k] = data.NewData.FeedbackData.WheelSpeed[k] / 1.9;
                }
            }



            // Others values
            data.NewData.FeedbackData.Speed = data.NewData.SpeedKmh;
            data.NewData.FeedbackData.Brake = data.NewData.Brake;
            data.NewData.FeedbackData.Clutch = data.NewData.Clutch;
            data.NewData.FeedbackData.Throttle = data.NewData.Throttle;
            // A 0 to 1 fraction; Max(1, ...) avoids dividing by zero when MaxRpm is unknown.
            data.NewData.FeedbackData.RPMPercent = data.NewData.Rpms / Math.Max(1, data.NewData.MaxRpm);
            data.NewData.FeedbackData.Gear = GameManagerBaseMaths.GearToInt(data.NewData.Gear);

            // Keeps the last three local velocity vectors and the last three spreads between
            // newest and oldest. VelocityDistance is how far the current spread exceeds the
            // average of the earlier spreads, scaled by an Offset factor of average speed, and
            // stays 0 until three spreads exist. avgstart is computed before the current spread is
            // added, and both queues are emptied when there is no previous sample.
            if (data.OldData != null)
            {
                velocities.Enqueue(data.NewData.FeedbackData.LocalVelocity.ToVector());
                while (velocities.Count > 3)
                {
                    velocities.Dequeue();
                }
                var avgstart = velocitiesDistances.AverageOrDefault(i => (float)i);
                var avgend = velocities.AverageOrDefault(i => (float)i.Length());
                var offset = (MathExtensions.Offset(40, 5, avgend) + 1);

                data.NewData.FeedbackData.VelocityDistance = velocitiesDistances.Count == 3 ? Math.Max(0, (velocities.Last() - velocities.First()).Length() - avgstart) * offset : 0;
                velocitiesDistances.Enqueue((velocities.Last() - velocities.First()).Length());

                while (velocitiesDistances.Count > 3)
                {
                    velocitiesDistances.Dequeue();
                }
            }
            else
            {
                velocitiesDistances.Clear();
                velocities.Clear();
            }
            data.NewData.FeedbackData.OrientationYaw = data.NewData.OrientationYaw;
            data.NewData.FeedbackData.OrientationPitch = data.NewData.OrientationPitch;
            data.NewData.FeedbackData.OrientationRoll = data.NewData.OrientationRoll;
            data.NewData.FeedbackData.Coordinates = data.NewData.CarCoordinates ?? new double[3];
            // Yaw rate over about 150 ms of packet time, with angle wrap handled.
            data.NewData.FeedbackData.OrientationYawChangePerSecond = GetYawChangePerSecond();









            // Computed


            var value_AccelerationSurge = GD_AccelerationSurge();
            if (value_AccelerationSurge == null)
            {
                if (data.OldData != null)
                {
                    if ((DateTime.Now - data.OldData.PacketTime).TotalSeconds > 0)
                    {
                        persist.Acceleration = persist.Acceleration ?? new Queue<KeyValuePair<DateTime, double>>();

                        var val = data.NewData.SpeedKmh;
                        if (data.NewData.FeedbackData.GroundSpeed != null)
                        {
                            val = data.NewData.FeedbackData.GroundSpeed.Value;
                        }
                        do
                        {
                            persist.Acceleration.Enqueue(new KeyValuePair<DateTime, double>(DateTime.Now, val));
                        }
                        while (persist.Acceleration.Count < 2);
                        persist.Acceleration.Enqueue(new KeyValuePair<DateTime, double>(DateTime.Now, val));
                        while (persist.Acceleration.Count > 3)
                        {
                            persist.Acceleration.Dequeue();
                        }

                        var s = persist.Acceleration.Peek();
                        data.NewData.GlobalAccelerationG = ((val * 0.277778D) - (s.Value * 0.277778D)) / (DateTime.Now - s.Key).TotalSeconds;
                    }
                }
            }
            else
            {
                data.NewData.GlobalAccelerationG = (-value_AccelerationSurge.Value);
            }

            // The suspension and landing calculations run only when the reader declares the
            // matching capability.
            if (capabilities.SuspensionPosition)
            {
                ComputeSuspensionPositionData();
            }

            if (capabilities.LandingEffect)
            {
                ComputeOffGroundData();
            }

            var lapsleftfuel = this.FuelStatisticsProvider.GetFuelRemainingLaps();

            data.NewData.CarSettings_FuelAlertFuelRemainingLaps = lapsleftfuel;
            // The alert is active only with some laps of fuel left, outside the pit, with the
            // alert enabled, fuel above 0 and laps left at or below the threshold. A threshold of
            // 2 and 1.5 laps left gives 1.
            data.NewData.CarSettings_FuelAlertActive = lapsleftfuel > 0 &&
                                                        data.NewData.IsInPit == 0 &&
                                                        this.CarManager.GameSettings.EnableLowFuelAlert &&
                                                        data.NewData.Fuel > 0 &&
                                                        lapsleftfuel <= this.CarManager.GameSettings.LowFuelLapsLevel ? 1 : 0;
            data.NewData.CarSettings_FuelAlertEnabled = this.CarManager.GameSettings.EnableLowFuelAlert ? 1 : 0;
            data.NewData.CarSettings_FuelAlertLaps = this.CarManager.GameSettings.LowFuelLapsLevel;

            // Updated every tick, so the metadata written when recording ends holds the last car
            // and track.
            this.ReplayMetadata.CarModel = data.NewData.CarModel;
            this.ReplayMetadata.TrackName = data.NewData.TrackName;

            // Runs last because its fallback needs the opponents' relative angles and distances
            // computed above.
            SetSpotterData();
        }

        /// <summary>
        /// Rotates a local velocity (forward, lateral, upward) into the world frame using roll,
        /// negated pitch and yaw. The degrees are converted with π/180 and the matrices are
        /// combined as X·Y·Z.
        /// </summary>
        private System.Numerics.Vector3 LocaltoWorldVelocity(GameReaderCommon.Feedback.LocalVelocity localVelocitysource)
        {
            System.Numerics.Vector3 localVelocity = new System.Numerics.Vector3((float)localVelocitysource.Forward, (float)localVelocitysource.Lateral, (float)localVelocitysource.Upward);
            float orientationYaw = (float)NewData.FeedbackData.OrientationYaw;
            float orientationPitch = (float)-NewData.FeedbackData.OrientationPitch;
            float orientationRoll = (float)NewData.FeedbackData.OrientationRoll;

            // Convert angles from degrees to radians
            float yawRadians = 0.0174532924F * orientationYaw;
            float pitchRadians = 0.0174532924F * orientationPitch;
            float rollRadians = 0.0174532924F * orientationRoll;

            // Create rotation matrices
            System.Numerics.Matrix4x4 rotationMatrixZ = System.Numerics.Matrix4x4.CreateRotationZ(yawRadians);
            System.Numerics.Matrix4x4 rotationMatrixY = System.Numerics.Matrix4x4.CreateRotationY(pitchRadians);
            System.Numerics.Matrix4x4 rotationMatrixX = System.Numerics.Matrix4x4.CreateRotationX(rollRadians);

            // Combine rotation matrices (order matters: X * Y * Z)
            System.Numerics.Matrix4x4 rotationMatrix = rotationMatrixX * rotationMatrixY * rotationMatrixZ;

            // Apply rotation to the local velocity vector
            System.Numerics.Vector3 worldVelocity = System.Numerics.Vector3.Transform(localVelocity, rotationMatrix);
            return worldVelocity;
        }

        /// <summary>
        /// Rolling windows of three entries each, used for VelocityDistance in PreParseDataBase.
        /// </summary>
        private Queue<System.Numerics.Vector3> velocities = new Queue<System.Numerics.Vector3>();
        private Queue<double> velocitiesDistances = new Queue<double>();
        /// <summary>
        /// Moving average of world vertical acceleration over 300 ms. IsFlying is judged on this
        /// average.
        /// </summary>
        TaltaZa.Extensions.TimeMovingAverage worldZVelocity = new TaltaZa.Extensions.TimeMovingAverage()
        {
            MaxTimeMs = 300,
            MaxSamples = 500
        };
        /// <summary>
        /// Last landing force detected per wheel, in order front-left, front-right, rear-left,
        /// rear-right.
        /// </summary>
        double[] jumpForce = new double[4];
        /// <summary>
        /// Per-wheel histories for LandingForce: recent absolute changes in suspension velocity,
        /// and the deviations of the last two ticks.
        /// </summary>
        private Queue<double>[] oldSuspensionVelocityDiff = new Queue<double>[]
        {
            new Queue<double>(),
            new Queue<double>(),
            new Queue<double>(),
            new Queue<double>()
        };
        private Queue<double>[] oldSuspensionVelocity = new Queue<double>[]
        {
            new Queue<double>(),
            new Queue<double>(),
            new Queue<double>(),
            new Queue<double>()
        };
        private double[] oldSuspensionEcartType = new double[4];
        private double[] oldSuspensionEcartTypeMinus1 = new double[4];
        /// <summary>
        /// LandingForce resets all wheel histories when more than 500 ms pass between calls.
        /// </summary>
        DateTime lastLandingCall = DateTime.MinValue;

        /// <summary>
        /// IsFlying is 1 while the 300 ms average of world vertical acceleration is below -8.5.
        /// Flight start and end times carry over from the previous sample. A takeoff within 100 ms
        /// of the last landing counts as the same flight, so the start is kept and the end is
        /// cleared. The front and rear landing forces are the larger of each axle's wheels. They
        /// are kept only when the last flight lasted over 0.1 s and ended within the last 200 ms,
        /// otherwise they are set to 0.
        /// </summary>
        private void ComputeOffGroundData()
        {
            if (data.OldData?.FeedbackData != null)
            {
                worldZVelocity.Enqueue(data.NewData.FeedbackData.WorldAccelerationZ);
                data.NewData.FeedbackData.WorldAccelerationZSmoothed = worldZVelocity.CurrentAverage;
                data.NewData.FeedbackData.IsFlying = worldZVelocity.CurrentAverage < -8.5 ? 1 : 0;

                data.NewData.FeedbackData.LastFlightStartedAt = data.OldData?.FeedbackData?.LastFlightStartedAt;
                data.NewData.FeedbackData.LastFlightEndedAt = data.OldData?.FeedbackData?.LastFlightEndedAt;
                var time = DateTime.UtcNow;
                if (data.NewData.FeedbackData.IsFlying > 0 && data.OldData.FeedbackData.IsFlying == 0)
                {
                    if (data.NewData.FeedbackData.LastFlightEndedAt.HasValue && (time - data.NewData.FeedbackData.LastFlightEndedAt.Value).TotalMilliseconds < 100)
                    {
                        data.NewData.FeedbackData.LastFlightEndedAt = null;
                    }
                    else
                    {
                        data.NewData.FeedbackData.LastFlightEndedAt = null;
                        data.NewData.FeedbackData.LastFlightStartedAt = time;
                    }
                }
                if (data.OldData.FeedbackData.IsFlying > 0 && data.NewData.FeedbackData.IsFlying == 0)
                {
                    data.NewData.FeedbackData.LastFlightEndedAt = time;
                }

                var distances = data.NewData.FeedbackData.SuspensionLandingImpactVelocityMs;

                // All four wheels are handled every tick; LandingForce's 500 ms gap check covers
                // all wheels at once.
                distances[0] = LandingForce(0);
                distances[1] = LandingForce(1);
                distances[2] = LandingForce(2);
                distances[3] = LandingForce(3);

                data.NewData.FeedbackData.LandingFrontForce = Math.Max(distances[0], distances[1]);
                data.NewData.FeedbackData.LandingRearForce = Math.Max(distances[2], distances[3]);


                if (data.NewData.FeedbackData.LandingFrontForce > 0 || data.NewData.FeedbackData.LandingRearForce > 0)
                {
                    if (data.NewData.FeedbackData.LastFlightDuration > 0.1 && (time - (data.NewData.FeedbackData.LastFlightEndedAt ?? time)).TotalMilliseconds < 200)
                    {

                    }
                    else
                    {
                        data.NewData.FeedbackData.LandingFrontForce = 0;
                        data.NewData.FeedbackData.LandingRearForce = 0;
                    }
                }


            }
        }
        /// <summary>
        /// Disconnected cars, the player and cars in the garage are always excluded. The relative
        /// mode decides whether cars in the pit lane or pit box count. An unknown mode throws,
        /// which aborts the tick since this runs inside PreParseDataBase.
        /// </summary>
        public bool FilterRelativeOpponents(GameReaderCommon.Opponent i)
        {
            if (!i.IsConnected) return false;
            if (i.IsPlayer) return false;
            if (i.IsCarInGarage == true) return false;
            switch (this.LeaderboardRelativeMode)
            {
                case LeaderboardRelativeMode.Track:
                    return i.IsCarInPit == false && i.IsCarInPitLane == false;
                case LeaderboardRelativeMode.TrackPitLane:
                    return i.IsCarInPit == false;
                case LeaderboardRelativeMode.TrackPitLanePit:
                    return true;
                default:
                    throw new InvalidEnumArgumentException("LeaderboardRelativeMode");
            }

        }
        /// <summary>
        /// Guessed game time between samples in milliseconds, or 0.016 with no previous sample.
        /// PreParseDataBase uses it as a greater-than-0 check and as the divisor for roll
        /// acceleration.
        /// </summary>
        private double GetDT()
        {
            double deltaT = 0.016;
            if (data.OldData != null && data.NewData != null)
            {
                deltaT = (data.NewData.GuessedElaspedGameTime - data.OldData.GuessedElaspedGameTime).TotalMilliseconds;
            }

            return deltaT;
        }

        /// <summary>
        /// Gets the stored settings for this car from CarManager, passing in the values observed so
        /// far. Overrides replace the game's max rpm, fuel and redline. Without a redline override,
        /// the redline is MaxRpm × RedLinePercent / 100, so 8000 at 95 % gives 7600. Shift light 1
        /// is Rpms' Offset within the band ending shiftlight2 below the gear redline, and shift
        /// light 2 within the last shiftlight2 band. With 8000 max and 5 % for each light, the
        /// bands are 6800–7200 and 7200–7600.
        /// </summary>
        private void SetRedlineInfos()
        {
            var carsettings = CarManager.EnsureCar(data.NewData.CarId, data.NewData.CarModel, data.NewData.MaxRpm, data.NewData.MaxFuel, data.NewData.Gear, data.NewData.Redline);
            data.NewData.CarSettings = carsettings;
            var settings = CarManager.GameSettings;


            data.NewData.CarSettings_MaxRPM = carsettings.OverrideMaxRpm ? carsettings.MaxRpm : data.NewData.MaxRpm;
            data.NewData.CarSettings_MaxFUEL = carsettings.OverrideMaxFuel ? carsettings.MaxFuel : data.NewData.MaxFuel;

            data.NewData.CarSettings_RedLineRPM = carsettings.OverrideRedline ? carsettings.Redline : data.NewData.MaxRpm * settings.RedLinePercent / 100;

            data.NewData.CarSettings_CurrentGearRedLineRPM = GetCurentGearRedlineRPM(carsettings, settings);

            data.NewData.CarSettings_RPMRedLineSetting = carsettings.OverrideRedline ? carsettings.Redline : settings.RedLinePercent;
            data.NewData.CarSettings_RPMRedLinePerGearOverride = carsettings.EnablePerGearRedline ? 1 : 0;


            data.NewData.CarSettings_CurrentDisplayedRPMPercent = Math.Max(0, MathExtensions.Offset(0, data.NewData.CarSettings_MaxRPM, data.NewData.Rpms, true)) * 100;

            // Set only when rpm reaches the current gear's redline and a max rpm is known.
            data.NewData.CarSettings_RPMRedLineReached = data.NewData.CarSettings_CurrentGearRedLineRPM <= data.NewData.Rpms && data.NewData.CarSettings_MaxRPM > 0 ? 1 : 0;
            data.NewData.CarSettings_RedLineDisplayedPercent = Math.Max(0, MathExtensions.Offset(0, data.NewData.CarSettings_MaxRPM, data.NewData.CarSettings_CurrentGearRedLineRPM, true)) * 100;


            var shiftlight1 = data.NewData.CarSettings_MaxRPM * settings.ShiftLight1 / 100;
            var shiftlight2 = data.NewData.CarSettings_MaxRPM * settings.ShiftLight2 / 100;

            data.NewData.CarSettings_RPMShiftLight1 = MathExtensions.Offset(data.NewData.CarSettings_CurrentGearRedLineRPM - shiftlight1 - shiftlight2, data.NewData.CarSettings_CurrentGearRedLineRPM - shiftlight2, data.NewData.Rpms, true);
            data.NewData.CarSettings_RPMShiftLight2 = MathExtensions.Offset(data.NewData.CarSettings_CurrentGearRedLineRPM - shiftlight2, data.NewData.CarSettings_CurrentGearRedLineRPM, data.NewData.Rpms, true);
            GetMaxGear(carsettings);
        }



        /// <summary>
        /// A per-gear redline wins when enabled and defined for this gear. If per-gear is disabled,
        /// the game's redline × PercentOfGameReportedRedline / 100 is used when syncing is on and
        /// the game reports one, so 8000 at 98 gives 7840. Otherwise the car's override redline or
        /// MaxRpm × RedLinePercent / 100 applies. Per-gear enabled with no value for the gear skips
        /// the game sync and falls through to the last rule.
        /// </summary>
        private double GetCurentGearRedlineRPM(CarSettings carSettings, GameReaderCommon.GameSettings.Car.GameSettings globalsettings)
        {
            if (carSettings.EnablePerGearRedline is true)
            {
                var redline_gear = carSettings.GetRedline(data.NewData.Gear);
                if (redline_gear != null)
                {
                    return redline_gear.Value;
                }
            }
            else if (this.data.NewData.Redline > 0 && globalsettings.SyncPerGearRedlineFromGameWhenPossible)
            {
                return this.data.NewData.Redline * globalsettings.PercentOfGameReportedRedline / 100D;
            }
            if (!carSettings.OverrideRedline)
            {
                return data.NewData.MaxRpm * globalsettings.RedLinePercent / 100;
            }
            return carSettings.Redline;
        }

        /// <summary>
        /// 0.264172 converts litres to US gallons; any other fuel unit keeps a ratio of 1.
        /// </summary>
        private double GetFuelConvertRatio()
        {
            double fuelConvertRatio = 1;
            if (this.GameUnitSettings.LocalFuelUnit == LocalFuelUnit.Gallons)
            {
                fuelConvertRatio = 0.264172;
            }

            return fuelConvertRatio;
        }

        /// <summary>
        /// Fuel comes from the game scaled to the user unit, or is emulated. Emulation fixes
        /// MaxFuel at 100 and lowers FuelRaw by seconds × rpm × throttle/100 × 0.005/1000; 0.1 s at
        /// 6000 rpm and full throttle drops 0.003. FuelRaw stays in game units for the consumption
        /// figures below.
        /// </summary>
        private void ComputreFuelStatsAndOdo()
        {


            var fuelConvertRatio = GetFuelConvertRatio();

            if (!GD_EmulateFuel())
            {
                data.NewData.MaxFuel = GD_MaxFuel() * fuelConvertRatio;
                data.NewData.Fuel = GD_Fuel() * fuelConvertRatio;
                data.NewData.FuelRaw = GD_Fuel();
            }
            else
            {
                data.NewData.MaxFuel = 100;
                if (OldData != null)
                {
                    var base_fuel = this.OldData.FuelRaw;
                    var deltafuel = (this.data.NewData.PacketTime - OldData.PacketTime).TotalSeconds * data.NewData.Rpms * data.NewData.Throttle / 100 * 0.005 / 1000;
                    data.NewData.FuelRaw = base_fuel - deltafuel;
                    data.NewData.Fuel = data.NewData.FuelRaw * fuelConvertRatio;
                }
                else
                {
                    data.NewData.FuelRaw = 100;
                }
            }
            if (data.NewData != null && data.NewData.MaxFuel > 0)
            {
                // With emulation the percentage is taken from FuelRaw; otherwise 40 of 80 gives
                // 50.
                data.NewData.FuelPercent = (GD_EmulateFuel() ? data.NewData.FuelRaw : data.NewData.Fuel) / data.NewData.MaxFuel * 100;
            }

            // Any time in the pit or pit lane restarts the stint distance.
            if (data.NewData.IsInPit > 0 || data.NewData.IsInPitLane > 0)
            {
                persist.StintOdo = 0;
            }

            // Mesure Odo 
            if (data.OldData != null && !data.GamePaused && data.OldData.SpeedKmh > 0 && data.NewData.SpeedKmh > 0)
            {
                // sanity check
                if ((data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds < 1)
                {
                    var distanceMeters = (data.OldData.SpeedKmh + data.NewData.SpeedKmh) / 2.0 * (data.NewData.PacketTime - data.OldData.PacketTime).TotalHours * 1000;
                    persist.SessionOdo += distanceMeters;
                    persist.StintOdo += distanceMeters;

                    // Samples older than 10 s are dropped. Consumption is the fuel drop over the
                    // distance in that window: 0.05 over 500 m gives 10 L/100 km, 28.2 MPG UK and
                    // 23.5 MPG US. Nothing is computed unless both distance and fuel drop are
                    // positive.
                    var odoSample = new OdoData() { fuel = data.NewData.FuelRaw, odo = persist.SessionOdo, time = data.OldData.PacketTime };
                    odoSamples.Enqueue(odoSample);
                    while (odoSamples.Count > 0 && (data.OldData.PacketTime - odoSamples.Peek().time).TotalSeconds > 10)
                    {
                        odoSamples.Dequeue();
                    }

                    // The sample just added has age 0, so the queue is never empty here.
                    var oldestSample = odoSamples.First();
                    var deltaMeters = odoSample.odo - oldestSample.odo;
                    var deltafuel = -(odoSample.fuel - oldestSample.fuel);
                    if (deltaMeters > 0 && deltafuel > 0)
                    {

                        data.NewData.InstantConsumption_L100KM = (deltafuel / deltaMeters * 1000 * 100);
                        data.NewData.InstantConsumption_MPG_UK = 454.60900000000004 / (1.609344 * data.NewData.InstantConsumption_L100KM);
                        data.NewData.InstantConsumption_MPG_US = 378.5411784 / (1.609344 * data.NewData.InstantConsumption_L100KM);
                    }
                }
            }

            data.NewData.SessionOdo = persist.SessionOdo;
            // Goes through KmhToLocalSpeedUnit, so with mph as the speed unit the metre total is
            // multiplied by 0.6213712.
            data.NewData.SessionOdo = KmhToLocalSpeedUnit(persist.SessionOdo);



            data.NewData.StintOdo = persist.StintOdo;
            data.NewData.StintOdoLocalUnit = KmhToLocalSpeedUnit(data.NewData.StintOdo);
        }
        /// <summary>
        /// PacketTime of the last pit entry; IsInPitSince is measured from it.
        /// </summary>
        private DateTime PitEnter { get; set; }

        /// <summary>
        /// Returns the value unchanged in km/h mode, otherwise scales it to mph: 100 becomes 62.14.
        /// The nullable overload below passes null through.
        /// </summary>
        public double KmhToLocalSpeedUnit(double value)
        {
            if (this.GameUnitSettings.LocalSpeedUnit == LocalSpeedUnit.Kmh)
            {
                return value;
            }
            return value * 0.6213712096214294;
        }
        public double? KmhToLocalSpeedUnit(double? value)
        {
            if (value == null)
            {
                return null;
            }

            if (this.GameUnitSettings.LocalSpeedUnit == LocalSpeedUnit.Kmh)
            {
                return value.Value;
            }
            return value.Value * 0.6213712096214294;
        }

        /// <summary>
        /// Stores the game's sector 1 and 2 times in the current lap's sector store. The last
        /// sector is added at lap end by AddLapHistoryEntry. Current-lap splits and the last sector
        /// time come from that store, last-lap sectors from the newest history entry, best-lap
        /// sectors from the session's best lap, and best sectors per index from the session.
        /// </summary>
        private void SetSectorData()
        {
            data.NewData.CurrentSectorIndex = GD_CurrentSectorIndex();
            data.NewData.SectorsCount = GD_SectorsCount();
            var sector1Time = GD_Sector1Time();
            var sector2Time = GD_Sector2Time();



            persist.StoreStectorTime(1, sector1Time);
            persist.StoreStectorTime(2, sector2Time);
            data.NewData.SectorDetails = persist.SectorTimes.Data.Select(i => i.Value).ToList().AsReadOnly();


            data.NewData.Sector1Time = persist.GetCurrentLapSectorSplit(1);
            data.NewData.Sector2Time = persist.GetCurrentLapSectorSplit(2);

            data.NewData.LastSectorTime = persist.GetLastSectorTime();
            data.NewData.LastSectorTimeAnyLap = persist.GetLastSectorTimeAnyLap();

            var lastlaphistory = persist.SessionLapHistory.LastOrDefault();
            data.NewData.Sector1LastLapTime = lastlaphistory?.GetSectorTime(1);
            data.NewData.Sector2LastLapTime = lastlaphistory?.GetSectorTime(2);
            data.NewData.Sector3LastLapTime = lastlaphistory?.GetSectorTime(3);

            var besttime = persist.GetSessionBestLap();
            data.NewData.Sector1BestLapTime = besttime?.GetSectorTime(1);
            data.NewData.Sector2BestLapTime = besttime?.GetSectorTime(2);
            data.NewData.Sector3BestLapTime = besttime?.GetSectorTime(3);

            data.NewData.Sector1BestTime = persist.GetBestSectorTime(1);
            data.NewData.Sector2BestTime = persist.GetBestSectorTime(2);
            data.NewData.Sector3BestTime = persist.GetBestSectorTime(3);
        }
        /// <summary>
        /// Last world yaw from travel direction, kept while the car barely moves.
        /// </summary>
        double LastYawAngle;
        private Queue<double[]> _prevcoordines = new Queue<double[]>();

        /// <summary>
        /// Yaw can be  0 to 360 , -180 to 180, or 0 to 1
        /// We use coordinates to determine a world orientation that is constant 0-359
        /// Usefull for VR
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
                if (GameManagerBaseMaths.Distance(_prevcoordines.Last(), _prevcoordines.First()) > 0.25)
                {
                    LastYawAngle = 180F + Vector.AngleBetween(new Vector(0, -1), new Vector(_prevcoordines.Last()[0] - _prevcoordines.First()[0], _prevcoordines.Last()[2] - _prevcoordines.First()[2]));
                }
                data.NewData.OrientationYawWorld = LastYawAngle;
            }
            else
            {
                data.NewData.OrientationYawWorld = data.NewData.OrientationYaw;
            }
        }


        /// <summary>
        /// Per wheel, keeps running extremes of suspension position taken from the previous sample.
        /// A position of exactly 0 leaves both untouched, and with no previous feedback the current
        /// position seeds them.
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
        }

        /// <summary>
        /// Spotter values from the game are used when it gives either side. Otherwise, above 5 km/h
        /// and out of reverse, the nearest opponent within 10 units whose relative angle is between
        /// -45 and -135 counts as left, and between 45 and 135 as right. Opponents at the origin or
        /// without coordinates are skipped. In the game-provided case the distance, angle and draft
        /// fields are not set here.
        /// </summary>
        private void SetSpotterData()
        {
            var left = GD_SpotterCarLeft();
            var right = GD_SpotterCarRight();
            if (left != null || right != null)
            {
                data.NewData.SpotterCarLeft = left ?? 0;
                data.NewData.SpotterCarRight = right ?? 0;
            }
            else
            {
                if (data.NewData.SpeedKmh > 5 && data.NewData.Gear != "R")
                {
                    var opponenttoleft = data.NewData.Opponents.Where(i => !i.IsPlayer && i.Coordinates != null && i.Coordinates.Any(j => j != 0) && i.RelativeVectorAngleToPlayer.IsBetween(-45, -135)).OrderBy(i => i.RelativeVectorLengthToPlayer).FirstOrDefault(i => i.RelativeVectorLengthToPlayer < 10);
                    var opponenttoright = data.NewData.Opponents.Where(i => !i.IsPlayer && i.Coordinates != null && i.Coordinates.Any(j => j != 0) && i.RelativeVectorAngleToPlayer.IsBetween(45, 135)).OrderBy(i => i.RelativeVectorLengthToPlayer).FirstOrDefault(i => i.RelativeVectorLengthToPlayer < 10);
                    data.NewData.SpotterCarLeft = opponenttoleft != null ? 1 : 0;
                    data.NewData.SpotterCarRight = opponenttoright != null ? 1 : 0;
                    data.NewData.SpotterCarLeftDistance = opponenttoleft == null ? 0 : opponenttoleft.RelativeVectorLengthToPlayer;
                    data.NewData.SpotterCarRightDistance = opponenttoright == null ? 0 : opponenttoright.RelativeVectorLengthToPlayer;
                    data.NewData.SpotterCarLeftAngle = opponenttoleft == null ? 0 : opponenttoleft.RelativeVectorAngleToPlayer;
                    data.NewData.SpotterCarRightAngle = opponenttoright == null ? 0 : opponenttoright.RelativeVectorAngleToPlayer;

                    // Draft candidates are opponents within ±30 degrees of straight ahead and
                    // closer than 80 units.
                    var opponentsforward = data.NewData.Opponents.Where(i => !i.IsPlayer && i.Coordinates != null && i.Coordinates.Any(j => j != 0) && i.RelativeVectorAngleToPlayer.IsBetween(-30, 30)).Where(i => i.RelativeVectorLengthToPlayer < 80);
                    if (opponentsforward.Any())
                    {
                        // The strongest candidate gives the draft value, clamped to 0 to 1.
                        // GetDraftValue also stores each candidate's own estimate on the opponent.
                        data.NewData.DraftEstimate = Math.Max(0, opponentsforward.Max(GetDraftValue).Clamp(0, 1));
                    }
                }
            }
        }

        /// <summary>
        /// The product of an angle factor, 1 minus Offset over 2–20 degrees, and a squared distance
        /// factor, 1 minus the clamped Offset over 2–60 units. The result is stored on the opponent
        /// and returned.
        /// </summary>
        private double GetDraftValue(Opponent arg)
        {
            var anglefactor = 1 - MathExtensions.Offset(2, 20, Math.Abs(arg.RelativeVectorAngleToPlayer));
            var distfactor = Math.Pow(1 - (MathExtensions.Offset(2, 60, Math.Abs(arg.RelativeVectorLengthToPlayer))).Clamp(0, 1), 2);
            arg.DraftEstimate = anglefactor * distfactor;
            return arg.DraftEstimate;
        }

        /// <summary>
        /// Population standard deviation, dividing by the count; {1, 3} gives 1. An empty sequence
        /// gives 0.
        /// </summary>
        private static double standardDeviation(IEnumerable<double> sequence)
        {
            double result = 0;

            if (sequence.Any())
            {
                double average = sequence.Average();
                result = Math.Sqrt(sequence.Sum(d => Math.Pow(d - average, 2)) / sequence.Count());
            }
            return result;
        }

        /// <summary>
        /// Keeps up to 10 recent absolute changes in this wheel's suspension velocity. It returns 0
        /// until 9 are held or while below 20 km/h. A landing is the deviation of the last two
        /// ticks below 0.1, as in a quiet flight, followed by a current deviation above 0.5. The
        /// result is then the absolute suspension velocity. Deviations reset to MaxValue, so at
        /// least two computed deviations must come before any detection.
        /// </summary>
        private double LandingForce(int basedix)
        {
            if ((DateTime.UtcNow - lastLandingCall).TotalMilliseconds > 500)
            {
                for (int i = 0; i < 4; i++)
                {
                    oldSuspensionVelocityDiff[i].Clear();
                    oldSuspensionVelocity[i].Clear();
                    oldSuspensionEcartType[i] = double.MaxValue;
                    oldSuspensionEcartTypeMinus1[i] = double.MaxValue;
                }
            }
            lastLandingCall = DateTime.UtcNow;

            var nbelementsmax = 10;
            while (oldSuspensionVelocityDiff[basedix].Count > nbelementsmax - 1)
            {
                oldSuspensionVelocityDiff[basedix].Dequeue();
            }
            oldSuspensionVelocityDiff[basedix].Enqueue(Math.Abs(data.NewData.FeedbackData.SuspensionVelocityMs[basedix] - data.OldData.FeedbackData.SuspensionVelocityMs[basedix]));

            if (oldSuspensionVelocityDiff[basedix].Count < nbelementsmax - 1 || data.NewData.SpeedKmh < 20)
            {
                oldSuspensionEcartType[basedix] = double.MaxValue;

                return 0;
            }
            var minus2 = oldSuspensionEcartTypeMinus1[basedix];
            oldSuspensionEcartTypeMinus1[basedix] = oldSuspensionEcartType[basedix];
            var minusone = oldSuspensionEcartType[basedix];

            var ecartType = standardDeviation(oldSuspensionVelocityDiff[basedix]);
            oldSuspensionEcartType[basedix] = ecartType;

            var avg = oldSuspensionVelocityDiff[basedix].Average();
            // How far the current change exceeds the window's average plus one standard deviation.
            data.NewData.FeedbackData.SuspensionValelocityStandardAverage[basedix] = Math.Abs(data.NewData.FeedbackData.SuspensionVelocityMs[basedix] - data.OldData.FeedbackData.SuspensionVelocityMs[basedix]) - (avg + ecartType);
            data.NewData.FeedbackData.SuspensionValelocityStandardDeviation[basedix] = ecartType;

            if (Math.Min(minus2, minusone) < 0.1 && ecartType > 0.5)
            {
                jumpForce[basedix] = Math.Abs(data.NewData.FeedbackData.SuspensionVelocityMs[basedix]);

                return jumpForce[basedix];
            }

            return 0;
        }

        /// <summary>
        /// The game's gear count wins when positive. If the game gives none and a car model is
        /// known, the count from the car's stored settings is used. Otherwise it is the highest
        /// numeric gear seen, so gear "4" after a previous maximum of 3 gives 4; non-numeric gears
        /// such as "N" leave it unset.
        /// </summary>
        private void GetMaxGear(GameReaderCommon.GameSettings.Car.CarSettings carSettings)
        {
            var gd_maxg = GD_MaxGears();
            if (gd_maxg > 0)
            {
                data.NewData.CarSettings_MaxGears = gd_maxg;
                return;
            }

            if (data.NewData.CarModel != null)
            {
                data.NewData.CarSettings_MaxGears = (int)carSettings.MaxGears;
                return;
            }
            if (int.TryParse(data.NewData.Gear, out var gear))
            {
                data.NewData.CarSettings_MaxGears = Math.Max(gear, data?.OldData?.CarSettings_MaxGears ?? 0);
            }

        }

        /// <summary>
        /// A 150 ms window; AnglesDifference handles wrap so 359° to 1° counts as a small change.
        /// </summary>
        private double GetYawChangePerSecond()
        {
            return GetchangePerSecond(YawQueue, data.NewData.FeedbackData.OrientationYaw, 150, (a, b) =>
            {
                return GeometryUtilities.AnglesDifference(a, b);
            });
        }

        /// <summary>
        /// Adds the current value with its PacketTime. Once more than two entries exist, entries
        /// older than delay ms are dropped while at least two remain. The rate is the change from
        /// the oldest entry to now divided by the seconds between them; 10° then 13° 100 ms later
        /// gives 30°/s. With two or fewer entries, or equal timestamps, the result is 0.
        /// </summary>
        private double GetchangePerSecond(Queue<KeyValuePair<DateTime, double>> queue, double d, double delay = 250, Func<double, double, double> extractvalue = null)
        {
            double yawDegreesPerSecond = 0;

            queue.Enqueue(new KeyValuePair<DateTime, double>(data.NewData.PacketTime, d));

            if (queue.Count > 2)
            {
                while (queue.Count > 2 && (data.NewData.PacketTime - queue.Peek().Key).TotalMilliseconds > delay)
                {
                    queue.Dequeue();
                }

                var queueItem = queue.Peek();
                if (extractvalue == null)
                {
                    yawDegreesPerSecond = queueItem.Key == data.NewData.PacketTime ? 0 : (double)(d - queueItem.Value) / (data.NewData.PacketTime - queueItem.Key).TotalSeconds;
                }
                else
                {
                    yawDegreesPerSecond = queueItem.Key == data.NewData.PacketTime ? 0 : (double)(extractvalue.Invoke(d, queueItem.Value)) / (data.NewData.PacketTime - queueItem.Key).TotalSeconds;
                }
            }
            return yawDegreesPerSecond;
        }



        /// <summary>
        /// Reads one frame under ReplayLock. NotOnTime means the frame is not due, so the tick ends
        /// before SwapData and the previous sample stays published. Success runs the live pipeline
        /// without PostParseData or recording. Any other result rewinds the reader and publishes a
        /// not-running state with track and car cleared. With no reader every tick publishes
        /// not-running.
        /// </summary>
        protected void ReplayLoop()
        {
            try
            {

                var dataok = false;
                if (this.ReplayReader != null)
                {
                    var readResult = GameReaderCommon.Replays.ReadResult.Failed;
                    serializationType wantedData = default(serializationType);
                    lock (ReplayLock)
                    {
                        readResult = this.ReplayReader.Read();
                        if (readResult == ReadResult.Success)
                        {
                            wantedData = this.ReplayReader.Data;
                        }
                    }

                    if (readResult == ReadResult.NotOnTime)
                    {
                        return;
                    }

                    if (readResult == ReadResult.Success)
                    {
                        SwapData();
                        data.GameNewData = new StatusData<rawDataType>(GameUnitSettings) { Raw = DeSerialize(ref wantedData) };
                        data.NewData.GuessedElaspedGameTime = swGameElapsedGuess.Elapsed;
                        // Marks the sample as coming from a replay.
                        data.GameReplay = true;

                        dataok = true;
                        if (dataok)
                        {
                            SetGameState(true);
                            PreParseData();
                            PreParseDataBase();
                            CheckTrackChanged();
                            CheckCarChanged();
                            var hassessionreset = CheckSessionRestart();
                            CheckLapChanged();
                            if (!hassessionreset)
                            {
                                CheckLowFuelAlert();
                                SendDataUpdatedEvent();
                            }
                        }
                    }
                    else
                    {
                        SimHub.Logging.Current.Info("Replay restarted");
                        dataok = false;
                        this.ReplayReader?.Reset();
                    }
                }
                if (!dataok)
                {
                    SwapData();
                    ResetFakeNames();
                    persist.SessionMaxSpeed = 0;
                    SetGameState(false);
                    // Special case for dataupdated event.
                    // Compared to alert event that doesn't rise outiside the game, this event rise also when the game is not running
                    // so we can detect that game is quitting
                    data.GameNewData = null;
                    RaiseTrackChanged(null);
                    RaiseCarChanged(null);
                    SendDataUpdatedEvent();
                }
            }
            catch (Exception ex)
            {
                SimHub.Logging.Current.Error(ex);
            }
            finally
            {
                // Applies the enabled field to the loop again in case a replay operation left the
                // two out of step.
                if (timer.Enabled != enabled)
                {
                    timer.Enabled = enabled;
                }
            }
        }

        /// <summary>
        /// Used around event raising so an exception in a subscriber is logged as a warning and the
        /// tick carries on.
        /// </summary>
        protected void SecureDo(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                SimHub.Logging.Current.Warn(ex);
            }
        }

        /// <summary>
        /// Raises the GameDataChanged event
        /// </summary>
        protected void SendDataUpdatedEvent()
        {
            if (DataUpdated != null && Enabled)
            {
                data.RunningGameProcessDetected = GameProcessDetected;
                data.FrameTime = DateTime.Now;
                data.FrameTimeUTC = DateTime.UtcNow;
                DataUpdated.Invoke(data, this);
            }
        }

        /// <summary>
        /// Returns TimeSpan.MaxValue instead of converting values beyond its range.
        /// </summary>
        protected TimeSpan TimeSpanFromMilliseconds(int milliseconds)
        {
            return milliseconds > TimeSpan.MaxValue.TotalMilliseconds ? TimeSpan.MaxValue : TimeSpan.FromMilliseconds(milliseconds);
        }

        protected TimeSpan TimeSpanFromMilliseconds(float milliseconds)
        {
            return milliseconds > TimeSpan.MaxValue.TotalMilliseconds ? TimeSpan.MaxValue : TimeSpan.FromMilliseconds(milliseconds);
        }

        protected TimeSpan TimeSpanFromSeconds(int seconds)
        {
            return seconds > TimeSpan.MaxValue.TotalSeconds ? TimeSpan.MaxValue : TimeSpan.FromSeconds(seconds);
        }

        /// <summary>
        /// Like the other overloads, returns MaxValue when too large. It also raises a result below
        /// Minimum to Minimum: 0.5 s with a minimum of 1 s gives 1 s.
        /// </summary>
        protected TimeSpan TimeSpanFromSeconds(float seconds, TimeSpan? Minimum = null)
        {
            if (seconds > TimeSpan.MaxValue.TotalSeconds)
            {
                return TimeSpan.MaxValue;
            }

            var result = TimeSpan.FromSeconds(seconds);
            if (Minimum.HasValue && result < Minimum.Value)
            {
                return Minimum.Value;
            }
            return result;
        }



   
        /// <summary>
        /// The first scan result whose name matches without regard to case, or null when none
        /// matches.
        /// </summary>
        private static Process GetProcess(IEnumerable<TaltaZa.ProcessResult?> processes, string gameDataProcess)
        {
            var processresult = processes.FirstOrDefault(i => i.Value.ProcessName.Equals(gameDataProcess, StringComparison.InvariantCultureIgnoreCase));
            return processresult?.GetProcess();
        }

        /// <summary>
        /// Fires only when a previous model existed and differs. The first sample never raises it,
        /// and the clear to null on leaving a race is done in PollLoop.
        /// </summary>
        private void CheckCarChanged()
        {
            var oldCar = data.OldData?.CarModel;
            var newcar = data.NewData?.CarModel;
            if (oldCar != null && oldCar != newcar)
            {
                SecureDo(() => RaiseCarChanged(newcar));
            }
        }

        /// <summary>
        /// Flags for the rules CheckLapChanged combines; the default detects a new lap only from
        /// the lap timer dropping.
        /// </summary>
        protected virtual NewLapTrigger NewLapTrigger { get { return NewLapTrigger.LapTime; } }

        public string ReplayPath { get; set; }

        /// <summary>
        /// Threshold for the LapZeroTimerRestart rule, 1 s by default.
        /// </summary>
        protected virtual double LapZeroTimerRestartDelaySeconds
        {
            get { return 1; }
        }

        protected void ResetLapInvalidatedStatus()
        {
            this.lapInvalidated = false;
        }
        /// <summary>
        /// The finished lap counts as a test lap when there is no previous sample, when the last
        /// lap took 5 s or less, or when track with config, car or session type changed between the
        /// two samples.
        /// </summary>
        protected virtual bool IsPreviousLapTest()
        {
            return
            data.GameOldData == null ||
            data.GameNewData.LastLapTime <= TimeSpan.FromSeconds(5) ||
            data.GameOldData.TrackIdWithConfig != data.GameNewData.TrackIdWithConfig ||
            data.GameOldData.CarModel != data.GameNewData.CarModel ||
            data.GameOldData.SessionTypeName != data.GameNewData.SessionTypeName;
        }

        protected virtual bool GetNewLapExternalTrigger()
        {
            return false;
        }
        /// <summary>
        /// Combines the enabled triggers with OR. LapTime fires on a lap timer drop of more than 5
        /// s, as from 92 s to 0.3 s. LapNumber fires on a rising lap counter. LapZeroTimerStart
        /// fires when the timer leaves zero with no laps done. LapZeroTimerRestart fires when the
        /// timer crosses the delay threshold from below with no laps done. Nothing is checked
        /// without a previous sample.
        /// </summary>
        private void CheckLapChanged()
        {
            if (data.GameOldData != null)
            {
                bool newlap = false;

                if (this.NewLapTrigger.IsSet(NewLapTrigger.ExternalTrigger))
                {
                    newlap = newlap || GetNewLapExternalTrigger();
                }
                if (this.NewLapTrigger.IsSet(NewLapTrigger.LapTime))
                {
                    newlap = newlap || (data.GameOldData.CurrentLapTime - data.GameNewData.CurrentLapTime).TotalSeconds > 5;
                }
                if (this.NewLapTrigger.IsSet(NewLapTrigger.LapNumber))
                {
                    newlap = newlap || data.GameOldData.CurrentLap < data.GameNewData.CurrentLap;
                }
                if (this.NewLapTrigger.IsSet(NewLapTrigger.LapZeroTimerStart))
                {
                    newlap = newlap || (data.GameOldData.CurrentLapTime <= TimeSpan.Zero && data.GameNewData.CurrentLapTime > TimeSpan.Zero && data.NewData.CompletedLaps == 0);
                }
                if (this.NewLapTrigger.IsSet(NewLapTrigger.LapZeroTimerRestart))
                {
                    newlap = newlap || (data.GameOldData.CurrentLapTime > TimeSpan.Zero && data.GameOldData.CurrentLapTime < TimeSpan.FromSeconds(this.LapZeroTimerRestartDelaySeconds) && data.GameNewData.CurrentLapTime >= TimeSpan.FromSeconds(this.LapZeroTimerRestartDelaySeconds) && data.NewData.CompletedLaps == 0);
                }
                if (newlap)
                {
                    // The lap is a test lap if any sample marked it invalid or IsPreviousLapTest
                    // says so. The number passed is CurrentLap − 2, floored at 0, so current lap 6
                    // gives 4.
                    var testlap = lapInvalidated || IsPreviousLapTest();
                    SecureDo(() => RaiseNewLap(Math.Max(data.GameNewData.CurrentLap - 2, 0), testlap));
                    // Cleared for the new lap, and validity is not checked on the tick the lap
                    // changes.
                    lapInvalidated = false;
                    return;
                }

                // if this is not a new lap, check validity
                if (!data.NewData.IsLapValid)
                {
                    // Sticky: one invalid sample marks the whole lap until the next lap, a restart
                    // or a game-state change.
                    lapInvalidated = true;
                }

            }
        }

        /// <summary>
        /// If no sector is stored, or the last one differs from LastLapTime by more than 2 s, the
        /// lap time is stored as the next sector. With sectors at 30 s and 62 s and a 95 s lap, 95
        /// is stored as sector 3. The entry records ids, times, fuel and lap max speed, and the lap
        /// and its sectors are passed to the statistics provider. Deltas against the previous
        /// session best and all-time best are set only for valid laps with positive times, so 91.2
        /// s against 90.5 s gives +0.7. Lap max speed and sectors are then cleared.
        /// </summary>
        private LapHistoryEntry AddLapHistoryEntry(bool isPreviousLapTest)
        {
            var lastsector = persist.SectorTimes.Data.Select(i => i.Value).OrderByDescending(i => i.SectorIndex).FirstOrDefault();
            if (lastsector == null || Math.Abs((data.NewData.LastLapTime - lastsector.SectorTime).TotalSeconds) > 2)
            {
                persist.StoreStectorTime((lastsector?.SectorIndex ?? 0) + 1, data.NewData.LastLapTime);
            }

            var lapHistory = new LapHistoryEntry()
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
                SectorDetails = persist.SectorTimes.Data.Select(i => i.Value).ToList().AsReadOnly(),
                LapMaxSpeed = persist.LapMaxSpeed,
            };
            persist.SessionLapHistory.Add(lapHistory);
            // Updates the current sample's copy so this tick already shows the new lap.
            this.data.NewData.SessionLapHistory = persist.SessionLapHistory.ToList();

            GameData gameData = this.data;
            // The all-time best is read before and after TrackNewLap, so the entry holds both the
            // old and the new value.
            TrackStatisticsProvider.TrackNewLap(data.NewData.CompletedLaps, isPreviousLapTest, ref gameData, persist.SectorTimes.Data);
            lapHistory.NewSimHubAllTimeBest = TimeSpan.FromSeconds(TrackStatisticsProvider.GetAllTimeBestLap() ?? 0);

            if (lapHistory.IsValid && lapHistory.Laptime > TimeSpan.Zero && lapHistory.PreviousBestLaptime > TimeSpan.Zero)
            {
                lapHistory.LapDeltaVsPreviousSessionBest = (lapHistory.Laptime - lapHistory.PreviousBestLaptime).TotalSeconds;
            }

            if (lapHistory.IsValid && lapHistory.Laptime > TimeSpan.Zero && lapHistory.PreviousSimHubAllTimeBest > TimeSpan.Zero)
            {
                lapHistory.LapDeltaVsPreviousAllTimeBest = (lapHistory.Laptime - lapHistory.PreviousSimHubAllTimeBest).TotalSeconds;
            }

            persist.LapMaxSpeed = 0;//reset for next lap
            persist.SectorTimes.Clear();
            return lapHistory;
        }

        /// <summary>
        /// Compares track id plus config, so a layout change on the same track also counts. Changes
        /// to null are handled in PollLoop.
        /// </summary>
        private void CheckTrackChanged()
        {
            var oldTrack = data.OldData?.TrackIdWithConfig;
            var newtrack = data.NewData?.TrackIdWithConfig;
            if (oldTrack != null && oldTrack != newtrack)
            {
                SecureDo(() => RaiseTrackChanged(newtrack));
            }
        }

        /// <summary>
        /// Works on the opponent list sorted in PreParseDataBase, whose first entry is the leader.
        /// The first pass normalizes names and ids, links each opponent to its previous-tick data,
        /// derives lap progress and lap times, and finds the player. Then class positions are set.
        /// The next pass computes best laps, gaps, lap differences and time deltas. The last pass
        /// handles class colours, gaps to player and class leader, pit tracking, out laps and
        /// sector split deltas.
        /// </summary>
        private void ComputeOpponentsData(List<Opponent> Opponents)
        {
            Dictionary<int, BestOpponentSplit> BestOverallSectorTimes = new Dictionary<int, BestOpponentSplit>();
            Dictionary<int, BestOpponentSplit> BestClassSectorTimes = new Dictionary<int, BestOpponentSplit>();

            var now = DateTime.Now;
            Opponent bestLapOpponent = null;
            Opponent bestLapSameClassOpponent = null;
            Opponent player = null;
            // Taken before the empty check, so the 0.2 s micro-sector timer advances even with no
            // opponents.
            var microsector = this.ShouldUpdateMicroSectorDelta();

            if (Opponents.Count == 0) return;

            TimeSpan best = TimeSpan.Zero;
            TimeSpan player_time = TimeSpan.Zero;

            var RefLapTime = GetReferenceBestLapTime(Opponents);
            // After a session type change or a restart, opponents are not linked to older data, so
            // start positions, pit history and splits start over.
            var classChanged = data.NewData.SessionTypeName != this.data.OldData?.SessionTypeName || this.data?.OldData?.IsSessionRestart == true;

            foreach (var opponent in Opponents)
            {
                opponent.Id = opponent.Id ?? opponent.Name;
                opponent.Name = opponent.Name?.Trim('\0')?.Trim();
                if (string.IsNullOrEmpty(opponent.Initials) && !string.IsNullOrEmpty(opponent.Name))
                {
                    opponent.Initials = opponent.Name.GetInitials();
                }
                if (string.IsNullOrEmpty(opponent.ShortName) && !string.IsNullOrEmpty(opponent.Name))
                {
                    opponent.ShortName = opponent.Name.GetShortName();
                }
                if (!classChanged)
                {
                    opponent.LastData = this.OldData?.Opponents?.FirstOrDefault(i => i.Id == opponent.Id);
                    if (opponent.LastData != null)
                    {
                        // Cutting the chain keeps only one previous sample per opponent.
                        opponent.LastData.LastData = null;
                    }
                }

                opponent.StartPosition = opponent.LastData?.StartPosition;
                // The first known position becomes the start position and is carried forward
                // afterwards.
                if ((opponent.StartPosition ?? 0) <= 0)
                {
                    opponent.StartPosition = opponent.Position;
                }
                // Compute a modified CurrentLapHighPrecision that is timebased instead of linear trackposition
                if (opponent.CurrentLap != null && opponent.TrackPositionPercent != null)
                {
                    opponent.TrackPositionPercentRaw = opponent.TrackPositionPercent;
                    // Track position is wrapped into 0 to 1: -0.25 becomes 0.75 and 1.3 becomes
                    // 0.3. Exactly 1 is left as 1.
                    if (opponent.TrackPositionPercent < 0)
                    {
                        opponent.TrackPositionPercent = -(-opponent.TrackPositionPercent % 1);
                    }
                    while (opponent.TrackPositionPercent < 0)
                    {
                        opponent.TrackPositionPercent = opponent.TrackPositionPercent + 1;
                    }
                    while (opponent.TrackPositionPercent > 1)
                    {
                        opponent.TrackPositionPercent = opponent.TrackPositionPercent % 1;
                    }
                    // Without a game value, lap progress is completed laps plus track position;
                    // lap 5 at 0.4 gives 4.4.
                    opponent.CurrentLapHighPrecision = opponent.CurrentLapHighPrecision ?? (opponent.CurrentLap - 1) + opponent.TrackPositionPercent;

                    if (opponent.LastData?.CurrentLapHighPrecision != null && opponent.IsConnected)
                    {
                        double? correctedhprecision = null;
                        // Near the line, where the lap counter and track position can update on
                        // different ticks, a jump of more than half a lap is undone by one lap.
                        // For example, old 4.995 and new 4.002 (position wrapped, counter not yet
                        // moved) becomes 5.002. Old 4.995 and new 5.997 (counter moved first)
                        // becomes 4.997.
                        if (Math.Abs(opponent.CurrentLapHighPrecision.Value - opponent.LastData.CurrentLapHighPrecision.Value) > 0.5)
                        {
                            if (opponent.TrackPositionPercent < 0.010 || opponent.TrackPositionPercent > 0.990)
                            {
                                if (opponent.CurrentLapHighPrecision.Value > opponent.LastData.CurrentLapHighPrecision.Value)
                                {
                                    if (opponent.CurrentLapHighPrecision.Value - 1 >= opponent.LastData.CurrentLapHighPrecision.Value)
                                    {
                                        correctedhprecision = opponent.CurrentLapHighPrecision.Value - 1;
                                    }
                                }
                                else
                                {
                                    if (opponent.CurrentLapHighPrecision.Value + 1 >= opponent.LastData.CurrentLapHighPrecision.Value)
                                    {
                                        correctedhprecision = opponent.CurrentLapHighPrecision.Value + 1;
                                    }
                                }
                            }
                        }
                        if (correctedhprecision != null)
                        {
                            opponent.CurrentLapHighPrecision = correctedhprecision;
                        }

                    }


                    if (opponent.LastData?.TrackPositionPercent != null)
                    {
                        // A wrap from above 0.9 to below 0.1 marks a new lap start for timing
                        // opponents whose game gives no lap time.
                        if (opponent.TrackPositionPercent != null && opponent.LastData.TrackPositionPercent > 0.9 && opponent.TrackPositionPercent < 0.1)
                        {
                            opponent.GuessedLapStartTime = now;
                        }
                    }
                    opponent.GuessedLapStartTime = opponent.GuessedLapStartTime ?? opponent.LastData?.GuessedLapStartTime ?? DateTime.Now;
                    // A game-provided lap time is kept; otherwise it is the time since the guessed
                    // lap start.
                    opponent.CurrentLapTime = opponent.CurrentLapTime ?? now - opponent.GuessedLapStartTime;
                }

                // Zero or negative lap times are treated as unknown.
                if (opponent.CurrentLapTime != null && opponent.CurrentLapTime <= TimeSpan.Zero)
                {
                    opponent.CurrentLapTime = null;
                }


                if (opponent.IsPlayer)
                {
                    // The player's class becomes the sample's class, which the class filters in
                    // PreParseDataBase use.
                    this.NewData.CarClass = opponent.CarClass;
                    player = opponent;
                }

                // One DeltaStore per opponent id, kept across ticks and cleared when the game
                // running state changes. It records distance (lap progress × track length) against
                // guessed game time for micro-sector gaps.
                opponent.DeltaStore = this.DeltaStores.GetOrAdd(opponent.Id, () => new DeltaStore());
                if (opponent.CurrentLapHighPrecision != null && microsector)
                {
                    opponent.DeltaStore.StoreData(opponent.CurrentLapHighPrecision.Value * this.data.NewData.TrackLength, this.NewData.GuessedElaspedGameTime);
                }
            }

            // global values
            var leader = Opponents.First();
            var ValidTimeBestLap = Opponents.Where(i => i.BestLapTime > TimeSpan.Zero).ToList();
            if (ValidTimeBestLap.Count > 0)
            {
                best = ValidTimeBestLap.Min(i => i.BestLapTime);
                player_time = player?.BestLapTime ?? TimeSpan.Zero;
            }

            // sorted Opponents per sector
            var sortedOpponents = Opponents.OrderBy(i => i.Position == 0 ? 9999 : i.Position).ThenBy(i => i.LivePosition == 0 ? 9999 : i.LivePosition).ThenBy(i => i.BestLapTime > TimeSpan.Zero ? i.BestLapTime : TimeSpan.FromDays(9999)).ToList();
            Dictionary<string, int> classMap = new Dictionary<string, int>();
            foreach (var opponent in sortedOpponents)
            {
                classMap.GetOrAdd(opponent.CarClass ?? "", () => 1);
                var pos = classMap[opponent.CarClass ?? ""];
                classMap[opponent.CarClass ?? ""] = pos + 1;
                opponent.PositionInClass = pos;


            }

            // calulated values from gamereader
            foreach (var opponent in Opponents)
            {
                opponent.StartPositionClass = opponent.LastData?.StartPositionClass;
                // Like StartPosition: the first known class position becomes the start and is
                // carried forward.
                if ((opponent.StartPositionClass ?? 0) <= 0)
                {
                    opponent.StartPositionClass = opponent.PositionInClass;
                }



                // Merges this tick's sector times into the opponent's best splits before lap times
                // are clamped.
                UpdateSectorsData(opponent);

                if (opponent.BestLapTime < TimeSpan.Zero)
                {
                    opponent.BestLapTime = TimeSpan.Zero;
                }
                if (opponent.LastLapTime < TimeSpan.Zero)
                {
                    opponent.LastLapTime = TimeSpan.Zero;
                }

                // On equal best laps the earlier opponent in the list is kept.
                if (bestLapOpponent == null && opponent.BestLapTime > TimeSpan.Zero)
                {
                    bestLapOpponent = opponent;
                }
                else if (bestLapOpponent != null && opponent.BestLapTime > TimeSpan.Zero && bestLapOpponent.BestLapTime > opponent.BestLapTime)
                {
                    bestLapOpponent = opponent;
                }
                if (player != null)
                {
                    if (opponent.CarClass == player.CarClass)
                    {
                        if (bestLapSameClassOpponent == null && opponent.BestLapTime > TimeSpan.Zero)
                        {
                            bestLapSameClassOpponent = opponent;
                        }
                        else if (bestLapSameClassOpponent != null && opponent.BestLapTime > TimeSpan.Zero && bestLapSameClassOpponent.BestLapTime > opponent.BestLapTime)
                        {
                            bestLapSameClassOpponent = opponent;
                        }
                    }
                }


                // Relative gap data is delegated to the helper only when both cars have lap
                // progress and the opponent has track position and coordinates.
                if (!opponent.IsPlayer && player != null)
                {
                    if (player.CurrentLapHighPrecision != null)
                    {
                        if (opponent.CurrentLapHighPrecision != null)
                        {
                            if (opponent.TrackPositionPercent != null && opponent.Coordinates != null)
                            {
                                GameManagerBaseGapHelpers.UpdatePlayerRelativeData(this.SimhubGapMode, player, microsector, opponent, RefLapTime, data.NewData.TrackLength, this.NewData.GuessedElaspedGameTime);
                            }

                        }

                    }

                }


                if (opponent != leader)
                {
                    if (opponent.CurrentLapHighPrecision != null)
                    {
                        GameManagerBaseGapHelpers.UpdateGapToLeader(this.SimhubGapMode, microsector, leader, opponent, RefLapTime, data.NewData.TrackLength, this.NewData.GuessedElaspedGameTime);
                    }
                }
                else
                {
                    // A leader who is the player gets a SimHub gap of 0.
                    if (opponent == player)
                    {
                        opponent.GaptoLeaderSimHub = 0.0;
                    }
                }

                // The SimHub gap is used when the game gives neither a gap nor laps to the leader,
                // or when the gap mode is SimHub.
                if (opponent.GaptoLeader == null && opponent.LapsToLeader == null || this.LeaderBoardGapMode == LeaderBoardGapMode.SimHub)
                {
                    opponent.GaptoLeader = opponent.GaptoLeaderSimHub;
                }

                if (leader != opponent)
                {
                    if (opponent.CurrentLapHighPrecision != null && leader.CurrentLapHighPrecision != null)
                    {
                        // Truncated whole laps: the leader at 10.3 and the opponent at 8.9 give 1.
                        opponent.LapsToLeader = (int)Math.Truncate(leader.CurrentLapHighPrecision.Value - opponent.CurrentLapHighPrecision.Value);
                    }
                }

                if (opponent.CurrentLapHighPrecision != null && player != null && player.CurrentLapHighPrecision != null && !opponent.IsPlayer)
                {
                    // Positive when the opponent is ahead of the player in lap progress.
                    opponent.LapsToPlayer = (int)Math.Truncate(opponent.CurrentLapHighPrecision.Value - player.CurrentLapHighPrecision.Value);
                }

                if (best > TimeSpan.Zero && opponent.BestLapTime > TimeSpan.Zero)
                {
                    // Never negative: a best of 90.0 s and an opponent best of 91.25 s give 1.25.
                    opponent.DeltaToBest = Math.Max(0, (-(best - opponent.BestLapTime).TotalSeconds));
                }
                else
                {
                    opponent.DeltaToBest = null;
                }

                if (player_time > TimeSpan.Zero && opponent.BestLapTime > TimeSpan.Zero)
                {
                    // Negative when the opponent's best lap is faster than the player's.
                    opponent.DeltaToPlayer = (opponent.BestLapTime - player_time).TotalSeconds;
                }
                else
                {
                    opponent.DeltaToPlayer = null;
                }


                if (opponent.StartPosition > 0 && opponent.Position > 0)
                {
                    // Starting 8th and now 5th gives +3.
                    opponent.RacePositionGain = opponent.StartPosition.Value - opponent.Position;
                }
                if (opponent.StartPositionClass > 0 && opponent.PositionInClass > 0)
                {
                    opponent.RacePositionClassGain = opponent.StartPositionClass.Value - opponent.PositionInClass;
                }
            }

            // leaderclass is the first opponent in the player's class. gaptoclassleader holds the
            // player's GaptoLeader, or 0. gapLeader is 0 when the class leader is the overall
            // leader, otherwise that car's gap.
            var leaderclass = Opponents.FirstOrDefault(i => i.CarClass == this.data.NewData.CarClass);
            var gaptoclassleader = Opponents.FirstOrDefault(i => i.IsPlayer)?.GaptoLeader ?? 0;
            double? gapLeader = leaderclass != leader ? leaderclass?.GaptoLeader : 0;

            // Highest lap reached by anyone, used to judge out laps once the race is past lap 2.
            var maxLaps = Opponents.Select(i => i.CurrentLap ?? 0).Max();
            foreach (var opponent in Opponents)
            {
                // Colours from the game are kept; otherwise the palette picks a class colour and a
                // readable text colour for it.
                opponent.CarClassColor = opponent.CarClassColor ?? this.CarManager.GameSettings.ColorPalette.GetColor(opponent.CarClass, opponent.CarClassColor);
                opponent.CarClassTextColor = opponent.CarClassTextColor ?? GameReaderCommon.GameSettings.Car.ColorPalette.TextColor(opponent.CarClassColor);


                if (gaptoclassleader != null)
                {
                    if (opponent.GaptoLeader != null && !opponent.IsPlayer)
                    {
                        // Opponent gap minus the player's gap: 12.0 against 8.5 gives 3.5 behind.
                        // A leader who is not the player gets the player's gap negated.
                        opponent.GaptoPlayer = opponent.GaptoLeader.Value - gaptoclassleader;
                    }
                    else if (opponent == leader && player != null && !opponent.IsPlayer)
                    {
                        opponent.GaptoPlayer = -player.GaptoLeader;
                    }
                }


                if (opponent.CarClass == this.data.NewData.CarClass && gapLeader != null)
                {
                    if (opponent.GaptoLeader != null)
                    {
                        // Gap to the class leader: a class leader 20 s behind overall and an
                        // opponent 26 s behind give 6.
                        opponent.GaptoClassLeader = opponent.GaptoLeader.Value - gapLeader.Value;
                    }
                }

                if (leaderclass != null && leaderclass.CurrentLapHighPrecision != null)
                {
                    if (opponent.CurrentLapHighPrecision != null)
                    {
                        if (opponent != leaderclass)
                        {
                            var g = (opponent.CurrentLapHighPrecision - leaderclass.CurrentLapHighPrecision);
                            // Negated progress difference, truncated to whole laps: 7.6 against a
                            // leader at 8.2 gives 0.
                            opponent.LapsToClassLeader = (int)-(g);


                        }
                    }
                }


                // A car in the pit box also counts as in the pit lane.
                if (opponent.IsCarInPit)
                {
                    opponent.IsCarInPitLane = true;
                }

                // When the game supplies the pit count it is used as is. Otherwise the carried
                // count is incremented on each pit entry below.
                var hadPrevPitCount = opponent.PitCount != null;
                opponent.PitCount = opponent.PitCount ?? opponent.LastData?.PitCount ?? 0;
                opponent.PitLastDuration = opponent.LastData?.PitLastDuration;
                // Counts as pitting while on the first lap (below 1.0), in the pit box, in the pit
                // lane or in the garage.
                var inpittingnow = opponent.CurrentLapHighPrecision < 1 || opponent.IsCarInPit || opponent.IsCarInPitLane || opponent.IsCarInGarage == true;

                opponent.PitEnterAtLap = opponent.LastData?.PitEnterAtLap;
                opponent.PitEnterAtTime = opponent.LastData?.PitEnterAtTime;
                // Carried from the previous tick; an opponent first seen while pitting starts with
                // a pit-out time of now.
                opponent.PitOutAtTime = opponent.LastData?.PitOutAtTime ?? (inpittingnow ? now : null);
                opponent.PitOutAtLap = opponent.LastData?.PitOutAtLap;

                if (opponent.PitOutAtLap == null && inpittingnow)
                {
                    if (opponent.CurrentLapHighPrecision < 1)
                    {
                        opponent.PitOutAtLap = 0;
                    }
                    else
                    {
                        opponent.PitOutAtLap = opponent.CurrentLapHighPrecision;
                    }
                }

                opponent.PitOutSince = opponent.PitOutAtTime != null ? now - opponent.PitOutAtTime : null;

                //fix race leap reset when back in garage
                if (opponent.LastData?.CurrentLapHighPrecision != null)
                {
                    if (opponent.CurrentLapHighPrecision != null)
                    {
                        if (opponent.CurrentLapHighPrecision < opponent.LastData.CurrentLapHighPrecision - 0.5)
                        {
                            opponent.PitOutAtLap -= 1;

                        }
                    }
                }

                // The standstill time starts when speed drops below 1 in the pit lane. It is not
                // carried while moving, so any movement restarts it. After 2 s the car counts as
                // standing still.
                if (opponent.IsCarInPitLane)
                {
                    if (opponent.Speed < 1)
                    {
                        opponent.StandingStillInPitLaneSince = opponent.LastData?.StandingStillInPitLaneSince ?? now;
                    }
                }
                if ((now - (opponent.StandingStillInPitLaneSince ?? now)).TotalSeconds > 2)
                {
                    opponent.StandingStillInPitLane = true;
                }

                // Entering the box records time and lap. Leaving it records pit-out time and lap
                // and the stop duration. Leaving a standstill in the pit lane outside the box
                // counts as a pit-out when there is no pit-out lap yet or the last one is more
                // than a lap away.
                if (opponent.LastData != null && !opponent.LastData.IsCarInPit && opponent.IsCarInPit)
                {
                    opponent.PitEnterAtTime = now;
                    opponent.PitEnterAtLap = opponent.CurrentLapHighPrecision;
                    if (!hadPrevPitCount) opponent.PitCount = opponent.PitCount + 1;
                }
                else if (opponent.LastData != null && opponent.LastData.IsCarInPit && !opponent.IsCarInPit)
                {
                    opponent.PitOutAtTime = now;
                    opponent.PitOutAtLap = opponent.CurrentLapHighPrecision;
                    opponent.PitLastDuration = (opponent.PitOutAtTime != null && opponent.PitEnterAtTime != null) ? opponent.PitOutAtTime - opponent.PitEnterAtTime : null;
                }
                else if (opponent.LastData != null && opponent.LastData.StandingStillInPitLane && !opponent.StandingStillInPitLane && opponent.IsCarInPit == false)
                {
                    if (opponent.PitOutAtLap == null || (opponent.CurrentLapHighPrecision != null && Math.Abs(opponent.PitOutAtLap.Value - opponent.CurrentLapHighPrecision.Value) > 1))
                    {
                        opponent.PitOutAtTime = now;
                        opponent.PitOutAtLap = opponent.CurrentLapHighPrecision;
                    }

                }

                // While in the box, PitLastDuration keeps running from the entry time.
                if (opponent.IsCarInPit)
                {
                    if (opponent.PitEnterAtTime != null)
                    {
                        opponent.PitLastDuration = now - opponent.PitEnterAtTime;
                    }
                }

                // The pit-out lap can never be ahead of current progress.
                if (opponent.PitOutAtLap != null && opponent.CurrentLapHighPrecision != null && opponent.CurrentLapHighPrecision != null && opponent.PitOutAtLap != null && ((opponent.CurrentLapHighPrecision - opponent.PitOutAtLap) < 0))
                {
                    opponent.PitOutAtLap = opponent.CurrentLapHighPrecision;
                }

                // Laps since leaving the pits, rounded to 2 decimals: 7.456 − 5.1 gives 2.36.
                opponent.PitOutLapsDoneSince = opponent.CurrentLapHighPrecision - opponent.PitOutAtLap;

                if (opponent.PitOutLapsDoneSince != null)
                {
                    opponent.PitOutLapsDoneSince = Math.Round(opponent.PitOutLapsDoneSince.Value, 2);
                }

                if (opponent.PitOutAtLap != null && opponent.PitOutLapsDoneSince != null && opponent.CurrentLapHighPrecision != null && opponent.PitOutLapsDoneSince != null)
                {
                    // An out lap means on track, not in garage or pit lane, past the first lap or
                    // in a race beyond lap 2, and within one lap of the rounded pit-out lap.
                    // Pit-out at 5.1 rounds to 5, so 5.6 is an out lap and 6.05 is not.
                    opponent.IsOutLap = !opponent.IsCarInPit && opponent.IsCarInGarage != true && !opponent.IsCarInPitLane && ((opponent.CurrentLapHighPrecision.Value > 1) || (maxLaps > 2)) && Math.Abs(Math.Round(opponent.PitOutAtLap.Value) - opponent.CurrentLapHighPrecision.Value) < 1;
                }


                // Without a game value, the current sector is the next one after those already
                // recorded this lap.
                opponent.CurrentSector = opponent.CurrentSector ?? opponent.CurrentLapSectorTimes?.GetNextSector(1);
                opponent.SplitDeltaSelf = opponent.LastData?.SplitDeltaSelf;
                opponent.SplitDeltaBestLapOpponent = opponent.LastData?.SplitDeltaBestLapOpponent;
                if (opponent.BestSectorSplits != null)
                {
                    // Each opponent's best splits compete for the session-wide table and, for the
                    // player's class, the class table.
                    AddBestSplits(Opponents, BestOverallSectorTimes, opponent);
                    if (player != null)
                    {
                        if (opponent.CarClass == player?.CarClass)
                        {
                            AddBestSplits(Opponents, BestClassSectorTimes, opponent);
                        }
                    }
                }
                // Split deltas change only when the sector changes and otherwise carry over from
                // the previous tick. Entering sector 1 compares the full last lap with the
                // previous best lap: 91.4 s against 90.9 s gives +0.5. Other changes compare the
                // sector just left with the same sector of the best lap. The second delta does the
                // same against the best-lap opponent's previous data.
                var oldsector = opponent.LastData?.CurrentSector;
                if (oldsector != null)
                {
                    if (opponent.CurrentSector != null)
                    {
                        var oldindex = opponent.CurrentSector.Value;
                        if (opponent.CurrentSector != oldsector)
                        {
                            opponent.SplitDeltaSelf = null;
                            if (oldindex == 1 && opponent.LastLapTime > TimeSpan.Zero && opponent.LastData.BestLapTime > TimeSpan.Zero)
                            {
                                opponent.SplitDeltaSelf = Math.Round((opponent.LastLapTime - opponent.LastData.BestLapTime).TotalSeconds, 3);
                            }
                            else
                            {
                                var splittime = opponent.CurrentLapSectorTimes?.GetSectorTime(oldsector.Value);
                                var bestsplittime =  opponent.LastData.BestLapSectorTimes?.GetSectorTime(oldsector.Value);
                                if (splittime != null && bestsplittime != null)
                                {
                                    opponent.SplitDeltaSelf = Math.Round((splittime.Value - bestsplittime.Value).TotalSeconds, 3);
                                }
                            }

                            opponent.SplitDeltaBestLapOpponent = null;

                            if (bestLapOpponent?.LastData != null)
                            {
                                if (oldindex == 1 && opponent.LastLapTime > TimeSpan.Zero && bestLapOpponent.LastData.BestLapTime > TimeSpan.Zero)
                                {
                                    opponent.SplitDeltaBestLapOpponent = Math.Round((opponent.LastLapTime - bestLapOpponent.LastData.BestLapTime).TotalSeconds, 3);
                                }
                                else
                                {
                                    var splittime = opponent.CurrentLapSectorTimes?.GetSectorTime(oldsector.Value);
                                    var bestsplittime =  bestLapOpponent.LastData.BestLapSectorTimes?.GetSectorTime(oldsector.Value);
                                    if (splittime != null && bestsplittime != null)
                                    {
                                        opponent.SplitDeltaBestLapOpponent = Math.Round((splittime.Value - bestsplittime.Value).TotalSeconds, 3);
                                    }
                                }
                            }
                        }
                    }
                }

            }
            data.NewData.BestSessionSplits = BestOverallSectorTimes.OrderBy(i => i.Key).Select(i => i.Value).ToList();
            data.NewData.BestSessionSplitsPlayerClass = BestClassSectorTimes.OrderBy(i => i.Key).Select(i => i.Value).ToList();
            // Once more than one class-and-id pair is seen it stays true, because the previous
            // sample's value is carried over.
            data.NewData.HasMultipleClassOpponents = (data.OldData?.HasMultipleClassOpponents ?? false) || Opponents.Select(i => i.CarClass + "|" + i.CarClassID).Distinct().Count() > 1;

            if (leaderclass != null)
            {
                // The class leader has no gap to itself.
                leaderclass.GaptoClassLeader = null;
            }
            // Uses OrientationYawWorld, which PreParseDataBase set before calling this method.
            ComputeOpponentsSpotterAngleAndDistance(Opponents, player);

            // When nobody else has a lap time but the player does, the player becomes the best-lap
            // reference.
            if (player != null && player.BestLapTime > TimeSpan.Zero)
            {
                bestLapOpponent = bestLapOpponent ?? player;
                bestLapSameClassOpponent = bestLapSameClassOpponent ?? player;
            }
            data.NewData.BestLapOpponent = bestLapOpponent;
            data.NewData.BestLapSameClassOpponent = bestLapSameClassOpponent;
            if (data.NewData.BestLapOpponent != null)
            {
                // 0-based index in the sorted opponent list.
                data.NewData.BestLapOpponentPosition = Opponents.IndexOf(data.NewData.BestLapOpponent);
            }
            if (data.NewData.BestLapSameClassOpponent != null)
            {
                data.NewData.BestLapOpponentSameClassPosition = Opponents.IndexOf(data.NewData.BestLapSameClassOpponent);
            }
        }

        /// <summary>
        /// For each sector key, keeps the fastest split seen so far with the owning opponent, its
        /// index and its id. The comparison is strict, so on equal times the first opponent keeps
        /// it.
        /// </summary>
        private static void AddBestSplits(List<Opponent> Opponents, Dictionary<int, BestOpponentSplit> BestOverallSectorTimes, Opponent i)
        {
            foreach (var sector in i.BestSectorSplits.Data)
            {
                var split = i.BestSectorSplits.GetSectorSplit(sector.Key);
                if (split != null)
                {
                    var overrall = BestOverallSectorTimes.GetValueOrDefault(sector.Key, null);
                    if (overrall == null || (overrall.SplitTime > split.Value))
                    {
                        BestOverallSectorTimes[sector.Key] = new BestOpponentSplit()
                        {
                            Opponent = i,
                            SplitTime = split.Value,
                            OpponentIndex = Opponents.IndexOf(i),
                            OpponentId = i.Id,
                            SectorIndex = sector.Key,
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Guessed game time of the last micro-sector update.
        /// </summary>
        TimeSpan lastDeltaUpdate;

        /// <summary>
        /// The timestamp moves every 0.2 s of guessed game time whatever the gap mode, but the
        /// result is true only in MicroSectors mode.
        /// </summary>
        private bool ShouldUpdateMicroSectorDelta()
        {
            bool update = false;
            if ((this.NewData.GuessedElaspedGameTime - this.lastDeltaUpdate).TotalSeconds >= 0.2)
            {
                this.lastDeltaUpdate = this.NewData.GuessedElaspedGameTime;
                update = true;
            }
            return update && this.SimhubGapMode == SimhubGapMode.MicroSectors;
        }

        /// <summary>
        /// Carries best splits from the previous tick, or starts empty, then merges the last lap's
        /// and best lap's sector splits.
        /// </summary>
        private void UpdateSectorsData(Opponent i)
        {
            i.BestSectorSplits = i.LastData?.BestSectorSplits ?? new SectorSplits();

            UpdateBestSectortimes(i, i.LastLapSectorTimes);
            UpdateBestSectortimes(i, i.BestLapSectorTimes);
        }

        /// <summary>
        /// A split replaces the stored one only when it is lower; null splits are skipped.
        /// </summary>
        private static void UpdateBestSectortimes(Opponent i, SectorTimes times)
        {
            if (times != null)
            {
                foreach (var sector in times.Data)
                {
                    var sectortime = times.GetSectorSplit(sector.Key);
                    if (sectortime != null)
                    {
                        var prevsectortime = i.BestSectorSplits.GetSectorSplit(sector.Key);
                        if (prevsectortime == null || prevsectortime.Value > sectortime.Value)
                        {
                            i.BestSectorSplits.SetSplit(sector.Key, sectortime.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rotates every opponent's x/z position about the player by the negative world yaw, so (0,
        /// -1) points ahead of the player's car. The relative vector is the player position minus
        /// the rotated point, and its length and normalized angle from (0, -1) are stored. A
        /// zero-length vector leaves the angle unchanged. Without player coordinates nothing is
        /// computed.
        /// </summary>
        private void ComputeOpponentsSpotterAngleAndDistance(List<Opponent> Opponents, Opponent player)
        {
            if (player != null && player.Coordinates != null)
            {
                var rotation = new System.Windows.Media.RotateTransform()
                {
                    Angle = -NewData.OrientationYawWorld,
                    CenterX = player.Coordinates[0],
                    CenterY = player.Coordinates[2]
                };
                foreach (var i in Opponents.Where(i => i.Coordinates != null))
                {
                    System.Windows.Point result = rotation.Transform(new System.Windows.Point(i.Coordinates[0], i.Coordinates[2]));
                    if (!i.IsPlayer)
                    {
                        i.RelativeCoordinatesToPlayer = new System.Drawing.PointF((float)(player.Coordinates[0] - result.X), (float)(player.Coordinates[2] - result.Y));

                        var vector = new Vector(i.RelativeCoordinatesToPlayer.Value.X, i.RelativeCoordinatesToPlayer.Value.Y);
                        var carFront = new Vector(0, -1);

                        i.RelativeVectorLengthToPlayer = vector.Length;
                        if (vector.Length > 0)
                        {
                            i.RelativeVectorAngleToPlayer = GameManagerBaseMaths.NormalizeAngle(Vector.AngleBetween(carFront, vector));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 90 °C gives 194 °F or 363.15 K. An unknown unit returns Celsius.
        /// </summary>
        public double ConvertDegreesCToUserUnit(double celsiustemperature)
        {
            switch (this.GameUnitSettings.LocalTemperatureUnit)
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
        /// The prefix, an underscore and a yyMMddhhmmss timestamp from the local clock.
        /// </summary>
        private string GetFakeName(string start)
        {
            return start + "_" + DateTime.Now.ToString("yyMMddhhmmss");
        }
        /// <summary>
        /// Lists the *.telemetry.json files in this game's replay folder and loads each ".metadata"
        /// side file. The metadata start date is used when present, otherwise the file's write
        /// time. The list is newest first, and a missing folder gives an empty list.
        /// </summary>
        public ObservableCollection<ReplayEntry> GetReplays()
        {
            var path = GetGameAndReaderReplayPath();
            List<string> filestodisp = new List<string>();

            if (Directory.Exists(path))
            {
                filestodisp = Directory.GetFiles(path, "*" + ".telemetry.json").ToList();
            }

            var replays = filestodisp.Select(i => new ReplayEntry()
            {
                Description = null,
                Path = i,
                FileName = Path.GetFileNameWithoutExtension(i),
                Date = File.GetLastWriteTime(i).ToString("dd/MM/yy hh:mm"),
                RecordDate = File.GetLastWriteTime(i),
                Metadata = (i + ".metadata").FromJsonFile<ReplayMetadata>(),
                MetadataFileName = i + ".metadata",
                IndexFileName = i + "idx",
            }).ToList();

            foreach (var i in replays)
            {
                i.RecordDate = i.Metadata?.StartDate ?? i.RecordDate;
            }

            replays = replays.OrderByDescending(i => i.Metadata?.StartDate ?? i.RecordDate).ToList();


            return new ObservableCollection<ReplayEntry>(replays);
        }

        /// <summary>
        /// ReplayPath joined with the game name and optional reader sub-code.
        /// </summary>
        public string GetGameAndReaderReplayPath()
        {
            return Path.Combine(this.ReplayPath, GetRelativeGameAndReaderReplayPath());
        }
        public string GetRelativeGameAndReaderReplayPath()
        {
            // Joins with a backslash, so the sub-code becomes a sub-folder.
            return Path.Combine(gameName + (readerSubcode != null  ? "\\" + readerSubcode : string.Empty ));
        }
        private void InitReplayReader(string gameName)
        {
            // Opens the file only if it exists, through the reader factory for this serialization
            // type.
            if (File.Exists(this.RequestedReplay))
            {
                this.ReplayReader = GameReaderCommon.Replays.ReaderFactory.GetReader<serializationType>(this.RequestedReplay);
            }
        }

        public GameReaderCommon.Replays.ReplayStatus GetReplayStatus()
        {
            // Null when no replay reader is open.
            return this.ReplayReader?.GetStatus();
        }

        private void InitReplayWriter(string gameName)
        {
            // The file name is the local date and time plus ".telemetry.json". The writer also
            // gets the process names, the screen capture settings and the shared metadata.
            ReplayWriter = new ReplayWriter<serializationType>(Path.Combine(this.ReplayPath, gameName, DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".telemetry.json"), GetProcesseNames().ToArray(), ReplayScreenCaptureFPS, ReplayScreenCaptureDeviceName, this.ReplayMetadata);
        }

        /// <summary>
        /// Acts only on a change: it clears all delta stores so gap histories restart, then raises
        /// GameStateChanged through SecureDo.
        /// </summary>
        private void SetGameState(bool running)
        {
            if (data.GameRunning != running)
            {
                this.DeltaStores.Clear();
                SimHub.Logging.Current.DebugFormat("New game running state :{0}", running);
                data.GameRunning = running;
                SecureDo(() => RaiseGameStateChanged(running));
            }
        }


        private void SetTyreWearStatistics()
        {

            // Wear over the last lap, taken from the two lap-end snapshots kept by RaiseNewLap and
            // never negative.
            data.NewData.LastLapTyreWearFrontLeft = Math.Max(0, persist.LastLapTyreWearFrontLeft2 - persist.LastLapTyreWearFrontLeft);
            data.NewData.LastLapTyreWearFrontRight = Math.Max(0, persist.LastLapTyreWearFrontRight2 - persist.LastLapTyreWearFrontRight);
            data.NewData.LastLapTyreWearRearLeft = Math.Max(0, persist.LastLapTyreWearRearLeft2 - persist.LastLapTyreWearRearLeft);
            data.NewData.LastLapTyreWearRearRight = Math.Max(0, persist.LastLapTyreWearRearRight2 - persist.LastLapTyreWearRearRight);
        }
        /// <summary>
        /// The old new sample becomes the old sample. Running state, session and lap ids, session
        /// start and game path are carried over; other container fields are not copied.
        /// </summary>
        private void SwapData()
        {
            GameData<rawDataType> old = data;

            data = new GameData<rawDataType>();
            data.GameOldData = old.GameNewData;
            data.GameRunning = old.GameRunning;
            data.SessionId = persist.SessionId;
            data.LapId = persist.LapId;
            data.SessionStartDate = persist.SessionStartDate;
            data.GamePath = old.GamePath;
        }

        /// <summary>
        /// Hook for readers that can detect a session reset that the lap and best-time checks would
        /// miss.
        /// </summary>
        protected virtual bool HasSessionReset()
        {
            return false;
        }



        #endregion

        /// <summary>
        /// One odometer sample: time, cumulative session metres and raw fuel, kept for the 10 s
        /// consumption window.
        /// </summary>
        private class OdoData
        {
            public DateTime time;
            public double odo;
            public double fuel;
        }
    }
}
