/*
 * Holds the fields, events and settings that the poll loop shares, plus one-time identity setup.
 * SetGameName and SetReaderSubCode each accept a single call, and SetGameName creates the
 * CarManager that the loop needs. GetFeedbackCapabilities takes the reader's capabilities and adds
 * features, game family and the velocities that can be derived from angles.
 */
using GameReaderCommon.Feedback;
using GameReaderCommon.GameSettings.Car;
using static SimHub.Logging;
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Timers;
using TaltaZa;
using TaltaZa.Extensions;
using System.Windows;
using Vector = System.Windows.Vector;
using GameReaderCommon.Delta;
using System.Runtime.CompilerServices;
using GameReaderCommon.Replays;
using SimHub.Plugins;
using Newtonsoft.Json;
using GameReaderCommon.GameSettings;

namespace GameReaderCommon
{
    public partial class GameManagerBase<rawDataType, readerType, serializationType> : IGameManager, ICarManager, IGameActionsProvider where readerType : IDisposable where serializationType : new()
    {

        #region Member fields
        /// <summary>
        /// Mirrors the loop timer's state, and SendDataUpdatedEvent checks it.
        /// </summary>
        private bool enabled;
        /// <summary>
        /// Set once by SetGameName. It names the CarManager and the replay folders.
        /// </summary>
        private string gameName;
        /// <summary>
        /// Optional sub-folder added to replay paths; it can be set only once.
        /// </summary>
        private string readerSubcode;
        private IGameLoop timer;
        /// <summary>
        /// 0 until the UDPPort setter runs.
        /// </summary>
        private int _UDPPort;
        /// <summary>
        /// Set when the car leaves the pit and cleared on session restart.
        /// </summary>
        private double LastPitStopDuration;
        /// <summary>
        /// Sticky until the next lap, a session restart or a game-state change.
        /// </summary>
        private bool lapInvalidated;
        /// <summary>
        /// Keyed by opponent id and cleared whenever the game running state changes.
        /// </summary>
        private Dictionary<string, DeltaStore> DeltaStores = new Dictionary<string, DeltaStore>();
        /// <summary>
        /// Guards replacing the reader and writer and reading replay frames.
        /// </summary>
        private object ReplayLock = new object();
        private TimerHelperRequest timerHelperRequest = new TimerHelperRequest();
        private AlertManager lowFuelAlertManager = new AlertManager();
        /// <summary>
        /// Odometer and fuel samples from the last 10 s.
        /// </summary>
        private Queue<OdoData> odoSamples = new Queue<OdoData>();
        /// <summary>
        /// Filters the green flag and is reset on session restart and game-state change.
        /// </summary>
        private TimeLimiter GreenLimiter = new TimeLimiter();
        private ReplayMetadata ReplayMetadata = new ReplayMetadata();
        #endregion

        #region Events
        public event CarChangedDelegate CarChanged;
        public event DataUpdatedDelegate DataUpdated;
        public event GameRunningChangedDelegate GameStateChanged;
        public event NewLapDelegate NewLap;
        public event SessionRestartDelegate SessionRestart;
        public event TrackChangedDelegate TrackChanged;
        public event LowFuelLapsAlertDelegate LowFuelLapsAlert;
        public event DataSampleChangedDelegate DataSampleChanged;
        #endregion

        #region Public properties

        public virtual bool GameProcessDetected { get; set; }

        public bool GameProcessIsAdmin { get; set; }

        public double MinimumTyreWear { get; set; }

        protected readerType datareader { get; set; }

        public GameUnitSettings GameUnitSettings { get; set; } = new GameUnitSettings();

        public GameFeatures GameFeatures { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// When angles are available but the reader gives no angular velocity, the velocity is
        /// enabled and marked as estimated, so PreParseDataBase runs its rate filters. Roll
        /// velocity is enabled under the same Yaw condition as yaw velocity.
        /// </summary>
        public FeedbackCapabilities GetFeedbackCapabilities(bool contextual)
        {
            var capabilities = GD_GetFeedbackCapabilities(contextual);
            capabilities.SetGameFeatures(this.GameFeatures);
            capabilities.SetGameFamily(GetGameFamily());
            if (capabilities.Yaw && !capabilities.YawChangeVelocity)
            {
                capabilities.YawChangeVelocity = true;
                capabilities.YawChangeVelocityEstimated = true;
            }
            if (capabilities.Pitch && !capabilities.PitchChangeVelocity)
            {
                capabilities.PitchChangeVelocity = true;
                capabilities.PitchChangeVelocityEstimated = true;
            }
            if (capabilities.Yaw && !capabilities.RollChangeVelocity)
            {
                capabilities.RollChangeVelocity = true;
                capabilities.RollChangeVelocityEstimated = true;
            }
            return capabilities;
        }

        /// <summary>
        /// A second call throws, even with the same name. The CarManager made here must exist
        /// before the first tick, because car settings and the fuel alert read it.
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

        public void SetGameFamily(GameFamily gameFamily)
        {
            this.gameFamily = gameFamily;
        }

        public GameFamily GetGameFamily()
        {
            return gameFamily;
        }

        public void SetReaderSubCode(string code)
        {
            // Only one sub-code may be set; a second call throws.
            if (readerSubcode != null)
            {
                throw new UnauthorizedAccessException();
            }
            readerSubcode = code;
        }

        public string GetReaderSubCode()
        {
            return readerSubcode;
        }

        #endregion
    }
}
