/*
 * Declares the hooks a game-specific manager fills in for the shared base. Abstract members cover
 * reading a raw frame, reporting whether the game is running, in menus, paused or in a race,
 * converting frames to and from the recorded form, and one getter per telemetry value. The virtual
 * members have defaults a game may keep: no feedback capabilities, an empty feedback object, and
 * null ground speed and push-to-pass. The contextual capabilities overload forwards to the plain
 * one, so a game whose capabilities never change only needs to override the plain overload.
 */
using GameReaderCommon.Feedback;
using GameReaderCommon.GameSettings.Car;
using static SimHub.Logging;
using System;
using TaltaZa.Extensions;
using GameReaderCommon.Replays;
using GameReaderCommon.GameSettings;

namespace GameReaderCommon
{
    public partial class GameManagerBase<rawDataType, readerType, serializationType> : IGameManager, ICarManager, IGameActionsProvider where readerType : IDisposable where serializationType : new()
    {
        #region abstract

        /// <summary>
        /// Capabilities from the game, before shared estimates are added.
        /// </summary>
        protected virtual GameReaderCommon.Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual) => GD_GetFeedbackCapabilities();
        /// <summary>
        /// For readers whose capabilities do not depend on the situation; none by default.
        /// </summary>
        protected virtual GameReaderCommon.Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities() => new GameReaderCommon.Feedback.FeedbackCapabilities();

        /// <summary>
        /// Abstract with no body here, so each concrete manager defines what exiting does.
        /// </summary>
        public abstract void Exit();

        /// <summary>
        /// Public, unlike the protected GetNewRawData further down; both return the same raw frame
        /// type.
        /// </summary>
        public abstract rawDataType GetDataSample();

        /// <summary>
        /// One of four game-state checks, together with IsGameRunning, IsGameInMenus and
        /// IsGamePaused; each concrete manager must supply all four.
        /// </summary>
        public abstract bool IsGameInRace();

        /// <summary>
        /// Turns a recorded frame back into raw data for replays.
        /// </summary>
        protected abstract rawDataType DeSerialize(ref serializationType value);

        /// <summary>
        /// Driver aids such as ABS, TC and DRS come back as int rather than bool, and the level
        /// getters are separate from the active getters.
        /// </summary>
        protected abstract int GD_ABSActive();

        protected abstract int GD_ABSLevel();

        protected abstract double GD_AirTemperature();

        /// <summary>
        /// Nullable, so a game can report that no all-time best exists instead of returning a zero
        /// lap; GD_BestLapTime below is not nullable and gets no such option.
        /// </summary>
        protected abstract TimeSpan? GD_AllTimeBest();

        protected abstract TimeSpan GD_BestLapTime();

        protected abstract double GD_Brake();

        protected abstract double GD_Handbrake();

        /// <summary>
        /// Nullable like the delta getters, so a game without this value can return null instead of
        /// a number.
        /// </summary>
        protected abstract double? GD_BrakeBias();

        protected abstract double GD_BrakeTemperatureFrontLeft();

        protected abstract double GD_BrakeTemperatureFrontRight();

        protected abstract double GD_BrakeTemperatureRearLeft();

        protected abstract double GD_BrakeTemperatureRearRight();

        /// <summary>
        /// Returned as an array, so its length and axis order are set by each implementation.
        /// </summary>
        protected abstract double[] GD_CarCoordinates();

        /// <summary>
        /// Five numbered damage values; the base gives no meaning to each slot, so the
        /// implementation decides what fills each one.
        /// </summary>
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

        /// <summary>
        /// A null result stands apart from a real delta of zero.
        /// </summary>
        protected abstract double? GD_DeltaToAllTimeBest();

        protected abstract double? GD_DeltaToSessionBest();

        protected abstract int GD_DRSAvailable();

        protected abstract int GD_DRSEnabled();

        protected abstract double GD_EngineTorque();

        /// <summary>
        /// Each flag has its own int getter, so a game can raise several flags in the same frame.
        /// </summary>
        protected abstract int GD_Flag_Orange();

        protected abstract int GD_Flag_Black();

        protected abstract int GD_Flag_Blue();

        protected abstract int GD_Flag_Checkered();

        protected abstract int GD_Flag_Green();

        protected abstract int GD_Flag_White();

        protected abstract int GD_Flag_Yellow();

        protected abstract double GD_Fuel();

        /// <summary>
        /// A string rather than a number, so a game can return non-numeric gear labels.
        /// </summary>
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

