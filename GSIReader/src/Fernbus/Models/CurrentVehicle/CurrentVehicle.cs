/*
 * Plain data classes that the local Fernbus API's JSON is deserialized into by property name.
 * Vehicle, World, Player and Mission are the four top-level objects that FernbusHelper fetches;
 * the rest are nested parts such as wheels, gearbox, stops, location and rotation. The types hold
 * no logic. FernbusManager reads mostly Vehicle and its Gearbox, Wheels and Rotation.
 */
using System.Collections.Generic;
using Log = TaltaZa.WoteverLog;

namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    public class Button
    {
        public string BoneName { get; set; }
        public string BoneName2 { get; set; }
        public string Description { get; set; }
        public string Description2 { get; set; }
        public string Type { get; set; }
        public string ClickAction { get; set; }
        public double ValueX { get; set; }
        public double ValueY { get; set; }
    }

    public class Map
    {
        public string MapName { get; set; }
        public string MapDisplayName { get; set; }
        public Size WorldSize { get; set; }
        public double WorldScale { get; set; }
        public double TimeLapse { get; set; }
    }

    public class Mission
    {
        public string MissionClassName { get; set; }
        public Stop CurrentStop { get; set; }
        public long CurrentStopIndex { get; set; }
        public Stop NextStop { get; set; }
        public long NextStopIndex { get; set; }
        public Stop LastStopReached { get; set; }
        public long LastStopReachedIndex { get; set; }
        public bool StartStopReached { get; set; }
        public bool DestinationStopReached { get; set; }
        /// <summary>
        /// Starts as 50 default Stop values, so an instance built without JSON still has a non-null
        /// array; FernbusManager's sample sets it to 10.
        /// </summary>
        public Stop[] Stops { get; set; } = new Stop[50];
        public long PassengersAtCurrentStopCount { get; set; }
        public long CurrentCheckedPassengers { get; set; }
        public bool IsInCheckInMode { get; set; }
        public Statistics Statistics { get; set; }
    }

    public class Statistics
    {
        /// <summary>
        /// Entries are untyped, so they stay in whatever form Json.NET gives them.
        /// </summary>
        public List<object> Elements { get; set; }
    }

    /// <summary>
    /// A struct, so arrays of Stop hold default values rather than nulls.
    /// </summary>
    public struct Stop
    {
        public string StopName { get; set; }
        public string GroupName { get; set; }
        public string ArrivalTime { get; set; }
        public string DepartureTime { get; set; }
        public long BoardingPeopleCount { get; set; }
        public long DeboardingPeopleCount { get; set; }
    }

    public class Player
    {
        public string Mode { get; set; }
        public string CurrentVehicle { get; set; }
        public Location Location { get; set; }
        public Rotation Rotation { get; set; }
    }

    /// <summary>
    /// FernbusManager reads this for speed, rpm, fuel, temperature, pedals, indicators, handbrake
    /// and model name.
    /// </summary>
    public class Vehicle
    {
        public string ActorName { get; set; }
        public string InputIdentifier { get; set; }
        public bool IsPlayerControlled { get; set; }
        public double Speed { get; set; }
        public double Rpm { get; set; }
        public long IdleRpm { get; set; }
        public long MaxRpm { get; set; }
        public long Mass { get; set; }
        public long Steering { get; set; }
        /// <summary>
        /// Throttle is a whole number here, unlike Brake; FernbusManager multiplies both by 100.
        /// </summary>
        public long Throttle { get; set; }
        public double Brake { get; set; }
        /// <summary>
        /// FernbusManager reports this as the handbrake, 100 when true.
        /// </summary>
        public bool FixingBrake { get; set; }
        public double Load { get; set; }
        public bool EngineStarted { get; set; }
        public string GearboxType { get; set; }
        public bool LowFuelWarning { get; set; }
        public Location Location { get; set; }
        public Rotation Rotation { get; set; }
        /// <summary>
        /// Together with IndicatorValue this decides the turn signals: a value above 0 lights the
        /// side given by the sign of the state, and a state of 0 lights both sides.
        /// </summary>
        public long IndicatorState { get; set; }
        public long IndicatorValue { get; set; }
        public bool WarningLights { get; set; }
        public bool IsOffroad { get; set; }
        public bool DaytimeLight { get; set; }
        public bool ParkingLight { get; set; }
        public bool Headlight { get; set; }
        public bool TravellerLight { get; set; }
        public bool FogLight { get; set; }
        public bool RearFogLight { get; set; }
        public bool MainLight { get; set; }
        public bool DashboardLight { get; set; }
        public bool IsRadioPlaying { get; set; }
        public string ActiveRadioChannel { get; set; }
        public long RadioVolume { get; set; }
        public bool PassengerDoorsOpen { get; set; }
        public bool LuggageDoorsOpen { get; set; }
        public long NumSeats { get; set; }
        public long NumOccupiedSeats { get; set; }
        public bool IgnitionEnabled { get; set; }
        public double EngineTemperature { get; set; }
        public long WiperLevel { get; set; }
        public bool DestinationDisplayActive { get; set; }
        public bool CruiseControlActive { get; set; }
        public long AllowedSpeed { get; set; }
        public bool IsAtStop { get; set; }
        public long DirtIntensity { get; set; }
        public double CurrentFuel { get; set; }
        public long MaxFuel { get; set; }
        public double DisplayFuel { get; set; }
        public Button[] Buttons { get; set; }
        /// <summary>
        /// FernbusManager derives suspension velocity only when this array has exactly four
        /// entries.
        /// </summary>
        public Wheel[] Wheels { get; set; }
        public Gearbox Gearbox { get; set; }
    }

    public class Wheel
    {
        /// <summary>
        /// Suspension velocity is CurrentSuspension minus PreviousSuspension for each wheel.
        /// </summary>
        public double CurrentSuspension { get; set; }
        public double PreviousSuspension { get; set; }
        public Location Location { get; set; }
        public Rotation Rotation { get; set; }
        public double SuspensionForce { get; set; }
        public bool OnGround { get; set; }
        public bool HasContraction { get; set; }
    }

    public class Gearbox
    {
        /// <summary>
        /// -1 is shown as R, 0 as N, and other values as the gear number.
        /// </summary>
        public long CurrentGear { get; set; }
        public long TargetGear { get; set; }
        public long GearCount { get; set; }
        public long Clutch { get; set; }
        public string AutomaticMode { get; set; }
    }
   
    /// <summary>
    /// Coordinates that FernbusReader.Distance uses for straight-line distances.
    /// </summary>
    public class Location
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    /// <summary>
    /// FernbusManager negates Roll and Yaw and passes Pitch through.
    /// </summary>
    public class Rotation
    {
        public double Roll { get; set; }
        public double Pitch { get; set; }
        public double Yaw { get; set; }
    }

    public class Size
    {
        public long X { get; set; }
        public long Y { get; set; }
    }

    public class World
    {
        public string LevelName { get; set; }
        public bool IsInMainMenu { get; set; }
        /// <summary>
        /// Kept as text; nothing in this code parses it into a DateTime.
        /// </summary>
        public string DateTime { get; set; }
        public bool NightLightEnabled { get; set; }
        public long TimeFactor { get; set; }
        public double BaseLatitude { get; set; }
        public double BaseLongitude { get; set; }
        public double Temperature { get; set; }
        public long Wetness { get; set; }
        public long RainIntensity { get; set; }
        public long SnowIntensity { get; set; }
        public long SnowPack { get; set; }
        public long CloudIntensity { get; set; }
        public double NebularIntensity { get; set; }
        public long WindIntensity { get; set; }
    }
}
