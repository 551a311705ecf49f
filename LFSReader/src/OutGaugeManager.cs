/*
 * Turns OutGauge UDP telemetry into the shared game-data interface. An OutGaugeDataReader listens
 * on the configured port and keeps the latest packet. GetNewRawData wraps that packet in an
 * OutGaugeEventArgsEx, and the GD_ overrides read NewData.Raw to give scaled values such as
 * percentages, km/h, psi and gear labels. Fields the feed does not carry are flagged NotAvailable,
 * both as assembly attributes and on the overrides, and return fixed defaults. Setting UDPPort
 * replaces the reader but keeps its forward targets, and Exit disposes the current reader.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using sp = GameReaderCommon.StatusDataProperty;
using GameReaderCommon;
using System.Net;
using ACToolsUtilities;
using InSimDotNet;
using InSimDotNet.Out;
using System.Net.Sockets;

[assembly: NotAvailable(typeof(OutGaugeManager<>), "AccelerationSway")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "AccelerationHeave")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "AccelerationSurge")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TrackPositionPercent")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "Handbrake")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "EngineMap")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "Flag_Orange")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "ERSMax")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "ERSStored")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TrackLength")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "OrientationPitch")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "OrientationRoll")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "OrientationYaw")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "AllTimeBest")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "BestLapTime")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "BrakeTemperatureFrontLeft")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "BrakeTemperatureFrontRight")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "BrakeTemperatureRearLeft")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "BrakeTemperatureRearRight")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "CarDamage1")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "CarDamage2")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "CarDamage3")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "CarDamage4")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "CarDamage5")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "CompletedLaps")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "CurrentSectorIndex")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "DeltaToAllTimeBest")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "DeltaToSessionBest")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "DRSAvailable")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "DRSEnabled")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "EngineTorque")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "Flag_Black")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "Flag_Blue")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "Flag_Checkered")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "Flag_White")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "Flag_Yellow")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "Flag_Green")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "Sector1Time")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "Sector2Time")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "LastLapTime")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "MaxRpm")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "MaxTurbo")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "Position")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "RoadTemperature")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "SessionTimeLeft")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "SessionTypeName")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TCLevel")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TotalLaps")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TrackConfig")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TrackName")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreDirtFrontLeft")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreDirtFrontRight")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreDirtRearLeft")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreDirtRearRight")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreTemperatureFrontLeft")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreTemperatureFrontRight")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreTemperatureRearLeft")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreTemperatureRearRight")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyrePressureFrontLeft")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyrePressureFrontRight")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyrePressureRearLeft")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyrePressureRearRight")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreTemperatureFrontLeftInner")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreTemperatureFrontLeftMiddle")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreTemperatureFrontLeftOuter")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreTemperatureFrontRightInner")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreTemperatureFrontRightMiddle")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreTemperatureFrontRightOuter")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreTemperatureRearLeftInner")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreTemperatureRearLeftMiddle")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreTemperatureRearLeftOuter")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreTemperatureRearRightInner")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreTemperatureRearRightMiddle")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreTemperatureRearRightOuter")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreWearFrontLeft")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreWearFrontRight")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreWearRearLeft")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "TyreWearRearRight")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "ABSLevel")]
[assembly: NotAvailable(typeof(OutGaugeManager<>), "AirTemperature")]
namespace LFSReader
{
    /// <summary>
    /// The type parameter T is only passed through to OutGaugeEventArgsEx; nothing in this class
    /// reads it. Every live value comes from the datareader field, which UDPPort's setter creates,
    /// so the port must be set before any method that touches the reader is called.
    /// </summary>
    public class OutGaugeManager<T> : GameManagerBase<OutGaugeEventArgsEx<T>, OutGaugeDataReader>, IUDPGame, IGameManager, ICarManager, IUDPForward
    {
        /// <summary>
        /// Unavailable overrides that return a nullable type give null. The rest give a fixed
        /// value, mostly 0, with the exceptions noted below.
        /// </summary>
        [NotAvailable]
        protected override double? GD_AccelerationSway()
        {
            return null;
        }

        [NotAvailable]
        protected override double? GD_AccelerationHeave()
        {
            return null;
        }

        [NotAvailable]
        protected override double? GD_AccelerationSurge()
        {
            return null;
        }

        /// <summary>
        /// Returns -1 rather than the 0 most other unavailable doubles here give.
        /// </summary>
        [NotAvailable]
        protected override double GD_TrackPositionPercent()
        {
            return -1;
        }

        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return 0;
        }
        
        /// <summary>
        /// Returns 0 but has no NotAvailable attribute, unlike its neighbours.
        /// </summary>
        protected override int GD_MaxGears()
        {
            return 0;
        }

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }

        /// <summary>
        /// Reads ShowLights, not DashLights. SignalAny counts for both sides, so a packet with only
        /// SignalAny set makes this and GD_TurnIndicatorRight both return 1.
        /// </summary>
        public override int GD_TurnIndicatorLeft()
        {
            return NewData.Raw.ShowLights.HasFlag(DashLightFlags.SignalL)
                || NewData.Raw.ShowLights.HasFlag(DashLightFlags.SignalAny) ? 1 : 0;
        }

        /// <summary>
        /// Mirrors GD_TurnIndicatorLeft with SignalR. For example, SignalR alone gives right 1 and
        /// left 0.
        /// </summary>
        public override int GD_TurnIndicatorRight()
        {
            return NewData.Raw.ShowLights.HasFlag(DashLightFlags.SignalR)
                || NewData.Raw.ShowLights.HasFlag(DashLightFlags.SignalAny) ? 1 : 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_ERSMax()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_ERSStored()
        {
            return 0;
        }

        /// <summary>
        /// The state is fixed at false, so this manager never reports being in menus.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return false; // no such an event
        }

        public OutGaugeManager() { }

        [NotAvailable]
        protected override double GD_TrackLength()
        {
            return 0;
        }

        /// <summary>
        /// Brake, Gear, RPM, Speed, YawPitchRoll, Coordinates and AngularVelocity are flagged true.
        /// GearGrinding, wheel RPS, wheel speed, wheel rumble, suspension velocity and wheel slip
        /// are flagged false.
        /// </summary>
        protected override GameReaderCommon.Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new GameReaderCommon.Feedback.FeedbackCapabilities() {
                Brake = true,
                Gear = true,
                GearGrinding = false,
                WheelsRPS = false,
                WheelsSpeed = false,
                RPM = true,
                WheelsRumble = false,
                Speed = true,
                SuspensionVelocity = false,
                WheelsSlip = false,
                YawPitchRoll = true,
                Coordinates = true,
                AngularVelocity = true,
            };
        }

        /// <summary>
        /// Returns a new default FeedbackData with no fields copied from the packet.
        /// </summary>
        protected override GameReaderCommon.Feedback.FeedbackData GD_FeedbackData()
        {
            return new GameReaderCommon.Feedback.FeedbackData();
        }

        [NotAvailable]
        protected override double GD_OrientationPitch()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_OrientationRoll()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_OrientationYaw()
        {
            return 0;
        }

        /// <summary>
        /// The getter dereferences datareader directly, so it needs a reader to exist already,
        /// which means the setter must have run at least once.
        /// </summary>
        public override int UDPPort
        {
            get
            {
                return datareader.Port;
            }
            set
            {
                // The list starts empty so that a first assignment, with no earlier reader, still
                // gives the new reader a non-null ForwardTargets list.
                var forwardTargets = new List<IPEndPoint>();
                if (datareader != null)
                {
                    // The old reader is disposed before the replacement is built on the new port.
                    // Its ForwardTargets list is then read and handed to the new reader, so
                    // forwarding targets survive a port change.
                    datareader.Dispose();
                    forwardTargets = datareader.outGauge.ForwardTargets;
                }
                // Each assignment builds a fresh reader, even if the value equals the current
                // port.
                datareader = new OutGaugeDataReader(value);
                datareader.outGauge.ForwardTargets = forwardTargets;
            }
        }

        /// <summary>
        /// Disposes the current reader. Like the UDPPort getter, this needs the setter to have
        /// created one first.
        /// </summary>
        public override void Exit()
        {
            datareader.Dispose();
        }

        /// <summary>
        /// Returns an empty sample from the parameterless constructor, built from no packet.
        /// </summary>
        public override OutGaugeEventArgsEx<T> GetDataSample()
        {
            return new OutGaugeEventArgsEx<T>();
        }

        /// <summary>
        /// Maps the raw gear index to a label: 0 becomes "R", 1 becomes "N", and any other value is
        /// shifted down by one. For example, 3 gives "2" and 7 gives "6".
        /// </summary>
        public string GetGear(int gear)
        {
            if (gear == 0) return "R";
            else if (gear == 1) return "N";
            else return (gear - 1).ToString();
        }

        /// <summary>
        /// False until a first packet exists. After that it is true if any one of these holds:
        /// engine temperature above 0, speed non-zero, or throttle non-zero. A packet with EngTemp
        /// 0, Speed 0 and Throttle 0 counts as not in race; EngTemp 85 alone counts as in race.
        /// </summary>
        public override bool IsGameInRace()
        {
            return datareader.LatestData != null &&
                (datareader.LatestData.EngTemp > 0 || datareader.LatestData.Speed != 0 || datareader.LatestData.Throttle != 0);
        }

        /// <summary>
        /// Reads DashLights, the same flags field used below for TC and pit speed.
        /// </summary>
        protected override int GD_ABSActive()
        {
            return NewData.Raw.DashLights.HasFlag(DashLightFlags.ABS) ? 1 : 0;
        }

        [NotAvailable]
        protected override int GD_ABSLevel()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_AirTemperature()
        {
            return 0;
        }

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return null;
        }

        [NotAvailable]
        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Scales the raw brake by 100, so 0.35 becomes 35. Clutch and throttle below use the same
        /// factor.
        /// </summary>
        protected override double GD_Brake()
        {
            return NewData.Raw.Brake * 100;
        }

        [NotAvailable]
        protected override double? GD_BrakeBias()
        {
            return null;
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

        /// <summary>
        /// Returns null, with no NotAvailable attribute, so callers get no coordinate array.
        /// </summary>
        protected override double[] GD_CarCoordinates()
        {
            return null;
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

        /// <summary>
        /// The car name is passed straight through from the packet's Car field.
        /// </summary>
        protected override string GD_CarModel()
        {
            return NewData.Raw.Car;
        }

        protected override double GD_Clutch()
        {
            return NewData.Raw.Clutch * 100;
        }

        [NotAvailable]
        protected override int GD_CompletedLaps()
        {
            return 0;
        }

        /// <summary>
        /// The packet's Time value is returned unchanged as the current lap time.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime()
        {
            return NewData.Raw.Time;
        }

        [NotAvailable]
        protected override int GD_CurrentSectorIndex()
        {
            return 0;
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
        protected override double GD_EngineTorque()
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
        protected override int GD_Flag_Green()
        {
            return 0;
        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector1Time()
        {
            return null;
        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time()
        {
            return null;
        }

        /// <summary>
        /// Scaled by 100 to match GD_MaxFuel's fixed 100, so a raw 0.42 reads as 42 out of 100.
        /// </summary>
        protected override double GD_Fuel()
        {
            return NewData.Raw.Fuel * 100; 
        }

        /// <summary>
        /// Delegates to GetGear, so the raw index is offset as shown there before it is exposed.
        /// </summary>
        protected override string GD_Gear()
        {
            return GetGear(NewData.Raw.Gear);
        }

        /// <summary>
        /// GD_IsInPit, GD_IsInPitLane and GD_PitLimiterOn all depend on the single PitSpeed dash
        /// flag, so the three always change together.
        /// </summary>
        protected override int GD_IsInPit()
        {
            return NewData.Raw.DashLights.HasFlag(DashLightFlags.PitSpeed) ? 1 : 0;
        }

        protected override int GD_IsInPitLane()
        {
            return NewData.Raw.DashLights.HasFlag(DashLightFlags.PitSpeed) ? 1 : 0;
        }

        [NotAvailable]
        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Fixed at 100 so that fuel, scaled by 100 in GD_Fuel, reads as a share of a 100-unit
        /// tank.
        /// </summary>
        protected override double GD_MaxFuel()
        {
            return 100;
        }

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

        /// <summary>
        /// The factor 14.5038 converts bar to psi, so 2 bar becomes about 29.01 psi.
        /// </summary>
        protected override double GD_OilPressure()
        {
            return NewData.Raw.OilPressure * 14.5038; // Conversion bar -> psi
        }

        protected override double GD_OilTemperature()
        {
            return NewData.Raw.OilTemp;
        }

        /// <summary>
        /// Reuses GD_IsInPit, so the pit limiter state is the PitSpeed flag.
        /// </summary>
        protected override int GD_PitLimiterOn()
        {
            return GD_IsInPit();
        }

        /// <summary>
        /// Returns 1 rather than 0.
        /// </summary>
        [NotAvailable]
        protected override int GD_Position()
        {
            return 1;
        }

        [NotAvailable]
        protected override double GD_RoadTemperature()
        {
            return 0;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.RPM;
        }

        [NotAvailable]
        protected override TimeSpan GD_SessionTimeLeft()
        {
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Returns an empty string, while GD_TrackConfig and GD_TrackName return null.
        /// </summary>
        [NotAvailable]
        protected override string GD_SessionTypeName()
        {
            return "";
        }

        /// <summary>
        /// The factor 3.6 converts m/s to km/h, so 20 gives 72.
        /// </summary>
        protected override double GD_SpeedKmh()
        {
            return NewData.Raw.Speed * 3.6;
        }

        /// <summary>
        /// The TC flag in DashLights gives 1 when set and 0 otherwise; the level stays unavailable.
        /// </summary>
        protected override int GD_TCActive()
        {
            return NewData.Raw.DashLights.HasFlag(DashLightFlags.TC) ? 1 : 0;
        }

        [NotAvailable]
        protected override int GD_TCLevel()
        {
            return 0;
        }

        protected override double GD_Throttle()
        {
            return NewData.Raw.Throttle * 100;
        }

        [NotAvailable]
        protected override int GD_TotalLaps()
        {
            return 0;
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

        /// <summary>
        /// Turbo is passed through unscaled, unlike the pedal values.
        /// </summary>
        protected override double GD_Turbo()
        {
            return NewData.Raw.Turbo;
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
        protected override double GD_TyreTemperatureFrontLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeft()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRight()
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
        /// Each inner, middle and outer zone returns its whole-tyre temperature override. All zones
        /// therefore read the same as that tyre, which is currently 0, and will follow it if it
        /// changes.
        /// </summary>
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return GD_TyreTemperatureFrontLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return GD_TyreTemperatureFrontLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return GD_TyreTemperatureFrontLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return GD_TyreTemperatureFrontRight();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return GD_TyreTemperatureFrontRight();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return GD_TyreTemperatureFrontRight();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return GD_TyreTemperatureRearLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return GD_TyreTemperatureRearLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return GD_TyreTemperatureRearLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightInner()
        {
            return GD_TyreTemperatureRearRight();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return GD_TyreTemperatureRearRight();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return GD_TyreTemperatureRearRight();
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

        /// <summary>
        /// Carries the NotAvailable attribute but returns the packet's EngTemp, the same field
        /// GD_IsGameInRace tests.
        /// </summary>
        [NotAvailable]
        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.EngTemp;
        }

        /// <summary>
        /// Returns null while the reader has no packet yet. Otherwise each call builds a new
        /// wrapper around the reader's latest packet, so the same packet can be wrapped more than
        /// once.
        /// </summary>
        protected override OutGaugeEventArgsEx<T> GetNewRawData()
        {
            if (datareader.LatestData == null)
                return null;
            return new OutGaugeEventArgsEx<T>(datareader.LatestData);
        }

        /// <summary>
        /// The state is fixed at false, so a pause is never reported.
        /// </summary>
        protected override bool IsGamePaused()
        {
            return false;
        }

        /// <summary>
        /// Running state comes entirely from the reader's IsRunning flag, through CheckGameRunning.
        /// </summary>
        protected override bool IsGameRunning()
        {
            return CheckGameRunning();
        }

        /// <summary>
        /// Empty: this manager has no preparation step before values are read.
        /// </summary>
        protected override void PreParseData()
        {
        }

        private bool CheckGameRunning()
        {
            return datareader.IsRunning;
        }
    }
}
