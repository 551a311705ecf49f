/*
 * JSON model of the /Vehicles/Current response and the main source for FernbusManager's getters.
 * It covers speed, RPM, fuel, temperature, driver inputs, indicators, lights, doors, seats, wheels
 * and gearbox.
 */
using System.Collections.Generic;

namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    public class Vehicle
    {
        /// <summary>
        /// When VehicleModel is blank, FernbusManager reports ActorName as the car model.
        /// </summary>
        public string VehicleModel { get; set; }
        public string ActorName { get; set; }
        public string InputIdentifier { get; set; }
        public bool IsPlayerControlled { get; set; }
        public double Speed { get; set; }
        public double Rpm { get; set; }
        public double IdleRpm { get; set; }
        public double MaxRpm { get; set; }
        public double Mass { get; set; }
        public double Steering { get; set; }
        /// <summary>
        /// Throttle and Brake are multiplied by 100 in FernbusManager.
        /// </summary>
        public double Throttle { get; set; }
        public double Brake { get; set; }
        /// <summary>
        /// FixingBrake becomes handbrake 100 or 0.
        /// </summary>
        public bool FixingBrake { get; set; }
        public double Load { get; set; }
        public bool EngineStarted { get; set; }
        public string GearboxType { get; set; }
        public bool LowFuelWarning { get; set; }
        public Location Location { get; set; }
        public Rotation Rotation { get; set; }
        /// <summary>
        /// In the turn indicator getters, the sign of IndicatorState picks the side, and a positive
        /// IndicatorValue means the indicator is on.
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
        /// <summary>
        /// IgnitionEnabled and EngineStarted are reported as 1 or 0.
        /// </summary>
        public bool IgnitionEnabled { get; set; }
        public double EngineTemperature { get; set; }
        public long WiperLevel { get; set; }
        public bool DestinationDisplayActive { get; set; }
        public bool CruiseControlActive { get; set; }
        public double AllowedSpeed { get; set; }
        public bool IsAtStop { get; set; }
        public double DirtIntensity { get; set; }
        public double CurrentFuel { get; set; }
        public double MaxFuel { get; set; }
        public double DisplayFuel { get; set; }
        public Button[] Buttons { get; set; }
        /// <summary>
        /// Suspension feedback is computed only when exactly four wheels are present.
        /// </summary>
        public Wheel[] Wheels { get; set; }
        public Gearbox Gearbox { get; set; }
        public Dictionary<string, string> UMG { get; set; }
        /// <summary>
        /// Lamp values keyed by lamp name.
        /// </summary>
        public Dictionary<string, double> AllLamps { get; set; }
        public Door[] Doors { get; set; }
        public BusLogic BusLogic { get; set; }
    }
}
