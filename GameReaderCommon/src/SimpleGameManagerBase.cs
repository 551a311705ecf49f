using System;

namespace GameReaderCommon
{
    /// <summary>
    /// Base for readers of games that give only part of the data: every value that
    /// GameManagerBase asks for has a default here (nothing, zero or "N" for the gear) marked
    /// NotAvailable, so a reader overrides only what its game provides. What each game must still
    /// say for itself stays abstract: its raw data and state (running, in race, paused, in menus),
    /// its orientation, PreParseData, GetDataSample and Exit.
    /// </summary>
    public abstract class SimpleGameManagerBase<rawDataType, readerType> : GameManagerBase<rawDataType, readerType>
        where readerType : IDisposable
        where rawDataType : new()
    {
        /// <summary>
        /// A zero TimeSpan is also a possible real time, so the NotAvailable mark, not the value,
        /// says the game gives none.
        /// </summary>
        [NotAvailable]
        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpan.Zero;
        }

        [NotAvailable]
        protected override TimeSpan GD_CurrentLapTime()
        {
            return TimeSpan.Zero;
        }

        [NotAvailable]
        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpan.Zero;
        }

        [NotAvailable]
        protected override TimeSpan GD_SessionTimeLeft()
        {
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Nullable members default to null rather than zero, so no value is given at all.
        /// </summary>
        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return null;
        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time()
        {
            return null;
        }

        /// <summary>
        /// Values a game can really report as 0 default to 0; the mark is what tells them apart.
        /// </summary>
        [NotAvailable]
        protected override double GD_AirTemperature()
        {
            return 0;
        }

        /// <summary>
        /// GT7LatestManager overrides pedals, fuel, rpm, speed, turbo and the four overall tyre
        /// temperatures, leaving the rest at these defaults.
        /// </summary>
        [NotAvailable]
        protected override double GD_Brake()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_BrakeTemperatureRearRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_CarDamage1()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_CarDamage2()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_CarDamage3()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_CarDamage4()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_CarDamage5()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_Clutch()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_EngineTorque()
        {
            return 0;
        }

        /// <summary>
        /// Fuel and MaxFuel default separately; overriding one leaves the other at 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_Fuel()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_MaxFuel()
        {
            return 0;
        }

        /// <summary>
        /// Overriding Rpms without MaxRpm leaves the maximum at 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_MaxRpm()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_OilPressure()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_OilTemperature()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_RoadTemperature()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_Rpms()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_SpeedKmh()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_Throttle()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TrackLength()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TrackPositionPercent()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_Turbo()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreDirtRearRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyrePressureFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyrePressureFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyrePressureRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyrePressureRearRight()
        {
            return 0;
        }

        /// <summary>
        /// Each corner has an overall temperature and inner, middle and outer ones; overriding only
        /// the overall one leaves the three zones at 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightInner()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreWearFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreWearFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreWearRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreWearRearRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_WaterTemperature()
        {
            return 0;
        }

        [NotAvailable]
        protected override double? GD_BrakeBias()
        {
            return null;
        }

        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest()
        {
            return null;
        }

        [NotAvailable]
        protected override double? GD_DeltaToSessionBest()
        {
            return null;
        }

        [NotAvailable]
        protected override double[] GD_CarCoordinates()
        {
            return null;
        }

        [NotAvailable]
        protected override int GD_ABSActive()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_ABSLevel()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_CompletedLaps()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_CurrentSectorIndex()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_DRSAvailable()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_DRSEnabled()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Black()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Blue()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Checkered()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Green()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_White()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Yellow()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_IsInPit()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_IsInPitLane()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_MaxGears()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_PitLimiterOn()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Position()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_TCActive()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_TCLevel()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_TotalLaps()
        {
            return 0;
        }

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        /// <summary>
        /// Text values default to null, except the gear.
        /// </summary>
        [NotAvailable]
        protected override string GD_CarModel()
        {
            return null;
        }

        [NotAvailable]
        protected override string GD_Gear()
        {
            // The one text default that is not null: it reads "N".
            return "N";
        }

        [NotAvailable]
        protected override string GD_SessionTypeName()
        {
            return null;
        }

        [NotAvailable]
        protected override string GD_TrackConfig()
        {
            return null;
        }

        [NotAvailable]
        protected override string GD_TrackName()
        {
            return null;
        }

        [NotAvailable]
        public override int GD_TurnIndicatorLeft()
        {
            return 0;
        }

        [NotAvailable]
        public override int GD_TurnIndicatorRight()
        {
            return 0;
        }
    }
}
