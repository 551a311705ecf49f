/*
 * Holds one game's telemetry state as an abstract, serializable snapshot whose properties have
 * internal setters, so outside code mostly reads them. Subclasses supply the raw game object, and
 * the common values are set on the same instance. The bool constructor reads unit labels from
 * GameUnitSettings as enum names and can also build empty coordinate arrays, history lists, an
 * opponent and feedback data. Properties carry attributes such as Computed, Hidden, DoNotExpose
 * and ExposeAlias; the aliases number the four corners 1 to 4 in the order front-left,
 * front-right, rear-left, rear-right. JsonIgnore, from Newtonsoft.Json, keeps marked opponent
 * lists out of JSON output.
 */
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GameReaderCommon
{
    /// <summary>
    /// Base for every game's status snapshot; subclasses fill these values from telemetry and
    /// expose the raw game structure through GetRawDataObject.
    /// </summary>
    [Serializable]
    public abstract partial class StatusDataBase
    {
        /// <summary>
        /// Returns the game-specific data this status was built from, so consumers can read fields
        /// the common model does not carry.
        /// </summary>
        public abstract object GetRawDataObject();

        /// <summary>
        /// The initializer runs before either constructor body, so a fresh instance reads "" here
        /// rather than null.
        /// </summary>
        [Computed] //used for custom property declared in simhub profiles
        public String Flag_Name { get; internal set; } = "";

        /// <summary>
        /// Starts as an empty string for the same reason, while CarModel and CarId below have no
        /// initializer and start null.
        /// </summary>
        public String CarClass { get; internal set; } = "";


        /// <summary>
        /// Starts at -1 under both constructors, because neither constructor body assigns it.
        /// </summary>
        public int BestLapOpponentPosition { get; internal set; } = -1;


        /// <summary>
        /// Leaves every unit string, array and list null; use the other constructor when consumers
        /// may read coordinates, lists or units straight away.
        /// </summary>
        public StatusDataBase() { }
        /// <summary>
        /// Unit strings are captured once from the settings passed in, so a later change to the
        /// unit settings does not relabel an existing instance.
        /// </summary>
        public StatusDataBase(bool InitializeArrays, GameUnitSettings CurrentGameUnitSettings)
        {
            // Passing null settings throws a NullReferenceException here, before any array is
            // created. Tyre and oil pressure share the one local pressure setting, so they always
            // carry the same label.
            this.TyrePressureUnit = CurrentGameUnitSettings.LocalPressureUnit.ToString();
            this.OilPressureUnit = CurrentGameUnitSettings.LocalPressureUnit.ToString();
            this.TemperatureUnit = CurrentGameUnitSettings.LocalTemperatureUnit.ToString();
            // Each label is the enum member's name from ToString, not a display string chosen
            // here.
            this.FuelUnit = CurrentGameUnitSettings.LocalFuelUnit.ToString();
            // Any speed unit other than KMH is labelled "MPH".
            this.SpeedLocalUnit = CurrentGameUnitSettings.LocalSpeedUnit == LocalSpeedUnit.Kmh ? "KMH" : "MPH";

            // Without this flag the arrays, lists, opponent and feedback objects stay null, and
            // MaxRpm, Gear and PlayerName keep their type defaults.
            if (InitializeArrays)
            {
                // Three zeroed values, one per axis. Code reading indexes 0 to 2 needs
                // InitializeArrays to have been true, or the array is null.
                this.CarCoordinates = new double[3];
                // A blank Opponent, so code reading the hidden BestLapOpponent finds an object
                // rather than null.
                this.BestLapOpponent = new Opponent();
                this.FeedbackData = new GameReaderCommon.Feedback.FeedbackData();
                // AsReadOnly wraps a list that nothing else references, so this collection stays
                // empty until the property itself is replaced.
                this.SectorDetails = new List<SectorHistoryEntry>().AsReadOnly();
                // Unlike SectorDetails, this is a mutable List that holders of the instance can
                // append to.
                this.SessionLapHistory = new List<LapHistoryEntry>();
                // CarCoordinates is assigned a fresh array a second time here; both assignments
                // give a zeroed array of three values.
                this.CarCoordinates = new double[3];
                // Three zeroed values, like CarCoordinates.
                this.RelativeCarCoordinates = new double[3];
                // Default MaxRpm of 8000 stands until the game reports its own value.
                this.MaxRpm = 8000;
                // Gear is a string, so neutral is the letter "N" rather than a number.
                this.Gear = "N";
                // Any reader that never sets its own name reports "ME".
                this.PlayerName = "ME";
            }
        }

        /// <summary>
        /// Driver aids and flags use int rather than bool throughout, so a reader may report values
        /// other than 0 and 1.
        /// </summary>
        public int ABSActive { get; internal set; }
        public int ABSLevel { get; internal set; }
        public double AirTemperature { get; internal set; }
        public TimeSpan AllTimeBest { get; internal set; }
        public TimeSpan BestLapTime { get; internal set; }
        public double Brake { get; internal set; }
        public double Handbrake { get; internal set; }
        public double BrakeBias { get; internal set; }

        /// <summary>
        /// The property name is plural ("Brakes") while the alias string is singular ("Brake"), and
        /// the same holds for the car damage, tyre dirt, temperature and wear aggregates below.
        /// </summary>
        [Computed]
        [ExposeAlias("BrakeTemperatureAvg", false)]
        public double BrakesTemperatureAvg { get; internal set; }
        [Computed]
        [ExposeAlias("BrakeTemperatureMax", false)]
        public double BrakesTemperatureMax { get; internal set; }
        [Computed]
        [ExposeAlias("BrakeTemperatureMin", false)]
        public double BrakesTemperatureMin { get; internal set; }
        /// <summary>
        /// Corner 1 is front-left; the same numbering is used for tyre dirt, core temperature and
        /// wear.
        /// </summary>
        [ExposeAlias("BrakeTemperature1", false)]
        public double BrakeTemperatureFrontLeft { get; internal set; }
        [ExposeAlias("BrakeTemperature2", false)]
        public double BrakeTemperatureFrontRight { get; internal set; }
        [ExposeAlias("BrakeTemperature3", false)]
        public double BrakeTemperatureRearLeft { get; internal set; }
        [ExposeAlias("BrakeTemperature4", false)]
        public double BrakeTemperatureRearRight { get; internal set; }

        /// <summary>
        /// When the bool constructor ran with InitializeArrays true this holds three values;
        /// otherwise it is null until assigned.
        /// </summary>
        public double[] CarCoordinates { get; internal set; }

        [DoNotExpose]
        public double[] RelativeCarCoordinates { get; internal set; }
        /// <summary>
        /// Five damage slots with no corner aliases; the Avg, Max and Min values below are separate
        /// properties.
        /// </summary>
        public double CarDamage1 { get; internal set; }
        public double CarDamage2 { get; internal set; }
        public double CarDamage3 { get; internal set; }
        public double CarDamage4 { get; internal set; }
        public double CarDamage5 { get; internal set; }

        [Computed]
        [ExposeAlias("CarDamageAvg", false)]
        public double CarDamagesAvg { get; internal set; }
        [Computed]
        [ExposeAlias("CarDamageMax", false)]
        public double CarDamagesMax { get; internal set; }
        [Computed]
        [ExposeAlias("CarDamageMin", false)]
        public double CarDamagesMin { get; internal set; }
        public String CarModel { get; internal set; }
        public String CarId { get; internal set; }
        public double Clutch { get; internal set; }
        public int CompletedLaps { get; internal set; }
        public int CurrentLap { get; internal set; }
        public TimeSpan CurrentLapTime { get; internal set; }
        public int CurrentSectorIndex { get; internal set; }
        /// <summary>
        /// Nullable, so a missing delta reads null and is not confused with a delta of exactly
        /// zero.
        /// </summary>
        public double? DeltaToAllTimeBest { get; internal set; }
        public double? DeltaToSessionBest { get; internal set; }
        public int DRSAvailable { get; internal set; }
        public int DRSEnabled { get; internal set; }
        public double EngineTorque { get; internal set; }

        /// <summary>
        /// Filtered values sit beside the raw Rpms and speed properties, and all four carry Hidden.
        /// </summary>
        [Hidden]
        public double FilteredRpms { get; internal set; }
        [Hidden]
        public double FilteredSpeedKmh { get; internal set; }
        [Hidden]
        public double FilteredSpeedLocal { get; internal set; }
        [Hidden]
        public double FilteredSpeedMph { get; internal set; }


        /// <summary>
        /// Each flag is a separate int, while Flag_Name above holds a string.
        /// </summary>
        public int Flag_Black { get; internal set; }
        public int Flag_Orange { get; internal set; }
        public int Flag_Blue { get; internal set; }
        public int Flag_Checkered { get; internal set; }
        public int Flag_Green { get; internal set; }
        public int Flag_White { get; internal set; }
        public int Flag_Yellow { get; internal set; }
        /// <summary>
        /// Fuel, FuelPercent and FuelRaw are independent properties; nothing in this class derives
        /// one from another.
        /// </summary>
        public double Fuel { get; internal set; }
        public double FuelPercent { get; internal set; }
        [DoNotExpose]
        public double FuelRaw { get; internal set; }

        /// <summary>
        /// Exposed under the alias "Gas" while code uses the name Throttle.
        /// </summary>
        [ExposeAlias("Gas", false)]
        public double Throttle { get; internal set; }
        /// <summary>
        /// Null after the parameterless constructor, "N" after the bool constructor with
        /// InitializeArrays true.
        /// </summary>
        public string Gear { get; internal set; }
        public int IsInPit { get; internal set; }
        public double IsInPitSince { get; internal set; }
        public double LastPitStopDuration { get; internal set; }

        /// <summary>
        /// True when either pit flag is above zero, so any positive value counts, not only 1.
        /// </summary>
        public bool IsPitlimiterOrPitLane()
        {
            // For example IsInPit 0 and IsInPitLane 2 gives true, while both at 0 or below gives
            // false.
            return IsInPit > 0 || IsInPitLane > 0;
        }

        /// <summary>
        /// Null unless the bool constructor created it with InitializeArrays true.
        /// </summary>
        [DoNotExpose]
        public GameReaderCommon.Feedback.FeedbackData FeedbackData { get; internal set; }

        public int IsInPitLane { get; internal set; }
        public TimeSpan LastLapTime { get; internal set; }

        [Computed]
        public TimeSpan LastSectorTime { get; internal set; }
        public bool MapAllowed { get; internal set; }
        [Computed]
        public double MaxEngineTorque { get; internal set; }
        public double MaxFuel { get; internal set; }
        [Computed]
        public double MaxRpm { get; internal set; }
        [Computed]
        public double MaxTurbo { get; internal set; }
        public double OilPressure { get; internal set; }
        public String OilPressureUnit { get; internal set; }
        public double OilTemperature { get; internal set; }
        /// <summary>
        /// Neither constructor creates this or the other opponent lists, so each is null until
        /// assigned.
        /// </summary>
        public List<Opponent> Opponents { get; internal set; }
        /// <summary>
        /// Excluded from JSON output; the ahead and behind lists are left out of serialized
        /// snapshots.
        /// </summary>
        [JsonIgnore]
        public List<Opponent> OpponentsAheadOnTrack { get; internal set; }
        [JsonIgnore]
        public List<Opponent> OpponentsBehindOnTrack { get; internal set; }
        /// <summary>
        /// Unlike its neighbours this list has no JsonIgnore, so it is written to JSON output.
        /// </summary>
        public List<Opponent> OpponentsAheadOnTrackPlayerClass { get; internal set; }
        /// <summary>
        /// JsonIgnore leaves this list out of serialized snapshots, while
        /// OpponentsAheadOnTrackPlayerClass is still written.
        /// </summary>
        [JsonIgnore]
        public List<Opponent> OpponentsBehindOnTrackPlayerClass { get; internal set; }
        [JsonIgnore]
        public List<Opponent> OpponentsPlayerClass { get; internal set; }

        public int PitLimiterOn { get; internal set; }
        public int Position { get; internal set; }
        public int RemainingLaps { get; internal set; }
        public string ReplayMode { get; internal set; }
        public double RoadTemperature { get; internal set; }
        public double Rpms { get; internal set; }
        public TimeSpan SessionTimeLeft { get; internal set; }
        public String SessionTypeName { get; internal set; }
        public double SpeedKmh { get; internal set; }
        public double SpeedLocal { get; internal set; }
        /// <summary>
        /// Holds only "KMH" or "MPH" when set by the bool constructor.
        /// </summary>
        public String SpeedLocalUnit { get; internal set; }
        public String TemperatureUnit { get; internal set; }
        public double SpeedMph { get; internal set; }
        public int TCActive { get; internal set; }
        public int TCLevel { get; internal set; }
        public int TotalLaps { get; internal set; }

        /// <summary>
        /// Joins name and layout with a dash, e.g. TrackName "spa" and TrackConfig "endurance" give
        /// "spa-endurance"; an empty config gives just the name.
        /// </summary>
        public String TrackCode => String.IsNullOrEmpty(TrackConfig) ? TrackName : (TrackName + "-" + TrackConfig);


        /// <summary>
        /// String.IsNullOrEmpty treats null and "" alike, so a null config also gives TrackName
        /// alone. If TrackName is null and the config is empty, TrackCode is null.
        /// </summary>
        public String TrackConfig { get; internal set; }
        public String TrackName { get; internal set; }
        //Not recommanded to use, it can be empty or MAX_NAME_LENGHT since they use this field internally
        public String TrackId { get; internal set; }
        /// <summary>
        /// Same joining rule as TrackCode, but built on TrackId, which may be empty.
        /// </summary>
        [Hidden]
        public String TrackIdWithConfig => String.IsNullOrEmpty(TrackConfig) ? TrackId : (TrackId + "-" + TrackConfig);
        public double Turbo { get; internal set; }
        public double TurboPercent { get; internal set; }
        [DoNotExpose]
        public double TurboBar { get; internal set; }
        [DoNotExpose]
        public double MaxTurboBar { get; internal set; }
        /// <summary>
        /// Read these together with TyrePressureUnit, which labels all four values.
        /// </summary>
        public double TyrePressureFrontLeft { get; internal set; }
        public double TyrePressureFrontRight { get; internal set; }
        public double TyrePressureRearLeft { get; internal set; }
        public double TyrePressureRearRight { get; internal set; }

        [ExposeAlias("TyreDirtyLevel1", false)]
        public double TyreDirtFrontLeft { get; internal set; }
        [ExposeAlias("TyreDirtyLevel2", false)]
        public double TyreDirtFrontRight { get; internal set; }
        [ExposeAlias("TyreDirtyLevel3", false)]
        public double TyreDirtRearLeft { get; internal set; }
        [ExposeAlias("TyreDirtyLevel4", false)]
        public double TyreDirtRearRight { get; internal set; }


        /// <summary>
        /// Tyre dirt, core temperature and wear each have Avg, Max and Min properties marked
        /// Computed, with singular "Tyre" aliases.
        /// </summary>
        [Computed]
        [ExposeAlias("TyreDirtyLevelAvg", false)]
        public double TyresDirtyLevelAvg { get; internal set; }
        [Computed]
        [ExposeAlias("TyreDirtyLevelMax", false)]
        public double TyresDirtyLevelMax { get; internal set; }
        [Computed]
        [ExposeAlias("TyreDirtyLevelMin", false)]
        public double TyresDirtyLevelMin { get; internal set; }
        [Computed]
        [ExposeAlias("TyreCoreTemperatureAvg", false)]
        public double TyresTemperatureAvg { get; internal set; }
        [Computed]
        [ExposeAlias("TyreCoreTemperatureMax", false)]
        public double TyresTemperatureMax { get; internal set; }
        [Computed]
        [ExposeAlias("TyreCoreTemperatureMin", false)]
        public double TyresTemperatureMin { get; internal set; }
        [Computed]
        [ExposeAlias("TyreWearAvg", false)]
        public double TyresWearAvg { get; internal set; }
        [Computed]
        [ExposeAlias("TyreWearMax", false)]
        public double TyresWearMax { get; internal set; }
        [Computed]
        [ExposeAlias("TyreWearMin", false)]
        public double TyresWearMin { get; internal set; }

        [ExposeAlias("TyreCoreTemperature1", false)]
        public double TyreTemperatureFrontLeft { get; internal set; }
        [ExposeAlias("TyreCoreTemperature2", false)]
        public double TyreTemperatureFrontRight { get; internal set; }
        [ExposeAlias("TyreCoreTemperature3", false)]
        public double TyreTemperatureRearLeft { get; internal set; }
        [ExposeAlias("TyreCoreTemperature4", false)]
        public double TyreTemperatureRearRight { get; internal set; }

        /// <summary>
        /// Twelve surface temperatures, three per tyre, with no aliases, unlike the four core
        /// temperatures above.
        /// </summary>
        public double TyreTemperatureFrontLeftInner { get; internal set; }
        public double TyreTemperatureFrontLeftMiddle { get; internal set; }
        public double TyreTemperatureFrontLeftOuter { get; internal set; }
        public double TyreTemperatureFrontRightInner { get; internal set; }
        public double TyreTemperatureFrontRightMiddle { get; internal set; }
        public double TyreTemperatureFrontRightOuter { get; internal set; }
        public double TyreTemperatureRearLeftInner { get; internal set; }
        public double TyreTemperatureRearLeftMiddle { get; internal set; }
        public double TyreTemperatureRearLeftOuter { get; internal set; }
        public double TyreTemperatureRearRightInner { get; internal set; }
        public double TyreTemperatureRearRightMiddle { get; internal set; }
        public double TyreTemperatureRearRightOuter { get; internal set; }
        [ExposeAlias("TyreWear1", false)]
        public double TyreWearFrontLeft { get; internal set; }
        [ExposeAlias("TyreWear2", false)]
        public double TyreWearFrontRight { get; internal set; }
        [ExposeAlias("TyreWear3", false)]
        public double TyreWearRearLeft { get; internal set; }
        [ExposeAlias("TyreWear4", false)]
        public double TyreWearRearRight { get; internal set; }

        /// <summary>
        /// A separate per-corner wear value for the last lap, kept apart from the current TyreWear
        /// properties.
        /// </summary>
        public double LastLapTyreWearFrontLeft { get; internal set; }
        public double LastLapTyreWearFrontRight { get; internal set; }
        public double LastLapTyreWearRearLeft { get; internal set; }
        public double LastLapTyreWearRearRight { get; internal set; }



        public double WaterTemperature { get; internal set; }
        public String TyrePressureUnit { get; internal set; }

        /// <summary>
        /// Nullable, so a sector not yet timed reads null rather than a zero TimeSpan.
        /// </summary>
        public TimeSpan? Sector1Time { get; internal set; }
        public TimeSpan? Sector2Time { get; internal set; }

        /// <summary>
        /// Last-lap sector times are Computed and nullable, and so are the best-lap and best-time
        /// sets below.
        /// </summary>
        [Computed]
        public TimeSpan? Sector1LastLapTime { get; internal set; }

        [Computed]
        public TimeSpan? Sector2LastLapTime { get; internal set; }

        [Computed]
        public TimeSpan? Sector3LastLapTime { get; internal set; }

        [Computed]
        public TimeSpan? Sector1BestLapTime { get; internal set; }

        [Computed]
        public TimeSpan? Sector2BestLapTime { get; internal set; }

        [Computed]
        public TimeSpan? Sector3BestLapTime { get; internal set; }

        [Computed]
        public TimeSpan? Sector1BestTime { get; internal set; }

        [Computed]
        public TimeSpan? Sector2BestTime { get; internal set; }

        [Computed]
        public TimeSpan? Sector3BestTime { get; internal set; }

        /// <summary>
        /// Held as plain Computed properties, so they stay 0 until set even when the opponent lists
        /// hold entries.
        /// </summary>
        [Computed]
        public int OpponentsCount { get; internal set; }

        [Computed]
        public int PlayerClassOpponentsCount { get; internal set; }


        /// <summary>
        /// These CarSettings values are separate from MaxRpm and MaxFuel; no code in this class
        /// copies between them.
        /// </summary>
        public double CarSettings_MaxRPM { get; internal set; }
        public double CarSettings_MaxFUEL { get; internal set; }
        public double CarSettings_RedLineRPM { get; internal set; }

        /// <summary>
        /// Kept only for existing users and hidden from exposed properties; new code should not
        /// rely on it.
        /// </summary>
        [Obsolete()]
        [Hidden]
        public double CarSettings_MinimumShownRPM { get; internal set; }
        /// <summary>
        /// Shift light, redline and gear settings for the car. Nothing in this class relates them
        /// to Rpms.
        /// </summary>
        public double CarSettings_CurrentDisplayedRPMPercent { get; internal set; }
        public double CarSettings_RPMRedLineReached { get; internal set; }
        public double CarSettings_RedLineDisplayedPercent { get; internal set; }
        public double CarSettings_RPMShiftLight1 { get; internal set; }
        public double CarSettings_RPMShiftLight2 { get; internal set; }
        public double CarSettings_RPMRedLineSetting { get; internal set; }
        public int CarSettings_RPMRedLinePerGearOverride { get; internal set; }
        public int CarSettings_MaxGears { get; internal set; }

        /// <summary>
        /// Time of the packet this snapshot was built from.
        /// </summary>
        public DateTime PacketTime { get; internal set; }

        //Computed stuff not from telemetry
        [Computed]
        public double MaxSpeedKmh { get; internal set; }
        /// <summary>
        /// MaxSpeedKmh, MaxSpeedMph and MaxSpeedLocal are separate Computed properties; no
        /// conversion between them happens here.
        /// </summary>
        [Computed]
        public double MaxSpeedMph { get; internal set; }
        [Computed]
        public double MaxSpeedLocal { get; internal set; }

        /// <summary>
        /// Both split deltas are nullable, so null means no delta, as opposed to a delta of zero.
        /// </summary>
        public double? SelfsplitDelta { get; internal set; }
        public double? BestSplitDelta { get; internal set; }
        [Hidden]
        public Opponent BestLapOpponent { get; internal set; }
        public double TrackLength { get; internal set; }

        [Hidden]
        public double ReportedTrackLength { get; internal set; }
        /// <summary>
        /// Set from LocalFuelUnit's enum name by the bool constructor, otherwise null.
        /// </summary>
        public string FuelUnit { get; internal set; }
        public double OrientationPitch { get; internal set; }
        public double OrientationYaw { get; internal set; }
        public double OrientationRoll { get; internal set; }
        /// <summary>
        /// Nullable, unlike the orientation values above, so consumers must handle null.
        /// </summary>
        public double? AccelerationSway { get; internal set; }
        public double? AccelerationSurge { get; internal set; }
        public double? AccelerationHeave { get; internal set; }
        public double GlobalAccelerationG { get; internal set; }
        public double ERSMax { get; internal set; }
        public double ERSStored { get; internal set; }
        public double ERSPercent { get; internal set; }
        [DoNotExpose]
        public Boolean IsLapValid { get; internal set; }
        [DoNotExpose]
        public double? EstimatedFuelRemaingLaps { get; internal set; }
        /// <summary>
        /// Each odometer comes in a raw and a local-unit property, and the two are set
        /// independently.
        /// </summary>
        public double SessionOdo { get; internal set; }
        public double SessionOdoLocalUnit { get; internal set; }
        public double StintOdo { get; internal set; }
        public double StintOdoLocalUnit { get; internal set; }

        /// <summary>
        /// Three consumption figures, one per unit system, held side by side.
        /// </summary>
        public double InstantConsumption_L100KM { get; internal set; }
        public double InstantConsumption_MPG_UK { get; internal set; }
        public double InstantConsumption_MPG_US { get; internal set; }
        public int TurnIndicatorLeft { get; internal set; }
        public int TurnIndicatorRight { get; internal set; }
        public string PlayerName { get; internal set; }
        /// <summary>
        /// A plain bool flag beside the int fields that follow.
        /// </summary>
        public bool Spectating { get; internal set; }
        /// <summary>
        /// Fuel alert settings; FuelAlertFuelRemainingLaps below carries DoNotExpose, unlike the
        /// others.
        /// </summary>
        public Int32 CarSettings_FuelAlertActive { get; internal set; }
        public Int32 CarSettings_FuelAlertEnabled { get; internal set; }
        public double CarSettings_FuelAlertLaps { get; internal set; }
        [DoNotExpose]
        public double CarSettings_FuelAlertFuelRemainingLaps { get; internal set; }
        [DoNotExpose]
        public double Redline { get; internal set; }
        public int EngineMap { get; internal set; }
        /// <summary>
        /// Spotter sides pair an int indicator with a distance and an angle value.
        /// </summary>
        public int SpotterCarLeft { get; internal set; }
        public double SpotterCarLeftDistance { get; internal set; }
        public int SpotterCarRight { get; internal set; }
        public double SpotterCarRightDistance { get; internal set; }
        public double SpotterCarLeftAngle { get; internal set; }
        public double SpotterCarRightAngle { get; internal set; }
        [DoNotExpose]
        public double OrientationYawWorld { get; internal set; }
        public double TrackPositionPercent { get; internal set; }
        public int EngineIgnitionOn { get; internal set; }
        public int EngineStarted { get; internal set; }
        [DoNotExpose]
        public List<LapHistoryEntry> SessionLapHistory { get; internal set; }
        [DoNotExpose]
        public ReadOnlyCollection<SectorHistoryEntry> SectorDetails { get; internal set; }

        public double CarSettings_CurrentGearRedLineRPM { get; internal set; }

        /// <summary>
        /// Marked both Hidden and Computed.
        /// </summary>
        [Hidden]
        [Computed]
        public double DraftEstimate { get; internal set; }
    }

}
