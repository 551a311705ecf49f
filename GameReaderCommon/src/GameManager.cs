/*
 * Declares the contracts a game reader offers to the program. IGameManager extends ICarManager and
 * gathers lifecycle calls (Start, Stop, Enabled), data access, replay control, unit and statistics
 * providers, and eight events. Each of the eight delegate types takes an IGameManager argument, so
 * one handler can tell several managers apart. IUDPGame adds a port and a reader factory, and
 * IGameLoop abstracts a timed Elapsed event with its interval. GameFeatures and NewLapTrigger use
 * distinct bits, so their values combine with bitwise OR.
 */
using GameReaderCommon.Feedback;
using GameReaderCommon.Replays;
using HighPrecisionTimer;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Timers;

namespace GameReaderCommon
{
    /// <summary>
    /// Distinct bits, so a game can be Racing | Guns, which is 5. None is 0, so a cleared value
    /// tests false for every flag.
    /// </summary>
    [Flags]
    public enum GameFeatures
    {
        None = 0x0,
        Racing = 0x1,
        Flight = 0x2,
        Guns = 0x4
    }

    public interface IGameManager:ICarManager
    {
        Feedback.FeedbackCapabilities GetFeedbackCapabilities();
        void AddProcessNames(String[] names);
        List<string> GetGameReportedPressedButtons();
        Dictionary<int, double> GetSectorDefinitions();

        string DetectedInstallPath { get; set; } 
        IGameInstallManager InstallManager { get; set; }
        GameUnitSettings GameUnitSettings { get; set; }
        int ReplayScreenCaptureFPS { get; set; }
        

        ITrackStatisticsProvider TrackStatisticsProvider { get; set; }
        IFuelStatisticsProvider FuelStatisticsProvider { get; set; }
       
        LeaderBoardGapMode LeaderBoardGapMode { get; set; }

        void ResetMaxSpeed();
        Replays.ReplayStatus GetReplayStatus();

        double[] ToAbsoluteCoordinates(double[] source);

        ReplayModes ReplayMode { get; set; }

        ObservableCollection<ReplayEntry> GetReplays();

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
        /// <summary>
        /// This is a double, while IGameLoop.Interval is an int, so passing one to the other needs
        /// an explicit conversion.
        /// </summary>
        double UpdateInterval { get; set; }
        void Start();
        void Stop();

        /// <summary>
        /// Typed as object, so callers must cast it to the reader's own sample type.
        /// </summary>
        object GetRawDataSample();

        String GameName();

        string RequestedReplay { get; set; }
        string ReplayPath { get; set; }

        IEnumerable<string> GetProcesseNames();

        GameTrack GetTrack(string trackCode);
        GameCar GetCar(string carCode);

        double MinimumTyreWear { get; set; }
        GameFeatures GameFeatures { get; set; }

        void SetGameName(String code);
        void SetReaderSubCode(String code);
        double GetLastFrameDuration();
    }


    public interface IGameLoop
    {       
        event System.EventHandler<ElapsedEventArgs> Elapsed;
        Boolean Enabled { get; set; }
        int Interval { get; set; }
        double GetLastFrameDuration();
    }

    public interface IUDPForward
    {
        System.Collections.Generic.List<IPEndPoint> UDPForwardTargets { get; set; }
    }

    public interface IUDPGame:IGameManager
    {

        int UDPPort { get; set; }
        /// <summary>
        /// Only IDisposable is promised, so a holder can release the reader but needs a cast for
        /// anything more.
        /// </summary>
        IDisposable GetNewReader(int port);

    }


    

    public interface IExposable
    {
        IEnumerable<ExposableObject> GetValues();
    }
   

    public interface ITrackStatisticsProvider
    {
        /// <summary>
        /// Nullable, so an implementation can report that there is no best lap rather than return a
        /// placeholder number.
        /// </summary>
        double? GetAllTimeBestLap();
        double GetTrackLength();
        /// <summary>
        /// GameData is passed by ref, so the implementation can replace the caller's instance, not
        /// just change its fields.
        /// </summary>
        void TrackNewLap(int completedLapNumber, bool testLap, ref GameData data, Dictionary<int, SectorHistoryEntry> sectorTimes);
    }

    public interface IFuelStatisticsProvider
    {
        double GetFuelRemainingLaps();
    }

    public delegate void CarChangedDelegate(string newCar,IGameManager manager);
    
    public delegate void DataUpdatedDelegate(GameData data,IGameManager manager);
    public delegate void DataSampleChangedDelegate(IGameManager manager, object rawData);
    public delegate void GameRunningChangedDelegate(bool running,IGameManager manager);
    public delegate void NewLapDelegate(int completedLapNumber, bool testLap, IGameManager manager);
    public delegate void SessionRestartDelegate(IGameManager manager);
    public delegate void TrackChangedDelegate(string newTrack, IGameManager manager);
    public delegate void LowFuelLapsAlertDelegate(double remainingLaps, IGameManager manager);

    public interface IGameManagerDiscovery
    {
        Type ReaderType { get; }
        string SteamId { get; }
        string HelpPath { get; }
        string Name { get; }
        string Code { get; }
        GameFeatures GameFeatures { get; }
    }

    public interface ICarManager
    {
        GameSettings.Car.CarManager CarManager { get; }
    }

    public interface IGameActionsProvider
    {
        IEnumerable<KeyValuePair<string, Action>> GetGameActions();
    }


    /// <summary>
    /// Distinct bits starting at 0x2, meant to be combined; for example, LapTime | LapNumber is
    /// 0x6. No member is named for 0.
    /// </summary>
    [Flags]
    public enum NewLapTrigger
    {
        LapTime = 0x2,
        LapNumber = 0x4,
        LapZeroTimerStart = 0x8,
        LapZeroTimerRestart = 0x10
    }

    /// <summary>
    /// Internal, so it is visible only inside this assembly.
    /// </summary>
    internal enum MEMORY_STATUS
    {
        DISCONNECTED,
        CONNECTING,
        CONNECTED
    }
}