        /// <summary>
        /// Only sector 2 has a getter here, and it is nullable, so a lap without that split can
        /// return null.
        /// </summary>
        protected abstract TimeSpan? GD_Sector2Time();

        protected abstract TimeSpan GD_SessionTimeLeft();

        protected abstract string GD_SessionTypeName();

        protected abstract double GD_SpeedKmh();

        protected abstract int GD_TCActive();

        /// <summary>
        /// Nullable, unlike GD_TCLevel just below, so a game with no engine map can say so.
        /// </summary>
        protected abstract int? GD_EngineMap();
        protected abstract int GD_TCLevel();

        protected abstract double GD_Throttle();

        protected abstract int GD_TotalLaps();
        /// <summary>
        /// Track configuration has its own getter apart from GD_TrackName.
        /// </summary>
        protected abstract string GD_TrackConfig();
        protected abstract double GD_TrackLength();

        protected abstract string GD_TrackName();

        protected abstract double GD_Turbo();

        protected abstract double GD_TyreDirtFrontLeft();

        protected abstract double GD_TyreDirtFrontRight();

        protected abstract double GD_TyreDirtRearLeft();

        protected abstract double GD_TyreDirtRearRight();

        /// <summary>
        /// Each corner has its own getter, so a game that reports fewer corners must still
        /// implement all four.
        /// </summary>
        protected abstract double GD_TyrePressureFrontLeft();

        protected abstract double GD_TyrePressureFrontRight();

        protected abstract double GD_TyrePressureRearLeft();

        protected abstract double GD_TyrePressureRearRight();

        /// <summary>
        /// Each corner has a single tyre temperature plus Inner, Middle and Outer readings, and all
        /// four must be implemented even when a game reports only one.
        /// </summary>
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

        /// <summary>
        /// The name marks a percentage, unlike GD_TrackLength, which is a plain length.
        /// </summary>
        protected abstract double GD_TrackPositionPercent();

        /// <summary>
        /// Pitch, roll and yaw are three separate getters rather than one array like the
        /// coordinates.
        /// </summary>
        protected abstract double GD_OrientationPitch();

        protected abstract double GD_OrientationRoll();

        protected abstract double GD_OrientationYaw();

        /// <summary>
        /// May be null when the game has no ground speed.
        /// </summary>
        [NotAvailable]
        protected virtual double? GD_GroundSpeedKmH() => null;

        /// <summary>
        /// Public, unlike most GD_ members, so code outside the class hierarchy can call it
        /// directly.
        /// </summary>
        public abstract int GD_TurnIndicatorLeft();

        public abstract int GD_TurnIndicatorRight();

        /// <summary>
        /// Public and virtual with a null default, so games without push-to-pass need no override.
        /// </summary>
        public virtual bool? GD_PushToPassActive() => null;

        /// <summary>
        /// Reads one raw frame from the game each live tick.
        /// </summary>
        protected abstract rawDataType GetNewRawData();

        /// <summary>
        /// Abstract like the other state checks, so every concrete game must supply it.
        /// </summary>
        protected abstract bool IsGameInMenus();

        /// <summary>
        /// Defaults to an empty feedback object that the base fills.
        /// </summary>
        protected virtual GameReaderCommon.Feedback.FeedbackData GD_FeedbackData()
        {
            // A fresh object is made on every call, so no state is kept between calls unless an
            // override keeps it.
            return new GameReaderCommon.Feedback.FeedbackData();
        }

        /// <summary>
        /// Separate from IsGameInMenus, so a game can be paused while not in a menu.
        /// </summary>
        protected abstract bool IsGamePaused();

        /// <summary>
        /// Checked first each tick; false skips all parsing.
        /// </summary>
        protected abstract bool IsGameRunning();


        /// <summary>
        /// Plain auto-properties with no checks, so zero, null or an empty name are stored as
        /// given.
        /// </summary>
        public int ReplayScreenCaptureFPS { get; set; }

        public string ReplayScreenCaptureDeviceName { get; set; }

        /// <summary>
        /// Holds the name of a requested replay; the property does not check it when it is set.
        /// </summary>
        public string RequestedReplay { get; set; }
        /// <summary>
        /// No return value, so any results must be kept in state on the subclass.
        /// </summary>
        protected abstract void PreParseData();

        /// <summary>
        /// Turns a raw frame into the form written to recordings.
        /// </summary>
        protected abstract serializationType Serialize(ref rawDataType value);
        #endregion
    }

}
