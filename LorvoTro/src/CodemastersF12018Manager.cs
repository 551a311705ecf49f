/*
 * Adapts the game's UDP telemetry to the dashboard's generic getter interface. The base class is
 * bound to the telemetry reader and its container type. GetNewReader builds a reader for a port,
 * and GetNewRawData wraps the reader's LatestData in a fresh container. Most GD_ getters then read
 * the player's sub-records under NewData.Raw, converting units or remapping wheel indices where
 * needed. Getters marked NotAvailable mostly return constants, and GD_Opponents builds one entry
 * per filled participant slot. Exit disposes the reader held in datareader.
 */
using LorvoTro.F12018;
using LorvoTro.F12018.Packets;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static LorvoTro.F12018.F12018TelemetryReader;

namespace LorvoTro
{
    /// <summary>
    /// The base class is closed over F12018TelemetryContainerEx and F12018TelemetryReader, so every
    /// NewData.Raw access below reads that container's fields and datareader is that reader type.
    /// IUDPGame is what requires GetNewReader.
    /// </summary>
    [GameInstallManager(typeof(CodemastersF12018InstallManager))]
    public class CodemastersF12018Manager : GameManagerBase<F12018TelemetryContainerEx, F12018TelemetryReader>, IUDPGame
    {
        /// <summary>
        /// The return type is nullable, so this getter reports null rather than false.
        /// </summary>
        [NotAvailable]
        public override bool? GD_PushToPassActive()
        {
            return null;
        }
        /// <summary>
        /// Handbrake is reported as a constant 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return 0;
        }
        /// <summary>
        /// The gear count is passed through unchanged from the player's car status record.
        /// </summary>
        protected override int GD_MaxGears()
        {
            return NewData.Raw.PlayerCarStatusData.m_maxGears;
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

        /// <summary>
        /// The constructor does no setup and creates no reader; GetNewReader builds one when given
        /// a port.
        /// </summary>
        public CodemastersF12018Manager()
        {
            
        }
        /// <summary>
        /// Each call constructs a new reader for the given port and returns it typed only as
        /// IDisposable.
        /// </summary>
        public IDisposable GetNewReader(int port)
        {
            return new F12018TelemetryReader(port);
        }


        /// <summary>
        /// The null-conditional call means Exit does nothing when no reader was ever assigned to
        /// datareader.
        /// </summary>
        public override void Exit()
        {
            datareader?.Dispose();
        }

        /// <summary>
        /// The engine map value is the fuel mix byte from the player's car status, passed through
        /// unchanged.
        /// </summary>
        protected override int? GD_EngineMap()
        {
            return NewData.Raw.PlayerCarStatusData.m_fuelMix;
        }

        /// <summary>
        /// Menu and race detection return fixed values. Game state therefore comes only from
        /// IsGameRunning, IsGamePaused and IsSpectating, which do read data.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return false;
        }

        /// <summary>
        /// Creates an empty container and passes it to SharedMemoryHelper.FillSharedMemory through
        /// an object variable, because that helper takes its argument by ref as object. The local
        /// sample is what gets returned.
        /// </summary>
        public override F12018TelemetryContainerEx GetDataSample()
        {
            var sample = new F12018TelemetryContainerEx();
            object boxedSample = sample;
            SharedMemoryHelper.FillSharedMemory(ref boxedSample);
            return sample;
        }

        /// <summary>
        /// Returns true regardless of session data, so it does not vary with the session type or
        /// the pause state.
        /// </summary>
        public override bool IsGameInRace()
        {
            return true;
        }

        protected override bool IsGamePaused()
        {
            // Reads the session packet's Value directly, so it depends on a session packet having
            // been received.
            return datareader.LatestData.PacketSessionData.Value.m_gamePaused > 0;
        }

        /// <summary>
        /// The running state comes from the reader's own IsRunning flag, not from any packet field.
        /// </summary>
        protected override bool IsGameRunning()
        {
            return datareader.IsRunning;
        }

        /// <summary>
        /// Any nonzero spectating byte counts as spectating, so 1 and 2 both give true.
        /// </summary>
        public override bool IsSpectating()
        {
            return NewData.Raw.PacketSessionData.m_isSpectating > 0;
        }

