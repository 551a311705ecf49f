/*
 * Central contract for a per-game telemetry reader. It raises events for car, track, lap, session
 * restart, running state, low fuel, each raw sample and each data update, and exposes the current
 * GameData. Callers switch it through Enabled or Start and Stop, use its unit conversions, replay
 * and leaderboard settings, and plug in track, fuel and install helpers through settable
 * properties. IGameManagerDiscovery separately describes a game by name, code, Steam id, help path
 * and family, with a factory for its reader type.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GameReaderCommon.Feedback;
using GameReaderCommon.Replays;
using GameReaderCommon.UDP;

namespace GameReaderCommon
{
    public interface IGameManager : ICarManager
    {
        event CarChangedDelegate CarChanged;

        event DataUpdatedDelegate DataUpdated;

        event DataSampleChangedDelegate DataSampleChanged;

        event GameRunningChangedDelegate GameStateChanged;

        event NewLapDelegate NewLap;

        event SessionRestartDelegate SessionRestart;

        event TrackChangedDelegate TrackChanged;

        event LowFuelLapsAlertDelegate LowFuelLapsAlert;

        bool Enabled { get; set; }

        GameData GameData { get; }

        double UpdateInterval { get; }

        void Start();

        void Stop();

        /// <summary>
        /// Returns the latest sample typed only as object, so callers must cast it to the reader's
        /// own sample type.
        /// </summary>
        object GetRawDataSample();

        string GameName();

        IEnumerable<string> GetProcesseNames();

        GameTrack GetTrack(string trackCode);

        GameCar GetCar(string carCode);

        double MinimumTyreWear { get; set; }

        string RequestedReplay { get; set; }

        string ReplayPath { get; set; }

        GameFeatures GameFeatures { get; set; }

        bool GameProcessDetected { get; set; }

        bool GameProcessIsAdmin { get; set; }

        LeaderboardRelativeMode LeaderboardRelativeMode { get; set; }

        string ReplayScreenCaptureDeviceName { get; set; }

        string GameDisplayName { get; set; }

        bool IsCustomGame { get; }

        IUDPStatus UDPStatus { get; }

        void SetGameName(string code);

        void SetReaderSubCode(string code);

        string GetReaderSubCode();

        double GetLastFrameDuration();

        void AutomaticConfigurationApplied();

        double KmhToLocalSpeedUnit(double value);

        /// <summary>
        /// Nullable overload of the conversion above, for speeds that may have no value.
        /// </summary>
        double? KmhToLocalSpeedUnit(double? value);

        double ConvertDegreesCToUserUnit(double celsiustemperature);

        void SetHighPrecision();

        void ResetMaxSpeed();

        ReplayStatus GetReplayStatus();

        string GetGameAndReaderReplayPath();

        string GetRelativeGameAndReaderReplayPath();

        GameFamily GetGameFamily();
        void SetGameFamily(GameFamily gameFamily);
        /// <summary>
        /// Takes and returns coordinates as plain double arrays; their length and axis order are
        /// not fixed by this contract.
        /// </summary>
        double[] ToAbsoluteCoordinates(double[] source);

        List<string> GetOpponentsGameSpecificDataKeys();
        List<string> GetGameReportedPressedButtons();

        /// <summary>
        /// Maps each int sector key to a double value.
        /// </summary>
        Dictionary<int, double> GetSectorDefinitions();

        ReplayModes ReplayMode { get; set; }

        ObservableCollection<ReplayEntry> GetReplays();

        int ReplayScreenCaptureFPS { get; set; }

        ITrackStatisticsProvider TrackStatisticsProvider { get; set; }

        IFuelStatisticsProvider FuelStatisticsProvider { get; set; }

        IGameInstallManager InstallManager { get; set; }
        /// <summary>
        /// Because contextual defaults to false, callers may omit the argument.
        /// </summary>
        FeedbackCapabilities GetFeedbackCapabilities(bool contextual = false);
        void AddProcessNames(string[] names);
        string DetectedInstallPath { get; set; }
        
        GameUnitSettings GameUnitSettings { get; set; }

        LeaderBoardGapMode LeaderBoardGapMode { get; set; }

        SimhubGapMode SimhubGapMode { get; set; }
    }
    public interface IGameManagerDiscovery
    {
        /// <summary>
        /// A delegate rather than a Type, so the reader's type is produced only when the delegate
        /// is invoked.
        /// </summary>
        System.Func<System.Type> ReaderType { get; }
        string SteamId { get; }
        string HelpPath { get; }
        string Name { get; }
        string Code { get; }
        GameFamily GameFamily { get; } 
    }
}
