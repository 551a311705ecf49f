/*
 * Adapts a UDP telemetry stream into the host's game-manager contract. A F12021TelemetryReader
 * held in datareader receives the packets, GetNewRawData wraps its latest data in a container, and
 * each GD_ override reads one field of the player's car, lap, session, motion or damage data from
 * NewData.Raw, converting units where needed. Per-wheel raw arrays are read with index 2 as
 * front-left, 3 as front-right, 0 as rear-left and 1 as rear-right. GD_FeedbackData and
 * GD_Opponents combine several packets per wheel or per car index. Setting UDPPort replaces the
 * reader but keeps its forward targets.
 */
using GameReaderCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using LorvoTro.F12021.Packets;
using LorvoTro.F12021;
using GameReaderCommon.Feedback;
using TaltaZa.Extensions;

namespace LorvoTro
{
    /// <summary>
    /// The GameInstallManager attribute links this manager to CodemastersF12021InstallManager. The
    /// base class is closed over the container and reader types used by NewData and datareader.
    /// </summary>
    [GameInstallManager(typeof(CodemastersF12021InstallManager))]
    public class CodemastersF12021Manager : GameManagerBase<F12021TelemetryContainerEx, F12021TelemetryReader>, IUDPGame, IUDPForward
    {
        /// <summary>
        /// Flagged NotAvailable and returns null, so no push-to-pass state is reported.
        /// </summary>
        [NotAvailable]
        public override bool? GD_PushToPassActive()
        {
            return null;
        }

        /// <summary>
        /// Flagged NotAvailable; the handbrake always reads 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return 0;
        }

        protected override int GD_MaxGears()
        {
            // Read from the player's car status packet rather than derived from observed gears.
            return NewData.Raw.PlayerCarStatusData.m_maxGears;
        }

        /// <summary>
        /// Turn indicators are flagged NotAvailable and both always return 0.
        /// </summary>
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

        public override bool IsSpectating()
        {
            // Any nonzero value of the session packet's spectating byte counts as spectating.
            return NewData.Raw.PacketSessionData.m_isSpectating > 0;
        }

        /// <summary>
        /// Mapping for sessions whose formula byte is not 2. Each entry is a comma-separated
        /// triple: a visual tyre compound code followed by two labels. ToCompoundName and
        /// ToCompound choose between this mapping and F2_19Compounds.
        /// </summary>
        CompoundMapping F1Compounds = CompoundMapping.ToCompoundMapper(
          "16,soft,s",
          "17,medium,m",
          "18,hard,h",
          "7,inter,i",
          "8,wet,w");

        /// <summary>
        /// Mapping used by ToCompoundName and ToCompound only when the session formula byte equals
        /// 2, in the same triple format as F1Compounds.
        /// </summary>
        CompoundMapping F2_19Compounds = CompoundMapping.ToCompoundMapper(
            "15,wet,w",
			"19,super soft,ss",
		    "20,soft,s",
		    "21,medium,m",
		    "22,hard,h");


        public CodemastersF12021Manager() : base() { }

        /// <summary>
        /// The player's fuel mix value is reported as the engine map.
        /// </summary>
        protected override int? GD_EngineMap()
        {
            return NewData.Raw.PlayerCarStatusData.m_fuelMix;
        }

        /// <summary>
        /// The getter reads the current reader's port.
        /// </summary>
        public override int UDPPort {
            get {
                return datareader.port;
            }
            // The setter replaces the reader instead of rebinding it. The old reader is disposed
            // and its UDPForwardTargets list is handed to the new one, so forwarding survives a
            // port change. When no reader exists yet, the new reader starts with an empty forward
            // list.
            set {
                List<IPEndPoint> forwards = new List<IPEndPoint>();
                if (datareader != null)
                {
                    datareader.Dispose();
                    forwards = datareader.UDPForwardTargets;
                }
                datareader = new F12021TelemetryReader(value) { UDPForwardTargets = forwards };
            }
        }
        /// <summary>
        /// Builds a reader on the given port without storing it in datareader. The caller owns the
        /// returned object and is responsible for disposing it.
        /// </summary>
        public IDisposable GetNewReader(int port)
        {
            return new F12021TelemetryReader(port);
        }