        /// <summary>
        /// Uses the container's cmWorldSpeed components, not the player motion velocity that feeds
        /// LocalVelocity in GD_FeedbackData.
        /// </summary>
        protected override double? GD_GroundSpeedKmH()
        {
            // The magnitude of the world speed vector is scaled by 3.6, so 10 m/s becomes 36 km/h.
            return FeedbackData.ToSpeed(NewData.Raw.cmWorldSpeedX, NewData.Raw.cmWorldSpeedY, NewData.Raw.cmWorldSpeedZ) * 3.6; // kmh
        }

        /// <summary>
        /// Builds the motion-feedback block. Suspension velocity and wheel speed come from the
        /// CMPacket raw object, while wheel slip and local velocity come from the motion packet in
        /// NewData.Raw.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            // Feedback values are only computed once a previous sample exists while the game runs;
            // otherwise every channel stays at its default and only DefaultMaxSpeed is set.
            var hasExtradata1OnPreviousIndexTicks = data.GameRunning && data.GameOldData != null;

            // DefaultMaxSpeed is set before the branch, so it is present on both return paths,
            // including the one where no channel is filled.
            var res = new FeedbackData {DefaultMaxSpeed = 150};


            if (hasExtradata1OnPreviousIndexTicks)
            {
                // The cast uses as, so the code below assumes GetRawDataObject returns a CMPacket;
                // any other type would give null here.
                var rawDataObject = data.NewData.GetRawDataObject() as CMPacket;

                // The array is built in FL, FR, RL, RR order to match the index layout of the res
                // arrays, so the loop copies by the same index with no remap.
                var sSuspensionVelocitys = new[]
                    {
                        rawDataObject.sSuspensionVelocityFrontLeft,
                        rawDataObject.sSuspensionVelocityFrontRight,
                        rawDataObject.sSuspensionVelocityRearLeft,
                        rawDataObject.sSuspensionVelocityRearRight
                    };
                for (var i = 0; i < 4; i++)
                {
                    // SuspensionVelocity is the speed divided by 2000, so 1000 becomes 0.5;
                    // SuspensionVelocityMs keeps the raw value unchanged.
                    res.SuspensionVelocity[i] = sSuspensionVelocitys[i] / 2000.0;
                    res.SuspensionVelocityMs[i] = sSuspensionVelocitys[i];
                }

                for (int wheel = 0; wheel < 4; wheel++)
                {
                    // Motion wheel arrays are in rear-left, rear-right, front-left, front-right
                    // order, so (wheel + 2) % 4 maps the dashboard's FL,FR,RL,RR index 0..3 onto
                    // motion indices 2,3,0,1.
                    res.WheelSlip[wheel] = NewData.Raw.PacketMotionData.m_wheelSlip[((wheel + 2) % 4)];
                }
                // Uses the same FL, FR, RL, RR order as the suspension array, so unlike wheel
                // slip, no index rotation is needed here.
                var wheelspeeds = new[]
                    {
                        rawDataObject.sWheelSpeedFrontLeft,
                        rawDataObject.sWheelSpeedFrontRight,
                        rawDataObject.sWheelSpeedRearLeft,
                        rawDataObject.sWheelSpeedRearRight,
                    };
                for (int i = 0; i < 4; i++)
                {
                    // Wheel speeds are scaled by 3.6 from m/s to km/h, so 50 m/s becomes 180 km/h.
                    res.WheelSpeed[i] = wheelspeeds[i] * 3.6; // Km/h
                }
                // Projects the world velocity onto the car's forward and right direction vectors
                // so the local velocity follows the car's heading.
                res.LocalVelocity = CarMotionDataHelper.GetLocalVelocityFromCarMotionData(NewData.Raw.PlayerMotionData.m_worldVelocityX, NewData.Raw.PlayerMotionData.m_worldVelocityY, NewData.Raw.PlayerMotionData.m_worldVelocityZ, NewData.Raw.PlayerMotionData.m_worldForwardDirX, NewData.Raw.PlayerMotionData.m_worldForwardDirY, NewData.Raw.PlayerMotionData.m_worldForwardDirZ, NewData.Raw.PlayerMotionData.m_worldRightDirX, NewData.Raw.PlayerMotionData.m_worldRightDirY, NewData.Raw.PlayerMotionData.m_worldRightDirZ);
            }

            // When the guard was false, res carries only DefaultMaxSpeed and default-valued
            // channels.
            return res;
        }

        /// <summary>
        /// The contextual argument is never read, so the same capability set is returned in every
        /// case. The true flags match channels filled by GD_FeedbackData, the orientation and
        /// acceleration getters, ground speed and the track getters. GearGrinding, WheelsRumble and
        /// WheelsRPS are declared unsupported.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {

            return new FeedbackCapabilities
            {
                //true if supported
                Brake = true,
                Gear = true,
                GearGrinding = false,
                RPM = true,
                WheelsRumble = false,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSlip = true,
                WheelsSpeed = true,
                WheelsRPS = false,
                Yaw = true,
                Pitch = true,
                Roll = true,
                Sway = true,
                Surge = true,
                Heave = true,
                GroundSpeed = true,
                LocalVelocity = true,
                HasTrackLength = true,
                HasTrackProgression = true,
            };
        }
        /// <summary>
        /// Yaw calibration is switched on, so the yaw returned by GD_OrientationYaw is subject to
        /// the base class's calibration.
        /// </summary>
        public override bool UseYawCalibration()
        {
            return true;
        }

        /// <summary>
        /// Pitch is converted from radians to degrees with its sign kept, so 0.1 rad becomes about
        /// 5.73 degrees.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_pitch);
        }

        protected override double GD_OrientationRoll()
        {
            // Roll and yaw have their signs flipped after conversion to degrees, while pitch is
            // passed through with its sign unchanged.
            return -GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_roll);
        }

        /// <summary>
        /// Yaw gets the same negation as roll, so +0.5 rad is reported as about -28.65 degrees.
        /// </summary>
        protected override double GD_OrientationYaw()
        {
            return -GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_yaw);
        }

        protected override double? GD_AccelerationSway()
        {
            // G-forces are multiplied by standard gravity 9.80665 to give m/s², so 1.5 g becomes
            // about 14.71 m/s².
            return NewData.Raw.PlayerMotionData.m_gForceLateral * 9.80665;
        }

        /// <summary>
        /// Heave uses the same g-to-m/s² scale as sway with the sign kept, so 1 g becomes 9.80665
        /// m/s².
        /// </summary>
        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.PlayerMotionData.m_gForceVertical * 9.80665;
        }

        protected override double? GD_AccelerationSurge()
        {
            // Surge is negated, so longitudinal g read from the game arrives with the opposite
            // sign.
            return -NewData.Raw.PlayerMotionData.m_gForceLongitudinal * 9.80665;
        }

        /// <summary>
        /// No work is done before the getters run, so each getter reads NewData exactly as
        /// GetNewRawData built it.
        /// </summary>
        protected override void PreParseData()
        {
        }
        /// <summary>
        /// DRS availability comes from the car status record and DRS enabled from the telemetry
        /// record. Both collapse any positive byte to 1, so a value of 2 still reports 1.
        /// </summary>
        protected override int GD_DRSAvailable()
        {
            return NewData.Raw.PlayerCarStatusData.m_drsAllowed > 0 ? 1 : 0;
        }

        protected override int GD_DRSEnabled()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_drs > 0 ? 1 : 0;
        }

        /// <summary>
        /// The track length in meters from the session packet also divides the lap distance in
        /// GD_TrackPositionPercent and in each opponent's TrackPositionPercent.
        /// </summary>
        protected override double GD_TrackLength()
        {
            return NewData.Raw.PacketSessionData.m_trackLength;
        }

        protected override double GD_TrackPositionPercent()
        {
            // Yields the lap fraction from meters over meters, so 2500 of 5000 gives 0.5; a track
            // length of zero gives an infinite or NaN result.
            return NewData.Raw.PlayerLapData.m_lapDistance / NewData.Raw.PacketSessionData.m_trackLength; // meters / meters
        }

        protected override TimeSpan? GD_Sector1Time()
        {
            // A zero or negative sector time is treated as not yet set and returns null.
            if (NewData.Raw.PlayerLapData.m_sector1Time > 0)
                return TimeSpan.FromSeconds(NewData.Raw.PlayerLapData.m_sector1Time);
            return null;
        }

        protected override TimeSpan? GD_Sector2Time()
        {
            // Sector 2 is given as the time elapsed from lap start, the sum of both sectors, and
            // only when both are positive; for example 30 s plus 28 s gives 58 s.
            if (NewData.Raw.PlayerLapData.m_sector2Time > 0 && NewData.Raw.PlayerLapData.m_sector1Time > 0)
                return TimeSpan.FromSeconds(NewData.Raw.PlayerLapData.m_sector1Time + NewData.Raw.PlayerLapData.m_sector2Time);
            return null;
        }

        /// <summary>
        /// ABS activity is reported as a constant 0; GD_ABSLevel below only tells whether the ABS
        /// assist is switched on.
        /// </summary>
        [NotAvailable]
        protected override int GD_ABSActive()
        {
            return 0;
        }

        /// <summary>
        /// Any positive ABS setting is reported as level 1, so the level is only ever 0 or 1.
        /// </summary>
        protected override int GD_ABSLevel()
        {
            return NewData.Raw.PlayerCarStatusData.m_antiLockBrakes > 0 ? 1 : 0;
        }

        [NotAvailable]
        protected override double GD_AirTemperature()
        {
            return NewData.Raw.PacketSessionData.m_airTemperature;
        }

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return null;
        }

        /// <summary>
        /// Uses TimeSpan.FromSeconds directly rather than the TimeSpanFromSeconds helper used for
        /// the current and last lap. A best lap of 0 s therefore becomes TimeSpan.Zero, for example
        /// 85.5 gives 1:25.5.
        /// </summary>
        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpan.FromSeconds(NewData.Raw.PlayerLapData.m_bestLapTime);
        }
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            // Per-wheel telemetry arrays use RL, RR, FL, FR order, so front-left is index 2; the
            // brake, pressure and wear readers below use the same mapping.
            return NewData.Raw.PlayerCarTelemetryData.m_tyresInnerTemperature[2];
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            // Only one surface temperature per tyre is available, so the middle and outer readings
            // repeat the surface value rather than the inner one.
            return GD_TyreTemperatureFrontLeft();
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return GD_TyreTemperatureFrontLeft();
        }
        /// <summary>
        /// Front-right is index 3 under the RL, RR, FL, FR layout.
        /// </summary>
        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_tyresInnerTemperature[3];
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
        /// <summary>
        /// Rear-left is index 0 under the same layout.
        /// </summary>
        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_tyresInnerTemperature[0];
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

        /// <summary>
        /// Rear-right is index 1 under the same layout.
        /// </summary>
        protected override double GD_TyreTemperatureRearRightInner()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_tyresInnerTemperature[1];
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

        /// <summary>
        /// The brake value is passed through unscaled, unlike GD_Clutch, which multiplies by 100.
        /// </summary>
        protected override double GD_Brake()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_brake;
        }

        /// <summary>
        /// Brake bias is read from the player's car setup record rather than from car status.
        /// </summary>
        protected override double? GD_BrakeBias()
        {
            return NewData.Raw.PlayerCarSetup.m_brakeBias;
        }

        protected override double GD_ERSMax()
        {
            // A fixed ERS capacity in joules, since the stored energy has no maximum in the
            // packet.
            return 4000000; // J
        }

        /// <summary>
        /// The stored energy is in joules and is read against the fixed GD_ERSMax. For example,
        /// 2000000 J stored shows as half of the 4000000 J capacity.
        /// </summary>
        protected override double GD_ERSStored()
        {
            return NewData.Raw.PlayerCarStatusData.m_ersStoreEnergy; // J
        }

        /// <summary>
        /// Brake temperatures use the same RL, RR, FL, FR indexing as the tyre arrays, so
        /// front-left is index 2.
        /// </summary>
        protected override double GD_BrakeTemperatureFrontLeft()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_brakesTemperature[2];
        }

        protected override double GD_BrakeTemperatureFrontRight()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_brakesTemperature[3];
        }

        protected override double GD_BrakeTemperatureRearLeft()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_brakesTemperature[0];
        }

        protected override double GD_BrakeTemperatureRearRight()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_brakesTemperature[1];
        }

        /// <summary>
        /// Tyre pressures follow the same index mapping: front-left 2, front-right 3, rear-left 0,
        /// rear-right 1.
        /// </summary>
        protected override double GD_TyrePressureFrontLeft()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_tyresPressure[2];
        }

        protected override double GD_TyrePressureFrontRight()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_tyresPressure[3];
        }

        protected override double GD_TyrePressureRearLeft()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_tyresPressure[0];
        }

        protected override double GD_TyrePressureRearRight()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_tyresPressure[1];
        }

        /// <summary>
        /// Returns a new array in X, Y, Z order from the player motion record; opponents'
        /// Coordinates use the same layout.
        /// </summary>
        protected override double[] GD_CarCoordinates()
        {
            return new double[] { NewData.Raw.PlayerMotionData.m_worldPositionX, NewData.Raw.PlayerMotionData.m_worldPositionY, NewData.Raw.PlayerMotionData.m_worldPositionZ };
        }

        /// <summary>
        /// All five damage channels report a constant 0.
        /// </summary>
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
        /// The car model is the team name looked up by team id, the same lookup each opponent's
        /// CarName uses.
        /// </summary>
        protected override string GD_CarModel()
        {
            return F12018Strings.GetTeamName(NewData.Raw.PlayerParticipantData.m_teamId);
        }

        /// <summary>
        /// The clutch is multiplied by 100, unlike throttle and brake, so a raw 1 becomes 100 and
        /// 0.25 becomes 25.
        /// </summary>
        protected override double GD_Clutch()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_clutch * 100;
        }

        protected override int GD_CompletedLaps()
        {
            // The current lap number starts at 1, so completed laps are one less; lap 1 gives 0.
            return NewData.Raw.PlayerLapData.m_currentLapNum - 1;
        }

        /// <summary>
        /// Goes through the TimeSpanFromSeconds helper imported statically from
        /// F12018TelemetryReader, as GD_LastLapTime does.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.PlayerLapData.m_currentLapTime);
        }

        protected override int GD_CurrentSectorIndex()
        {
            // The game's sector index starts at 0 and the dashboard's starts at 1.
            return NewData.Raw.PlayerLapData.m_sector + 1;
        }

        /// <summary>
        /// Both lap deltas are reported as null.
        /// </summary>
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
        protected override double GD_OilPressure()
        {
            return 0;
        }

        /// <summary>
        /// The oil temperature getter returns the engine temperature field.
        /// </summary>
        protected override double GD_OilTemperature()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_engineTemperature;
        }

        /// <summary>
        /// Water temperature, engine torque and the black flag are reported as constant 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_WaterTemperature()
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

        protected override int GD_Flag_Blue()
        {
            // Only the single exact flag code is matched, so each flag getter returns 1 for just
            // one value.
            return NewData.Raw.PlayerCarStatusData.m_vehicleFiaFlags == 2 ? 1 : 0; // 2, blue
        }

        /// <summary>
        /// Flag code 1 alone gives green, so a yellow code of 3 reports green 0.
        /// </summary>
        protected override int GD_Flag_Green()
        {
            return NewData.Raw.PlayerCarStatusData.m_vehicleFiaFlags == 1 ? 1 : 0; // 1, green
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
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

        protected override int GD_Flag_Yellow()
        {
            return NewData.Raw.PlayerCarStatusData.m_vehicleFiaFlags == 3 ? 1 : 0; // 3, yellow
        }

        /// <summary>
        /// The fuel in the tank pairs with GD_MaxFuel's fuel capacity, so 50 of 100 reads as half
        /// full.
        /// </summary>
        protected override double GD_Fuel()
        {
            return NewData.Raw.PlayerCarStatusData.m_fuelInTank;
        }

        protected override double GD_Throttle()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_throttle;
        }

        /// <summary>
        /// Gear text comes from datareader.GetGear, so how each gear number becomes a string is
        /// decided by the reader, not here.
        /// </summary>
        protected override string GD_Gear()
        {
            return datareader.GetGear(NewData.Raw.PlayerCarTelemetryData.m_gear, true);
        }

        /// <summary>
        /// Any positive pit status counts as in the pit, so status 1 and status 2 both give 1 for
        /// the player.
        /// </summary>
        protected override int GD_IsInPit()
        {
            return NewData.Raw.PlayerLapData.m_pitStatus > 0 ? 1 : 0;
        }

        /// <summary>
        /// Any nonzero pit status counts for both pit and pit lane here; opponents split status 1
        /// from higher values below.
        /// </summary>
        protected override int GD_IsInPitLane()
        {
            return NewData.Raw.PlayerLapData.m_pitStatus > 0 ? 1 : 0;
        }

        /// <summary>
        /// Uses the same TimeSpanFromSeconds helper as the current lap time.
        /// </summary>
        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.PlayerLapData.m_lastLapTime);
        }

        protected override double GD_MaxFuel()
        {
            return NewData.Raw.PlayerCarStatusData.m_fuelCapacity;
        }

        protected override double GD_MaxRpm()
        {
            // Negative values are clamped to zero.
            return Math.Max(0, (int)NewData.Raw.PlayerCarStatusData.m_maxRPM);
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }

        /// <summary>
        /// Any positive limiter status counts as on.
        /// </summary>
        protected override int GD_PitLimiterOn()
        {
            return NewData.Raw.PlayerCarStatusData.m_pitLimiterStatus > 0 ? 1 : 0;
        }

        /// <summary>
        /// The race position is passed through unchanged from the player's lap record.
        /// </summary>
        protected override int GD_Position()
        {
            return NewData.Raw.PlayerLapData.m_carPosition;
        }

        protected override double GD_RoadTemperature()
        {
            return NewData.Raw.PacketSessionData.m_trackTemperature;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_engineRPM;
        }

        /// <summary>
        /// Seconds left are converted directly, so 90 becomes 1:30.
        /// </summary>
        protected override TimeSpan GD_SessionTimeLeft()
        {
            return TimeSpan.FromSeconds(NewData.Raw.PacketSessionData.m_sessionTimeLeft);
        }

        /// <summary>
        /// The session byte is compared against each GameSessionType value cast to byte. Both the
        /// explicit unknown type and any unmatched byte give "unknown".
        /// </summary>
        protected override string GD_SessionTypeName()
        {
            switch (NewData.Raw.PacketSessionData.m_sessionType)
            {
                case (byte)GameSessionType.m_type_unknown: return "unknown";
                case (byte)GameSessionType.m_type_practice1: return "Practice 1";
                case (byte)GameSessionType.m_type_practice2: return "Practice 2";
                case (byte)GameSessionType.m_type_practice3: return "Practice 3";
                case (byte)GameSessionType.m_type_shortPractice: return "Short Practice";
                case (byte)GameSessionType.m_type_qualifying1: return "Qualifying 1";
                case (byte)GameSessionType.m_type_qualifying2: return "Qualifying 2";
                case (byte)GameSessionType.m_type_qualifying3: return "Qualifying 3";
                case (byte)GameSessionType.m_type_shortQualifying: return "Short Qualifying";
                case (byte)GameSessionType.m_type_osq: return "OSQ";
                case (byte)GameSessionType.m_type_race: return "Race";
                case (byte)GameSessionType.m_type_race2: return "Race 2";
                case (byte)GameSessionType.m_type_timetrial: return "Time Trial";
                default: return "unknown";
            }
        }

        /// <summary>
        /// Speed is taken as already in km/h with no conversion, unlike ground speed and wheel
        /// speeds, which multiply m/s by 3.6.
        /// </summary>
        protected override double GD_SpeedKmh()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_speed;
        }

        /// <summary>
        /// Any positive traction control setting marks TC active, while GD_TCLevel returns the raw
        /// setting. For example, 2 gives active 1 and level 2.
        /// </summary>
        protected override int GD_TCActive()
        {
            return NewData.Raw.PlayerCarStatusData.m_tractionControl > 0 ? 1 : 0;
        }

        protected override int GD_TCLevel()
        {
            return NewData.Raw.PlayerCarStatusData.m_tractionControl;
        }

        /// <summary>
        /// The total lap count is passed through from the session packet.
        /// </summary>
        protected override int GD_TotalLaps()
        {
            return NewData.Raw.PacketSessionData.m_totalLaps;
        }

        [NotAvailable]
        protected override string GD_TrackConfig()
        {
            return null;
        }

        /// <summary>
        /// The track name is a lookup by track id; GD_TrackConfig above always returns null, so no
        /// layout name is given.
        /// </summary>
        protected override string GD_TrackName()
        {
            return F12018Strings.GetTrackName(NewData.Raw.PacketSessionData.m_trackId);
        }

        [NotAvailable]
        protected override double GD_Turbo()
        {
            return 0;
        }
        /// <summary>
        /// These surface temperatures also serve the Middle and Outer tyre getters, which call back
        /// into these four methods.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeft()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_tyresSurfaceTemperature[2];
        }
        protected override double GD_TyreTemperatureFrontRight()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_tyresSurfaceTemperature[3];
        }
        protected override double GD_TyreTemperatureRearLeft()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_tyresSurfaceTemperature[0];
        }
        protected override double GD_TyreTemperatureRearRight()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_tyresSurfaceTemperature[1];
        }

        /// <summary>
        /// All four tyre dirt channels report a constant 0.
        /// </summary>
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

        protected override double GD_TyreWearFrontLeft()
        {
            // Wear from the game is subtracted from 100, so 30 wear reports 70 remaining.
            return 100 - NewData.Raw.PlayerCarStatusData.m_tyresWear[2];
        }

        /// <summary>
        /// Front-right wear uses index 3, rear-left index 0 and rear-right index 1, each subtracted
        /// from 100.
        /// </summary>
        protected override double GD_TyreWearFrontRight()
        {
            return 100 - NewData.Raw.PlayerCarStatusData.m_tyresWear[3];
        }

        protected override double GD_TyreWearRearLeft()
        {
            return 100 - NewData.Raw.PlayerCarStatusData.m_tyresWear[0];
        }

        protected override double GD_TyreWearRearRight()
        {
            return 100 - NewData.Raw.PlayerCarStatusData.m_tyresWear[1];
        }

        /// <summary>
        /// Each call wraps the reader's current LatestData in a new container, which becomes the
        /// NewData.Raw that the getters read.
        /// </summary>
        protected override F12018TelemetryContainerEx GetNewRawData()
        {
            return new F12018TelemetryContainerEx(datareader.LatestData);
        }
        /// <summary>
        /// For example, chars 'A', 'B', '\0', 'x' give "AB"; a buffer with no NUL is returned
        /// whole.
        /// </summary>
        public string GetName(char[] data)
        {
            // Each char is cut to one byte before UTF-8 decoding, and the text is truncated at the
            // first NUL; a null array gives null.
            return data == null ? null : (Encoding.UTF8.GetString(data.Select(i => (byte)i).ToArray()) ?? "")
                .Split((char)0)[0];
        }

        /// <summary>
        /// DriverNameFromId holds the plain looked-up driver name, without the numeric suffix that
        /// Name may carry for repeated driver ids.
        /// </summary>
        public class F12018Opponent : Opponent
        {
            public string DriverNameFromId { get; set; }
        }
        /// <summary>
        /// Walks the participant slots and reads the same index i from the car status, lap,
        /// telemetry and motion arrays, so those arrays must be at least as long as the
        /// participants array. The player's own car is included and flagged through IsPlayer.
        /// </summary>
        protected override List<Opponent> GD_Opponents()
        {
            var ops = new List<Opponent>();
            for (var i = 0; i < NewData.Raw.PacketParticipantsData.m_participants.Length; i++)
            {
                var carStatusData = NewData.Raw.PacketCarStatusData.m_carStatusData[i];
                var lapData = NewData.Raw.PacketLapData.m_lapData[i];
                var carTelemetry = NewData.Raw.PacketCarTelemetryData.m_carTelemetryData[i];
                var carMotion = NewData.Raw.PacketMotionData.m_carMotionData[i];
                var participantData = NewData.Raw.PacketParticipantsData.m_participants[i];
                // A slot with race number 0 is treated as an empty participant and skipped.
                if (participantData.m_raceNumber == 0)
                    continue;

                // Counts earlier slots with the same driver id, giving a 1-based occurrence so
                // duplicate names become "Name 2", "Name 3".
                var driverCount = NewData.Raw.PacketParticipantsData.m_participants.Take(i).Count(j => j.m_driverId == participantData.m_driverId) + 1;

                // A car at the exact world origin is treated as having no position yet and is
                // skipped.
                if (carMotion.m_worldPositionX == 0 && carMotion.m_worldPositionY == 0 && carMotion.m_worldPositionZ == 0)
                    continue;
                // IsPlayer compares the slot index with the player index in the lap packet header.
                // Pit status 1 means in the pit and values above 1 mean in the pit lane, unlike
                // the player getters. One compound code per car feeds both front and rear, and the
                // classic-era flag selects the mapping in ToCompound and ToCompoundName.
                ops.Add(
                    new F12018Opponent
                    {
                        CarName = F12018Strings.GetTeamName(participantData.m_teamId),
                        BestLapTime = TimeSpanFromSeconds(lapData.m_bestLapTime),
                        LastLapTime = TimeSpanFromSeconds(lapData.m_lastLapTime),
                        Coordinates = new double[] { carMotion.m_worldPositionX, carMotion.m_worldPositionY, carMotion.m_worldPositionZ },
                        Position = lapData.m_carPosition,
                        IsPlayer = (i == NewData.Raw.PacketLapData.m_header.m_playerCarIndex),
                        Name = F12018Strings.GetDriverName(participantData.m_driverId) + (driverCount > 1 ? $" {driverCount}" : ""),
                        DriverNameFromId = F12018Strings.GetDriverName(participantData.m_driverId),
                        IsCarInPit = lapData.m_pitStatus == 1,
                        IsCarInPitLane = lapData.m_pitStatus > 1,
                        CurrentLap = lapData.m_currentLapNum,
                        TrackPositionPercent = lapData.m_lapDistance / GD_TrackLength(), // meters / meters
                        Speed = carTelemetry.m_speed,
                        CarClass = null,
                        CarNumber = participantData.m_raceNumber.ToString(),
                        FrontTyreCompoundGameCode = ToCompoundName(carStatusData.m_tyreCompound, NewData.Raw.PacketSessionData.m_era == (byte)Era.classic),
                        RearTyreCompoundGameCode = ToCompoundName(carStatusData.m_tyreCompound, NewData.Raw.PacketSessionData.m_era == (byte)Era.classic),
                        FrontTyreCompound = ToCompound(carStatusData.m_tyreCompound, NewData.Raw.PacketSessionData.m_era == (byte)Era.classic),
                        RearTyreCompound = ToCompound(carStatusData.m_tyreCompound, NewData.Raw.PacketSessionData.m_era == (byte)Era.classic),
                        CurrentSector = lapData.m_sector + 1
                    }
                    );
            }

            // The list is empty when every slot had race number 0 or sat at the world origin.
            return ops;
        }


        /// <summary>
        /// Modern codes map to short letters; in the classic era codes 0 through 6 are dry "D" and
        /// 7 and 8 are wet "W"; any other code gives null.
        /// </summary>
        private string ToCompound(int m_tyreCompound, bool classic)
        {
            // The classic flag picks the table. In the modern table, a code outside the nine
            // listed compounds gives null; in the classic table, code 3 gives "D" and code 8 gives
            // "W".
            if (!classic)
            {
                switch (m_tyreCompound)
                {
                    case ((int)TyreCompoundModern.F1_Modern_HyperSoft_Green): return "HS";
                    case ((int)TyreCompoundModern.F1_Modern_UltraSoft_Purple): return "US";
                    case ((int)TyreCompoundModern.F1_Modern_SuperSoft_Red): return "SS";
                    case ((int)TyreCompoundModern.F1_Modern_Soft_Yellow): return "S";
                    case ((int)TyreCompoundModern.F1_Modern_Medium_White): return "M";
                    case ((int)TyreCompoundModern.F1_Modern_Hard_Blue): return "H";
                    case ((int)TyreCompoundModern.F1_Modern_SuperHard_Orange): return "SH";
                    case ((int)TyreCompoundModern.F1_Modern_Intermediate_Green): return "I";
                    case ((int)TyreCompoundModern.F1_Modern_Wet_Blue): return "W";
                    default: return null;
                }
            }
            else
            {
                switch (m_tyreCompound)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                        return "D";
                    case 7:
                    case 8:
                        return "W";
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Same code mapping as ToCompound but returns readable names; unknown codes give null.
        /// </summary>
        private string ToCompoundName(int m_tyreCompound, bool classic)
        {
            // Uses the same branch structure as ToCompound, so a code that gives "SS" there gives
            // "super soft" here, and codes that give null there give null here.
            if (!classic)
            {
                switch (m_tyreCompound)
                {
                    case ((int)TyreCompoundModern.F1_Modern_HyperSoft_Green): return "hyper soft";
                    case ((int)TyreCompoundModern.F1_Modern_UltraSoft_Purple): return "ultra soft";
                    case ((int)TyreCompoundModern.F1_Modern_SuperSoft_Red): return "super soft";
                    case ((int)TyreCompoundModern.F1_Modern_Soft_Yellow): return "soft";
                    case ((int)TyreCompoundModern.F1_Modern_Medium_White): return "medium";
                    case ((int)TyreCompoundModern.F1_Modern_Hard_Blue): return "hard";
                    case ((int)TyreCompoundModern.F1_Modern_SuperHard_Orange): return "super hard";
                    case ((int)TyreCompoundModern.F1_Modern_Intermediate_Green): return "inter";
                    case ((int)TyreCompoundModern.F1_Modern_Wet_Blue): return "wet";
                    default: return null;
                }
            }
            else
            {
                switch (m_tyreCompound)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                        return "dry";
                    case 7:
                    case 8:
                        return "wet";
                    default: return null;
                }
            }
        }

    }
}