        public override void Exit()
        {
            // The null-conditional call lets Exit run even if no port was ever set and no reader
            // exists.
            datareader?.Dispose();
        }

        /// <summary>
        /// Always false, so menus are never reported; pause detection relies on IsGamePaused
        /// instead.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return false;
        }

        /// <summary>
        /// Builds a sample container that SharedMemoryHelper.FillSharedMemory populates. The helper
        /// takes an object by ref, so the container is passed through a local typed as object, and
        /// the same instance is returned.
        /// </summary>
        public override F12021TelemetryContainerEx GetDataSample()
        {
            var packet = new F12021TelemetryContainerEx();
            object packetObj = packet;
            SharedMemoryHelper.FillSharedMemory(ref packetObj);
            return packet;
        }

        /// <summary>
        /// Always true; the manager never distinguishes in-race from other states.
        /// </summary>
        public override bool IsGameInRace()
        {
            return true;
        }

        public override List<string> GetGameReportedPressedButtons()
        {
            // The reader's last button status is decoded against the Buttons enum into a list of
            // button names.
            return FI20XXCommon.GetGameReportedPressedButtons<Buttons>(this.datareader.GetLastButtonStatus());
        }

        protected override bool IsGamePaused()
        {
            // The game counts as paused once no data has arrived for more than half a second. For
            // example, if the last packet came 0.6 s ago, it is paused; if 0.4 s ago, it is not.
            return (DateTime.Now - datareader.LastDataReceived).TotalSeconds > 0.5;
        }

        protected override bool IsGameRunning()
        {
            // Running state comes directly from the reader.
            return datareader.IsRunning;
        }

        protected override double? GD_GroundSpeedKmH()
        {
            // The three world-speed components of the raw packet are combined by
            // FeedbackData.ToSpeed. The result is treated as metres per second and multiplied by
            // 3.6, so 50 becomes 180 km/h.
            return FeedbackData.ToSpeed(
                (double)NewData.Raw.cmWorldSpeedX,
                (double)NewData.Raw.cmWorldSpeedY,
                (double)NewData.Raw.cmWorldSpeedZ) * 3.6;
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // Feedback is filled only while the game runs and a previous sample exists. Otherwise
            // only DefaultMaxSpeed is set on the returned object.
            var hasData = data.GameRunning && data.GameOldData != null;

            var feedbackData = new FeedbackData() { DefaultMaxSpeed = 150 };

            if (hasData)
            {
                // The raw object is read as a CMPacket for the suspension and wheel-speed fields,
                // which are listed front-left, front-right, rear-left, rear-right.
                var newPacket = data.NewData.GetRawDataObject() as CMPacket;
                var sVArray = new double[]{newPacket.sSuspensionVelocityFrontLeft,
                    newPacket.sSuspensionVelocityFrontRight,
                    newPacket.sSuspensionVelocityRearLeft,
                    newPacket.sSuspensionVelocityRearRight };
                for (int i = 0; i < 4; ++i)
                {
                    // SuspensionVelocity holds the raw value divided by 2000, so 1000 becomes 0.5,
                    // while SuspensionVelocityMs keeps the raw value.
                    feedbackData.SuspensionVelocity[i] = sVArray[i]/2000;
                    feedbackData.SuspensionVelocityMs[i] = sVArray[i];
                }
                // (i+2)%4 maps output index 0,1,2,3 to raw index 2,3,0,1. The raw front-left value
                // at index 2 therefore lands in slot 0, matching the front-left-first order of the
                // CMPacket arrays above.
                for (int i = 0; i < 4; ++i)
                    feedbackData.WheelSlip[i] = NewData.Raw.PacketMotionData.m_wheelSlip[(i+2)%4];

                for (int i = 0; i < 4; ++i)
                {
                    // Surface codes 7 and 4 set WheelInGrassOrGravel, and code 1 sets
                    // WheelsOnKerbs. WheelRumble is 1 for any of the three codes and 0 otherwise.
                    // Each test reads the same reordered raw index as the wheel-slip loop.
                    feedbackData.WheelInGrassOrGravel[i] = 
                        NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 7 ||
                        NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 4;
                    feedbackData.WheelRumble[i] =
                        (NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 7 ||
                        NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 4 ||
                        NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 1) ? 1 : 0;
                    feedbackData.WheelsOnKerbs[i] = 
                        NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 1;
                }

                // wheelspeed is already ms
                var wheelSpeedArray = new float[] {newPacket.sWheelSpeedFrontLeft, newPacket.sWheelSpeedFrontRight,
                    newPacket.sWheelSpeedRearLeft,
                    newPacket.sWheelSpeedRearRight };

                // Wheel speeds are multiplied by 3.6, so 20 becomes 72.
                for (int i = 0; i < 4; ++i)
                    feedbackData.WheelSpeed[i] = wheelSpeedArray[i] * 3.6;

                // convert world motion data to vehicle motion data (forward, side, up)
                feedbackData.LocalVelocity = CarMotionDataHelper.GetLocalVelocityFromCarMotionData(NewData.Raw.PlayerMotionData.m_worldVelocityX,
                    NewData.Raw.PlayerMotionData.m_worldVelocityY,
                    NewData.Raw.PlayerMotionData.m_worldVelocityZ,
                    NewData.Raw.PlayerMotionData.m_worldForwardDirX,
                    NewData.Raw.PlayerMotionData.m_worldForwardDirY,
                    NewData.Raw.PlayerMotionData.m_worldForwardDirZ,
                    NewData.Raw.PlayerMotionData.m_worldRightDirX,
                    NewData.Raw.PlayerMotionData.m_worldRightDirY,
                    NewData.Raw.PlayerMotionData.m_worldRightDirZ
                    );
            }

            return feedbackData;
        }

        /// <summary>
        /// The same capability set is returned whatever the contextual argument. GearGrinding and
        /// WheelsRPS are the two features declared unsupported.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                GearGrinding = false,
                RPM = true,
                WheelsRumble = true,
                WheelsOnKerbs = true,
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
        /// Yaw calibration is requested; it pairs with the offset yaw from GD_OrientationYaw.
        /// </summary>
        public override bool UseYawCalibration()
        {
            return true;
        }

        protected override double GD_OrientationPitch()
        {
            // Pitch is converted from radians to degrees and negated, so a raw 0.1 rad gives about
            // -5.73 degrees.
            return -GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_pitch);
        }

        protected override double GD_OrientationRoll()
        {
            // Roll is converted to degrees without a sign change.
            return GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_roll);
        }

        protected override double GD_OrientationYaw()
        {
            // Yaw is negated and shifted by -90 degrees. A raw yaw of 0 gives -90, and a raw yaw
            // of π/2 gives -180.
            return -GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_yaw) - 90;
        }

        protected override double? GD_AccelerationSway()
        {
            // G-force is converted to m/s² using 9.80665, so 1.5 g becomes about 14.71.
            return (NewData.Raw.PlayerMotionData.m_gForceLateral * 9.80665);
        }

        protected override double? GD_AccelerationHeave()
        {
            // Vertical g-force uses the same conversion, with no sign change.
            return (NewData.Raw.PlayerMotionData.m_gForceVertical * 9.80665);
        }

        protected override double? GD_AccelerationSurge()
        {
            // Longitudinal g-force is negated before conversion, so a raw -1 g becomes +9.80665.
            return (-NewData.Raw.PlayerMotionData.m_gForceLongitudinal * 9.80665);
        }

        protected override double GD_TrackPositionPercent()
        {
            // Lap distance is divided by track length to give a lap fraction, so 2500 m on a 5000
            // m track gives 0.5.
            return (NewData.Raw.PlayerLapData.m_lapDistance / NewData.Raw.PacketSessionData.m_trackLength);
        }

        /// <summary>
        /// No pre-parse work is done; every value is read on demand from NewData.Raw.
        /// </summary>
        protected override void PreParseData()
        {

        }

        protected override int GD_DRSAvailable()
        {
            // Any nonzero DRS-allowed value is reported as 1.
            return NewData.Raw.PlayerCarStatusData.m_drsAllowed > 0 ? 1 : 0;
        }

        protected override int GD_DRSEnabled()
        {
            // Any nonzero DRS telemetry value is reported as 1.
            return NewData.Raw.PlayerCarTelemetryData.m_drs > 0 ? 1 : 0;
        }

        protected override double GD_TrackLength()
        {
            return NewData.Raw.PacketSessionData.m_trackLength;
        }

        protected override double? GD_EstimatedFuelRemaingLaps()
        {
            // Outside a 99-lap total, subtracts the laps already driven, including the fraction of
            // the current lap. Example: 10 fuel laps, 4 completed, 2500 m into a 5000 m track
            // gives 10 - (4 + 0.5) = 5.5. The Max calls keep a negative lap distance or a zero
            // track length from skewing or dividing by zero.
            return NewData.Raw.PlayerCarStatusData.m_fuelRemainingLaps + (GD_TotalLaps() == 99 ? 0 :
                -(GD_CompletedLaps()+
                Math.Max(0, NewData.Raw.PlayerLapData.m_lapDistance)/ Math.Max(1, (int)NewData.Raw.PacketSessionData.m_trackLength)));
        }

        protected override TimeSpan? GD_Sector1Time()
        {
            // Milliseconds are converted to seconds as a double, so 31500 ms becomes 31.5 s.
            return TimeSpan.FromSeconds(NewData.Raw.PlayerLapData.m_sector1TimeInMS/1000d);
        }

        protected override TimeSpan? GD_Sector2Time()
        {
            // Sector 2 is reported as the cumulative time to the end of sector 2. For example,
            // 30000 ms plus 32000 ms gives 62 s. The result is null until the sector 2 time is
            // positive.
            if (NewData.Raw.PlayerLapData.m_sector2TimeInMS > 0)
                return TimeSpan.FromSeconds(NewData.Raw.PlayerLapData.m_sector1TimeInMS/1000d + NewData.Raw.PlayerLapData.m_sector2TimeInMS/1000d);
            else
                return null;
        }

        /// <summary>
        /// ABS activity is flagged NotAvailable and always returns 0.
        /// </summary>
        [NotAvailable]
        protected override int GD_ABSActive()
        {
            return 0;
        }

        protected override int GD_ABSLevel()
        {
            // ABS is reported only as on (1) or off (0), not as a graded level.
            return NewData.Raw.PlayerCarStatusData.m_antiLockBrakes > 0 ? 1 : 0;
        }

        [NotAvailable]
        protected override double GD_AirTemperature()
        {
            return NewData.Raw.PacketSessionData.m_airTemperature;
        }

        /// <summary>
        /// Flagged NotAvailable and returns null; there is no all-time best source.
        /// </summary>
        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return null;
        }

        protected override TimeSpan GD_BestLapTime()
        {
            // The player index comes from the car setup packet's header. GetBestLapTimeMS returns
            // 0 when no usable history exists, which yields a zero TimeSpan.
            var bestLap = GetBestLapTimeMS(NewData.Raw.PacketCarSetupData.m_header.m_playerCarIndex);
            return TimeSpan.FromMilliseconds(bestLap);
        }

        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            // Inner tyre temperatures use the same corner indexes as the other per-wheel arrays,
            // with index 2 as front-left.
            return NewData.Raw.PlayerCarTelemetryData.m_tyresInnerTemperature[2];
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            // No middle or outer readings exist, so both fall back to the front-left surface
            // temperature from GD_TyreTemperatureFrontLeft.
            return GD_TyreTemperatureFrontLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return GD_TyreTemperatureFrontLeft();
        }

        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_tyresInnerTemperature[3];
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            // Falls back to the front-right surface temperature.
            return GD_TyreTemperatureFrontRight();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return GD_TyreTemperatureFrontRight();
        }

        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_tyresInnerTemperature[0];
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            // Falls back to the rear-left surface temperature.
            return GD_TyreTemperatureRearLeft();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return GD_TyreTemperatureRearLeft();
        }

        protected override double GD_TyreTemperatureRearRightInner()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_tyresInnerTemperature[1];
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            // Falls back to the rear-right surface temperature.
            return GD_TyreTemperatureRearRight();
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return GD_TyreTemperatureRearRight();
        }

        protected override double GD_Brake()
        {
            // Brake input is multiplied by 100, so 0.25 becomes 25.
            return NewData.Raw.PlayerCarTelemetryData.m_brake * 100;
        }

        protected override double? GD_BrakeBias()
        {
            // Brake bias is read from the player's car setup rather than from telemetry.
            return NewData.Raw.PlayerCarSetup.m_brakeBias;
        }

        protected override double GD_ERSMax()
        {
            // A fixed constant, not read from telemetry, against which the stored energy from
            // GD_ERSStored is reported.
            return 4000000;
        }

        protected override double GD_ERSStored()
        {
            return NewData.Raw.PlayerCarStatusData.m_ersStoreEnergy;
        }

        protected override double GD_BrakeTemperatureFrontLeft()
        {
            // Brake temperatures follow the same corner indexing as the tyre arrays, with 2 as
            // front-left and 0 as rear-left.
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

        protected override double GD_TyrePressureFrontLeft()
        {
            // Tyre pressures follow the same corner indexing as the tyre arrays.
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

        protected override double[] GD_CarCoordinates()
        {
            // Coordinates are given as world X, Y and Z in the player's motion data order.
            return new double[]
            {
                NewData.Raw.PlayerMotionData.m_worldPositionX,
                NewData.Raw.PlayerMotionData.m_worldPositionY,
                NewData.Raw.PlayerMotionData.m_worldPositionZ,
            };
        }

        /// <summary>
        /// The five damage channels are flagged NotAvailable and all return 0.
        /// </summary>
        [NotAvailable]
        protected override double GD_CarDamage1()
        {
            return 0d;
        }

        [NotAvailable]
        protected override double GD_CarDamage2()
        {
            return 0d;
        }

        [NotAvailable]
        protected override double GD_CarDamage3()
        {
            return 0d;
        }

        [NotAvailable]
        protected override double GD_CarDamage4()
        {
            return 0d;
        }

        [NotAvailable]
        protected override double GD_CarDamage5()
        {
            return 0d;
        }

        protected override string GD_CarModel()
        {
            // The team name for the player's team id is reported as the car model.
            return F12021Strings.GetTeamName(NewData.Raw.PlayerParticipantData.m_teamId);
        }

        protected override double GD_Clutch()
        {
            return (NewData.Raw.PlayerCarTelemetryData.m_clutch) * 100;
        }

        protected override int GD_CompletedLaps()
        {
            // The current lap number minus one gives completed laps, so during lap 1 the result is
            // 0.
            return NewData.Raw.PlayerLapData.m_currentLapNum - 1;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            // Converted through the base class helper TimeSpanFromMilliseconds.
            return TimeSpanFromMilliseconds(
                NewData.Raw.PlayerLapData.m_currentLapTimeInMS);
        }

        protected override int GD_CurrentSectorIndex()
        {
            // The raw sector index is zero-based, so 0 becomes sector 1.
            return NewData.Raw.PlayerLapData.m_sector + 1;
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
        protected override double GD_OilPressure()
        {
            return 0d;
        }

        protected override double GD_OilTemperature()
        {
            // The engine temperature is reported in the oil temperature slot.
            return NewData.Raw.PlayerCarTelemetryData.m_engineTemperature;
        }

        [NotAvailable]
        protected override double GD_WaterTemperature()
        {
            return 0d;
        }

        [NotAvailable]
        protected override double GD_EngineTorque()
        {
            return 0d;
        }

        [NotAvailable]
        protected override int GD_Flag_Black()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }

        protected override int GD_Flag_Blue()
        {
            // A flag value of 2 is blue, 1 is green and 3 is yellow. Any other value leaves all
            // three at 0.
            return NewData.Raw.PlayerCarStatusData.m_vehicleFiaFlags == 2 ? 1 : 0;
        }

        protected override int GD_Flag_Green()
        {
            return NewData.Raw.PlayerCarStatusData.m_vehicleFiaFlags == 1 ? 1 : 0;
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
            return NewData.Raw.PlayerCarStatusData.m_vehicleFiaFlags == 3 ? 1 : 0;
        }

        protected override double GD_Fuel()
        {
            return NewData.Raw.PlayerCarStatusData.m_fuelInTank;
        }

        protected override double GD_Throttle()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_throttle * 100;
        }

        protected override string GD_Gear()
        {
            // The reader turns the raw gear number into a display string; the second argument is
            // passed as true.
            return datareader.GetGear(NewData.Raw.PlayerCarTelemetryData.m_gear, true);
        }

        protected override int GD_IsInPit()
        {
            // Any nonzero pit status counts as in pit; GD_IsInPitLane applies the same test.
            return NewData.Raw.PlayerLapData.m_pitStatus > 0 ? 1 : 0;
        }

        protected override int GD_IsInPitLane()
        {
            return NewData.Raw.PlayerLapData.m_pitStatus > 0 ? 1 : 0;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromMilliseconds(
                NewData.Raw.PlayerLapData.m_lastLapTimeInMS);
        }

        protected override double GD_MaxFuel()
        {
            return NewData.Raw.PlayerCarStatusData.m_fuelCapacity;
        }

        protected override double GD_MaxRpm()
        {
            // Max RPM is cast to int and clamped so that it is never below 0.
            return Math.Max(0, (int)NewData.Raw.PlayerCarStatusData.m_maxRPM);
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0d;
        }

        protected override int GD_PitLimiterOn()
        {
            return NewData.Raw.PlayerCarStatusData.m_pitLimiterStatus > 0 ? 1 : 0;
        }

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

        protected override TimeSpan GD_SessionTimeLeft()
        {
            // Session time left is read in seconds.
            return TimeSpan.FromSeconds(NewData.Raw.PacketSessionData.m_sessionTimeLeft);
        }

        protected override string GD_SessionTypeName()
        {
            // Session type codes 1 through 13 map to names. Code 0 and any code outside that range
            // return "unknown".
            switch(NewData.Raw.PacketSessionData.m_sessionType)
            {
                case 0: return "unknown";
                case 1: return "Practice 1";
                case 2: return "Practice 2";
                case 3: return "Practice 3";
                case 4: return "Short Practice";
                case 5: return "Qualifying 1";
                case 6: return "Qualifying 2";
                case 7: return "Qualifying 3";
                case 8: return "Short Qualifying";
                case 9: return "OSQ";
                case 10: return "Race";
                case 11: return "Race 2";
                case 12: return "Race 3";
                case 13: return "Time Trial";
                default: return "unknown";
            }
        }

        protected override double GD_SpeedKmh()
        {
            // The telemetry speed is returned without conversion, as km/h.
            return NewData.Raw.PlayerCarTelemetryData.m_speed;
        }

        protected override int GD_TCActive()
        {
            return NewData.Raw.PlayerCarStatusData.m_tractionControl > 0 ? 1 : 0;
        }

        protected override int GD_TCLevel()
        {
            // The raw traction control setting is the level; GD_TCActive reports 1 for any nonzero
            // value.
            return NewData.Raw.PlayerCarStatusData.m_tractionControl;
        }

        protected override int GD_TotalLaps()
        {
            return NewData.Raw.PacketSessionData.m_totalLaps;
        }

        [NotAvailable]
        protected override string GD_TrackConfig()
        {
            return null;
        }

        protected override string GD_TrackName()
        {
            // The track id is translated to a name through F12021Strings.
            return F12021Strings.GetTrackName(NewData.Raw.PacketSessionData.m_trackId);
        }

        [NotAvailable]
        protected override double GD_Turbo()
        {
            return 0d;
        }

        protected override double GD_TyreTemperatureFrontLeft()
        {
            // Surface temperature per corner; the Middle and Outer overrides fall back to these.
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
            // Wear is subtracted from 100, so 12 wear becomes 88 remaining. The same corner
            // indexing as the tyre arrays applies.
            return 100 - NewData.Raw.PlayerCarDamageData.m_tyresWear[2];
        }

        protected override double GD_TyreWearFrontRight()
        {
            return 100 - NewData.Raw.PlayerCarDamageData.m_tyresWear[3];
        }

        protected override double GD_TyreWearRearLeft()
        {
            return 100 - NewData.Raw.PlayerCarDamageData.m_tyresWear[0];
        }

        protected override double GD_TyreWearRearRight()
        {
            return 100 - NewData.Raw.PlayerCarDamageData.m_tyresWear[1];
        }

        protected override F12021TelemetryContainerEx GetNewRawData()
        {
            // Each call wraps the reader's latest data in a new container.
            return new F12021TelemetryContainerEx(datareader.LatestData);
        }

        /// <summary>
        /// Each char is narrowed to a byte, the bytes are decoded as UTF-8, and the text is cut at
        /// the first NUL. For example, 'A','b','\0','x' gives "Ab". A null array returns null.
        /// </summary>
        public string GetName(char[] data)
        {
            if (data == null)
                return null;
            return (System.Text.Encoding.UTF8.GetString(data.Select(i => (byte)i).ToArray()) ?? "").Split(new char[] { '\0' })[0];
        }

        /// <summary>
        /// A car with no history entry gets a default whose lap number is 255 and whose lap array
        /// is null, so the result is 0. The best lap number is one-based: lap 3 reads array index
        /// 2, and only if the array is longer than 3.
        /// </summary>
        private float GetBestLapTimeMS(int carIdx)
        {
            var sessionHistory = NewData.Raw.PacketSessionHistoryData.GetValueOrDefault(carIdx, new PacketSessionHistoryData() { m_bestLapTimeLapNum = 255 });
            if (sessionHistory.m_lapHistoryData != null && sessionHistory.m_bestLapTimeLapNum > 0 && sessionHistory.m_lapHistoryData.Length > sessionHistory.m_bestLapTimeLapNum)
                return sessionHistory.m_lapHistoryData[sessionHistory.m_bestLapTimeLapNum - 1].m_lapTimeInMS;
            return 0;
        }

        protected override List<Opponent> GD_Opponents()
        {
            var result = new List<Opponent>();
            // The loop walks participant indexes and reads the same index from the status, lap,
            // telemetry and motion arrays. Those arrays must therefore be at least as long as the
            // participants array.
            for (int i = 0; i < NewData.Raw.PacketParticipantsData.m_participants.Length; i++)
            {
                CarStatusData carStatus = NewData.Raw.PacketCarStatusData.m_carStatusData[i];
                LapData lapData = NewData.Raw.PacketLapData.m_lapData[i];
                CarTelemetryData carTelemetry = NewData.Raw.PacketCarTelemetryData.m_carTelemetryData[i];
                CarMotionData motion = NewData.Raw.PacketMotionData.m_carMotionData[i];
                ParticipantData participantData = NewData.Raw.PacketParticipantsData.m_participants[i];
                LapHistoryData? bestLap= null, lastLap=null, currentLap=null;

                // Session history is optional per car. Without it, best, last and current lap stay
                // null and their sector times are built from nulls.
                if(NewData.Raw.PacketSessionHistoryData.TryGetValue(i, out var sessionHistory))
                {
                    // Best and last laps are taken only once at least two laps exist. With numLaps
                    // 5, the last lap is index 3 and the current lap is index 4. Each read also
                    // requires the array to be longer than the lap number used.
                    if (sessionHistory.m_numLaps > 1)
                    {
                        if (sessionHistory.m_bestLapTimeLapNum > 0 && sessionHistory.m_lapHistoryData.Length > sessionHistory.m_bestLapTimeLapNum)
                            bestLap = sessionHistory.m_lapHistoryData[sessionHistory.m_bestLapTimeLapNum - 1];
                        if (sessionHistory.m_numLaps > 1 && sessionHistory.m_lapHistoryData.Length > sessionHistory.m_numLaps)
                            lastLap = sessionHistory.m_lapHistoryData[sessionHistory.m_numLaps - 2];
                    }
                    if (sessionHistory.m_numLaps >= 1 && sessionHistory.m_numLaps >= 1 && sessionHistory.m_lapHistoryData.Length > sessionHistory.m_numLaps)
                        currentLap = sessionHistory.m_lapHistoryData[sessionHistory.m_numLaps - 1];
                }




                // Participants with race number 0 are skipped entirely.
                if (participantData.m_raceNumber != 0)
                {
                    // Counts earlier participants sharing this driver id, plus one. The first such
                    // car gets no suffix, and the third gets " 3" appended to its name.
                    int carsSimilar = NewData.Raw.PacketParticipantsData.m_participants.Take(i).Count(
                        (j) => j.m_driverId == participantData.m_driverId)+1;
                    // A car is listed only if its world position is not exactly zero on all three
                    // axes. Drivers with an id above 99 are named after their team. Front and rear
                    // compounds both come from the single visual compound code. Current-lap
                    // sectors use only the first two splits. In pit requires a pit status above 1,
                    // while in pit lane requires any nonzero status.
                    if (motion.m_worldPositionX != 0 || motion.m_worldPositionY != 0 || motion.m_worldPositionZ != 0)
                        result.Add(new Opponent()
                        {
                            CarName = F12021Strings.GetTeamName(participantData.m_teamId),
                            BestLapTime = TimeSpanFromMilliseconds(GetBestLapTimeMS(i)),
                            LastLapTime = TimeSpanFromMilliseconds(lapData.m_lastLapTimeInMS),
                            Coordinates = new double[]{
                                motion.m_worldPositionX, motion.m_worldPositionY, motion.m_worldPositionZ
                            },
                            Position = lapData.m_carPosition,
                            IsPlayer = i == NewData.Raw.PacketLapData.m_header.m_playerCarIndex,
                            Name = participantData.m_driverId > 99 ? F12021Strings.GetTeamName(participantData.m_teamId) : $"{F12021Strings.GetDriverName(participantData.m_driverId)}{(carsSimilar > 1 ? $" {carsSimilar}" : "")}",
                            Id = i.ToString(),
                            IsCarInPit = lapData.m_pitStatus > 1,
                            IsCarInPitLane = lapData.m_pitStatus > 0,
                            CurrentLap = lapData.m_currentLapNum,
                            TrackPositionPercent = lapData.m_lapDistance / GD_TrackLength(),
                            Speed = carTelemetry.m_speed,
                            CarClass = null,
                            CarNumber = participantData.m_raceNumber.ToString(),
                            BestLapSectorTimes = SectorTimes.FromMillisecondsSplits(
                                bestLap?.m_sector1TimeInMS, bestLap?.m_sector2TimeInMS, bestLap?.m_sector3TimeInMS),
                            LastLapSectorTimes = SectorTimes.FromMillisecondsSplits(
                                lastLap?.m_sector1TimeInMS, lastLap?.m_sector2TimeInMS, lastLap?.m_sector3TimeInMS),
                            CurrentLapSectorTimes = SectorTimes.FromMillisecondsSplits(
                                currentLap?.m_sector1TimeInMS, currentLap?.m_sector2TimeInMS),
                            CurrentLapTime = TimeSpan.FromMilliseconds(lapData.m_currentLapTimeInMS),
                            FrontTyreCompoundGameCode = ToCompoundName(carStatus.m_visualTyreCompound, NewData.Raw.PacketSessionData.m_formula),
                            RearTyreCompoundGameCode = ToCompoundName(carStatus.m_visualTyreCompound, NewData.Raw.PacketSessionData.m_formula),
                            FrontTyreCompound = ToCompound(carStatus.m_visualTyreCompound, NewData.Raw.PacketSessionData.m_formula),
                            RearTyreCompound = ToCompound(carStatus.m_visualTyreCompound, NewData.Raw.PacketSessionData.m_formula),
                            CurrentSector = lapData.m_sector + 1,
                        });
                }
            }
            return result;
        }

        /// <summary>
        /// A formula byte of 2 selects the F2_19Compounds mapping; every other value uses
        /// F1Compounds. ToCompound below makes the same choice.
        /// </summary>
        private string ToCompoundName(int m_tyreCompound, byte era)
        {
            if (era == 2)
                return F2_19Compounds.ToCompoundName(m_tyreCompound);
            else
                return F1Compounds.ToCompoundName(m_tyreCompound);
        }
        private string ToCompound(int m_tyreCompound, byte era)
        {
            if (era == 2)
                return F2_19Compounds.ToCompound(m_tyreCompound);
            else
                return F1Compounds.ToCompound(m_tyreCompound);
        }
    }
}
