/*
 * Turns a racing game's UDP telemetry into the values the game-manager base class asks for. An
 * F12024TelemetryReader listens on the configured port, and GetNewRawData wraps its latest data in
 * a new F12024TelemetryContainerEx. Most GD_ overrides then read one field from NewData.Raw,
 * mostly from the player's car status, telemetry, lap, session or motion record. Units are changed
 * on the way: fractions become percentages, g-forces become m/s², radians become degrees, and
 * per-wheel arrays are put in front-left, front-right, rear-left, rear-right order. The reader in
 * datareader is the shared state: the UDPPort setter replaces it and Exit disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using System.Security.Policy;
using TaltaZa;
using TaltaZa.Extensions;
using System.Net;
using LorvoTro.F12024;
using LorvoTro.F12024.Packets;


namespace LorvoTro
{
    /// <summary>
    /// The install manager type comes from the attribute. Many members marked NotAvailable return a
    /// fixed 0 or null without reading any packet.
    /// </summary>
    [GameInstallManager(typeof(CodemastersF12024InstallManager))]
    public class CodemastersF12024Manager : GameManagerBase<F12024TelemetryContainerEx, F12024TelemetryReader>, IUDPGame, IGameManager, ICarManager, IUDPForward
    {

        [NotAvailable]
        public override bool? GD_PushToPassActive() { return null; }

        [NotAvailable]
        protected override double GD_Handbrake() { return 0; }

        protected override int GD_MaxGears()
        {
            return NewData.Raw.PlayerCarStatusData.m_maxGears;
        }

        [NotAvailable]
        public override int GD_TurnIndicatorLeft() { return 0; }

        [NotAvailable]
        public override int GD_TurnIndicatorRight() { return 0; }


        /// <summary>
        /// Any nonzero spectating byte counts as spectating.
        /// </summary>
        public override bool IsSpectating()
        {
            return NewData.Raw.PacketSessionData.m_isSpectating > 0;
        }

        protected override int? GD_EngineMap()
        {
            return NewData.Raw.PlayerCarStatusData.m_fuelMix;
        }

        /// <summary>
        /// Reading the port goes straight to the current reader.
        /// </summary>
        public override int UDPPort
        {
            get
            {
                return datareader.port;
            }
            set
            {
                // Starts empty so that the first reader, created when no earlier one exists, gets
                // an empty forward list.
                var forwardPorts = new List<IPEndPoint>();
                if (datareader != null)
                {
                    // The old reader is disposed before the new one is built on the new port. Its
                    // forward targets are read after disposal and carried over, so forwarding
                    // survives a port change.
                    datareader.Dispose();
                    forwardPorts = datareader.UDPForwardTargets;
                }
                datareader = new F12024TelemetryReader(value) { UDPForwardTargets = forwardPorts };
            }
        }

        /// <summary>
        /// The reader returned here is not stored in datareader, so the caller owns it and must
        /// dispose it.
        /// </summary>
        public IDisposable GetNewReader(int port)
        {
            return new F12024TelemetryReader(port);
        }        

        public override void Exit()
        {
            datareader?.Dispose();
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        /// <summary>
        /// Builds an empty container and hands it to SharedMemoryHelper through an object
        /// reference, then returns the container.
        /// </summary>
        public override F12024TelemetryContainerEx GetDataSample()
        {
            F12024TelemetryContainerEx containerEx = new F12024TelemetryContainerEx();
            object data = containerEx;
            SharedMemoryHelper.FillSharedMemory(ref data);
            return containerEx;
        }


        public override bool IsGameInRace()
        {
            return true;
        }


        /// <summary>
        /// The reader's last button status goes through the shared helper, typed with Buttons, to
        /// get the list of pressed button names.
        /// </summary>
        public override List<string> GetGameReportedPressedButtons()
        {
            return FI20XXCommon.GetGameReportedPressedButtons<Buttons>(datareader.GetLastButtonStatus());
        }


        /// <summary>
        /// Counts as paused once no packet has arrived for more than half a second. For example, a
        /// last packet 0.7 s ago gives 0.7 &gt; 0.5, so paused, while one 0.3 s ago does not.
        /// </summary>
        protected override bool IsGamePaused()
        {
            return (DateTime.Now - datareader.LastDataReceived).TotalSeconds > 0.5;
        }

        protected override bool IsGameRunning()
        {
            return datareader.IsRunning;
        }

        protected override double? GD_GroundSpeedKmH()
        {
            // The three world speed components go through FeedbackData.ToSpeed and are then scaled
            // by 3.6, the m/s to km/h factor also used for wheel speeds below.
            return FeedbackData.ToSpeed(NewData.Raw.cmWorldSpeedX, NewData.Raw.cmWorldSpeedY, NewData.Raw.cmWorldSpeedZ) * 3.6;
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // Feedback is filled only while the game runs and an earlier sample exists. Otherwise
            // an empty FeedbackData goes back with only DefaultMaxSpeed set to 150.
            bool hasData = data.GameRunning && data.GameOldData != null;
            FeedbackData feedbackData = new FeedbackData();
            feedbackData.DefaultMaxSpeed = 150;
            if (hasData)
            {
                // Suspension and wheel speeds come from the raw CMPacket object, already in
                // front-left, front-right, rear-left, rear-right order. Slip and surface come from
                // NewData.Raw arrays that need reordering.
                CMPacket packet = data.NewData.GetRawDataObject() as CMPacket;
                double[] x = new double[] { packet.sSuspensionVelocityFrontLeft, packet.sSuspensionVelocityFrontRight, packet.sSuspensionVelocityRearLeft, packet.sSuspensionVelocityRearRight };
                for (int i = 0; i < 4; i++)
                {
                    // The raw value is kept in SuspensionVelocityMs, and a value scaled down by
                    // 2000 goes in SuspensionVelocity. For example, 1000 becomes 0.5.
                    feedbackData.SuspensionVelocity[i] = x[i] / 2000;
                    feedbackData.SuspensionVelocityMs[i] = x[i];
                }
                for (int i = 0; i < 4; i++)
                {
                    // (i + 2) % 4 maps feedback order to packet order: i = 0 to 3 gives 2, 3, 0,
                    // 1. Packet index 2 is front-left here, as the tyre and brake getters below
                    // also use.
                    feedbackData.WheelSlip[i] = NewData.Raw.PacketMotionExData.m_wheelSlipRatio[(i + 2) % 4];
                }
                for (int i = 0; i < 4; i++)
                {
                    // Surface codes 7 and 4 set grass-or-gravel. Codes 7, 4 and 1 set rumble to 1.
                    // Only code 1 sets the kerb flag. All use the same reordered wheel index.
                    feedbackData.WheelInGrassOrGravel[i] = NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 7 || NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 4;
                    feedbackData.WheelRumble[i] = NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 7 || NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 4 || NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 1 ? 1 : 0;
                    feedbackData.WheelsOnKerbs[i] = NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 1;
                }
                float[] y = new float[] { packet.sWheelSpeedFrontLeft, packet.sWheelSpeedFrontRight, packet.sWheelSpeedRearLeft, packet.sWheelSpeedRearRight };
                // Each wheel speed is multiplied by 3.6. For example, 10 becomes 36.
                for (var i = 0; i < 4; i++) { feedbackData.WheelSpeed[i] = y[i] * 3.6; }

                // Passes world velocity plus the car's forward and right direction vectors to the
                // helper to get velocity in the car's own frame.
                feedbackData.LocalVelocity = CarMotionDataHelper.GetLocalVelocityFromCarMotionData(NewData.Raw.PlayerMotionData.m_worldVelocityX, NewData.Raw.PlayerMotionData.m_worldVelocityY, NewData.Raw.PlayerMotionData.m_worldVelocityZ, NewData.Raw.PlayerMotionData.m_worldForwardDirX, NewData.Raw.PlayerMotionData.m_worldForwardDirY, NewData.Raw.PlayerMotionData.m_worldForwardDirZ, NewData.Raw.PlayerMotionData.m_worldRightDirX, NewData.Raw.PlayerMotionData.m_worldRightDirY, NewData.Raw.PlayerMotionData.m_worldRightDirZ);

            }
   
            return feedbackData;
        }

        /// <summary>
        /// Declares which feedback channels this manager fills. Gear grinding and wheel RPS are the
        /// only ones turned off.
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
                HasTrackProgression = true
            };
        }

        /// <summary>
        /// Yaw calibration is always requested.
        /// </summary>
        public override bool UseYawCalibration()
        {
            return true;
        }

        protected override double GD_OrientationPitch()
        {
            var data = NewData.Raw;
            // Pitch is turned from radians to degrees and negated. For example, 0.1 rad becomes
            // about -5.73°.
            return -GeometryUtilities.RadianToDegree(data.PlayerMotionData.m_pitch);
        }

        protected override double GD_OrientationRoll()
        {
            var data = NewData.Raw;
            return GeometryUtilities.RadianToDegree(data.PlayerMotionData.m_roll);
        }

        protected override double GD_OrientationYaw()
        {
            var data = NewData.Raw;
            // Yaw is negated in degrees and then shifted by -90. For example, 0 rad gives -90° and
            // π/2 rad gives -180°.
            return -GeometryUtilities.RadianToDegree(data.PlayerMotionData.m_yaw) - 90;
        }

        protected override double? GD_AccelerationSway()
        {
            // G-force is multiplied by standard gravity, 9.80665, to give m/s². For example, 2 g
            // lateral becomes about 19.61.
            return NewData.Raw.PlayerMotionData.m_gForceLateral * 9.80665;
        }

        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.PlayerMotionData.m_gForceVertical * 9.80665;
        }

        protected override double? GD_AccelerationSurge()
        {
            // Surge uses the negated longitudinal g-force, so its sign is flipped compared with
            // the raw value.
            return -NewData.Raw.PlayerMotionData.m_gForceLongitudinal * 9.80665;
        }

        protected override double GD_TrackPositionPercent()
        {
            // Returns a fraction of the lap, not a 0–100 value. For example, 2500 m into a 5000 m
            // track gives 0.5. A track length of 0 or less returns 0 to avoid dividing by zero.
            return NewData.Raw.PacketSessionData.m_trackLength > 0 ? (double)NewData.Raw.PlayerLapData.m_lapDistance / NewData.Raw.PacketSessionData.m_trackLength : 0;
        }


        protected override void PreParseData()
        {
        }


        protected override int GD_DRSAvailable()
        {
            // Both DRS getters turn any nonzero raw byte into 1.
            return NewData.Raw.PlayerCarStatusData.m_drsAllowed > 0 ? 1 : 0;
        }

        protected override int GD_DRSEnabled()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_drs > 0 ? 1 : 0;
        }

        protected override double GD_TrackLength()
        {
            return NewData.Raw.PacketSessionData.m_trackLength;
        }

        protected override double? GD_EstimatedFuelRemaingLaps()
        {
            // The game's fuel-laps figure is cut by the completed laps, less whole laps of
            // distance. Lap distance and track length are truncated to int, and the track length
            // is at least 1. Example: fuel 5 laps, current lap 4 (3 completed), distance 2000 on a
            // 5000 track. 2000/5000 = 0, so the result is 5 - 3 = 2. A negative distance is
            // clamped to 0. A total lap count of 99 returns the fuel figure unchanged.
            return NewData.Raw.PlayerCarStatusData.m_fuelRemainingLaps + (GD_TotalLaps() == 99 ? 0 : -(GD_CompletedLaps() - Math.Max(0, (int)NewData.Raw.PlayerLapData.m_lapDistance / Math.Max(1, (int)NewData.Raw.PacketSessionData.m_trackLength))));
        }

        protected override TimeSpan? GD_Sector1Time()
        {
            // Milliseconds are divided by 1000.0 so fractions of a second are kept.
            return TimeSpan.FromSeconds(NewData.Raw.PlayerLapData.m_sector1TimeInMS() / 1000.0);
        }

        protected override TimeSpan? GD_Sector2Time()
        {
            // Sector 2 time is reported as cumulative, sector 1 plus sector 2. For example, 30000
            // and 32000 ms give 62 s. The result is null until sector 2 has a positive time.
            return NewData.Raw.PlayerLapData.m_sector2TimeInMS() > 0 ? TimeSpan.FromSeconds(NewData.Raw.PlayerLapData.m_sector1TimeInMS() / 1000.0 + NewData.Raw.PlayerLapData.m_sector2TimeInMS()/1000.0) : null;

        }

        [NotAvailable]
        protected override int GD_ABSActive()
        {
            return 0;
        }

        protected override int GD_ABSLevel()
        {
            // The ABS level is only 0 or 1; any nonzero assist setting maps to 1.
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
return null;        }

        protected override TimeSpan GD_BestLapTime()
        {
            // The player index comes from the car setup packet header and is used to look up that
            // car's best lap in session history.
            return TimeSpan.FromMilliseconds(GetBestLapTimeMS(NewData.Raw.PacketCarSetupData.m_header.m_playerCarIndex));
        }

        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            // The packet order used here is rear-left 0, rear-right 1, front-left 2, front-right
            // 3. The same order holds for brake temperatures, pressures, surface temperatures and
            // wear below.
            return NewData.Raw.PlayerCarTelemetryData.m_tyresInnerTemperature[2];
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            // No middle or outer reading is read; the surface temperature of the same corner is
            // returned instead.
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
            return GD_TyreTemperatureRearRight();
        }
  
        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return GD_TyreTemperatureRearRight();
        }

        protected override double GD_Brake()
        {
            // Turns a 0–1 pedal fraction into a percentage. For example, 0.25 becomes 25.
            return (double)NewData.Raw.PlayerCarTelemetryData.m_brake * 100;
        }

        protected override double? GD_BrakeBias()
            => NewData.Raw.PlayerCarSetup.m_brakeBias;

        protected override double GD_ERSMax()
        {
            return 4000000;
        }

        protected override double GD_ERSStored()
        {
            return NewData.Raw.PlayerCarStatusData.m_ersStoreEnergy;
        }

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

        protected override double[] GD_CarCoordinates()
        {
            return new double[] { NewData.Raw.PlayerMotionData.m_worldPositionX, NewData.Raw.PlayerMotionData.m_worldPositionY, NewData.Raw.PlayerMotionData.m_worldPositionZ };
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

        protected override string GD_CarModel()
        {
            // The car model is the team name looked up from the player's team id.
            return F12024Strings.GetTeamName(NewData.Raw.PlayerParticipantData.m_teamId);
        }

        protected override double GD_Clutch()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_clutch * 100;
        }

        protected override int GD_CompletedLaps()
        {
            // The current lap number counts from 1, so lap 1 means 0 laps completed.
            return NewData.Raw.PlayerLapData.m_currentLapNum-1;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            // The base helper turns the lap time in milliseconds into a TimeSpan.
            return TimeSpanFromMilliseconds(NewData.Raw.PlayerLapData.m_currentLapTimeInMS);
        }

        protected override int GD_CurrentSectorIndex()
        {
            // The packet sector is zero-based. Adding 1 gives 1 to 3.
            return NewData.Raw.PlayerLapData.m_sector+1;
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
            return 0;
        }

        protected override double GD_OilTemperature()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_engineTemperature;
        }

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

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }

        protected override int GD_Flag_Blue()
        {
            // Flags come from one status byte: 1 is green, 2 is blue, 3 is yellow. Any other value
            // leaves all three at 0.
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
            return (double)NewData.Raw.PlayerCarTelemetryData.m_throttle*100;
        }

        protected override string GD_Gear()
        {
            return datareader.GetGear(NewData.Raw.PlayerCarTelemetryData.m_gear, true);
        }

        protected override int GD_IsInPit()
        {
            // Both pit getters use the same test, so any nonzero pit status counts as both in pit
            // and in the pit lane. Opponents below use > 1 for in pit.
            return NewData.Raw.PlayerLapData.m_pitStatus > 0 ? 1 : 0;
        }

        protected override int GD_IsInPitLane()
        {
            return NewData.Raw.PlayerLapData.m_pitStatus > 0 ? 1 : 0;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromMilliseconds(NewData.Raw.PlayerLapData.m_lastLapTimeInMS);
        }

        protected override double GD_MaxFuel()
        {
            return NewData.Raw.PlayerCarStatusData.m_fuelCapacity; //MaxFuel
        }

        protected override double GD_MaxRpm()
        {
            // The raw maximum RPM is truncated to int and clamped so it never goes below 0.
            return Math.Max(0, (int)NewData.Raw.PlayerCarStatusData.m_maxRPM);
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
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
            // Seconds left from the session packet become a TimeSpan.
            return TimeSpan.FromSeconds(NewData.Raw.PacketSessionData.m_sessionTimeLeft);
        }

        protected override string GD_SessionTypeName()
        {
            // Codes 10 to 14 and any code above 18 fall through to "unknown", the same text as
            // code 0.
            switch (NewData.Raw.PacketSessionData.m_sessionType)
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
                case 15: return "Race";
                case 16: return "Race 2";
                case 17: return "Race 3";
                case 18: return "Time Trial";
                default: return "unknown";
            }
        }

        protected override double GD_SpeedKmh()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_speed;
        }

        protected override int GD_TCActive()
        {
            return NewData.Raw.PlayerCarStatusData.m_tractionControl > 0 ? 1 : 0;
        }

        protected override int GD_TCLevel()
        {
            // TC level is the raw assist value. TCActive above only reports whether it is nonzero.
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
            // Returns null while the track length is still 0, so no name appears before session
            // data with a length has arrived.
            return NewData.Raw.PacketSessionData.m_trackLength > 0 ? F12024Strings.GetTrackName(NewData.Raw.PacketSessionData.m_trackId) : null;
        }

        [NotAvailable]
        protected override double GD_Turbo()
        {
            return 0;
        }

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
            // The packet's wear percentage is turned into tyre left. For example, 30% wear gives
            // 70.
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

        protected override F12024TelemetryContainerEx GetNewRawData()
        {
            // Each call wraps the reader's latest data in a fresh container.
            return new F12024TelemetryContainerEx(datareader.LatestData);
        }

        public string GetName(byte[] data)
        {
            // Null input returns null instead of throwing.
            if (data == null) return null;

            byte[] nameBytes = data;
            // The bytes are decoded as UTF-8 and cut at the first NUL, so zero padding after the
            // name is dropped. For example, "ABC" followed by zero bytes gives "ABC".
            string name = Encoding.UTF8.GetString(nameBytes)?.Split('\0')[0];
            return name;
        }

        private float GetBestLapTimeMS(int carIdx)
        {
            // A car with no history gets a default entry with best-lap number 255 and no lap
            // array. That fails the array check below, so the result is 0 ms.
            PacketSessionHistoryData histData = NewData.Raw.PacketSessionHistoryData.GetValueOrDefault(carIdx, new PacketSessionHistoryData { m_bestLapTimeLapNum = 255 });
            // The best-lap number counts from 1, so lap 3 is read from index 2. It is used only if
            // it is above 0 and the array is longer than that number. Otherwise 0 comes back,
            // which becomes a zero TimeSpan.
            return histData.m_lapHistoryData != null && histData.m_bestLapTimeLapNum > 0 && histData.m_lapHistoryData.Length > histData.m_bestLapTimeLapNum ? histData.m_lapHistoryData[histData.m_bestLapTimeLapNum - 1].m_lapTimeInMS : 0;
        }

        protected override List<Opponent> GD_Opponents()
        {
            List<Opponent> opponents = new List<Opponent>();
            // The car index i is shared across the status, lap, telemetry, motion and participant
            // arrays and the session-history dictionary, so all of these must line up per car.
            for (var i = 0; i < NewData.Raw.PacketParticipantsData.m_participants.Length; i++)
            {
                var carStatus = NewData.Raw.PacketCarStatusData.m_carStatusData[i];
                var lap = NewData.Raw.PacketLapData.m_lapData[i];
                var telemetry = NewData.Raw.PacketCarTelemetryData.m_carTelemetryData[i];
                var motion = NewData.Raw.PacketMotionData.m_carMotionData[i];
                var participantData = NewData.Raw.PacketParticipantsData.m_participants[i];

                LapHistoryData? bestLapHistory = null;
                LapHistoryData? lastLapHistory = null;
                LapHistoryData? currentLapHistory = null;

                // The three sector-time sources stay null unless this car has history entries that
                // pass the bounds checks.
                if (NewData.Raw.PacketSessionHistoryData.TryGetValue(i, out var history))
                {
                    if (history.m_numLaps > 1)
                    {
                        // Like GetBestLapTimeMS, this needs best-lap number > 0 and the array
                        // longer than that number before reading index number - 1.
                        if (history.m_bestLapTimeLapNum > 0 && history.m_lapHistoryData.Length > history.m_bestLapTimeLapNum)
                            bestLapHistory = history.m_lapHistoryData[history.m_bestLapTimeLapNum - 1];
                        // The last finished lap sits one slot before the current lap. For example,
                        // with 5 laps recorded the current lap is index 4 and the last lap is
                        // index 3.
                        if (history.m_numLaps > 1 && history.m_lapHistoryData.Length > history.m_numLaps)
                            lastLapHistory = history.m_lapHistoryData[history.m_numLaps - 2];
                    }

                    // The current lap is the newest entry, index m_numLaps - 1. It is read even
                    // when only one lap exists.
                    if (history.m_numLaps >= 1 && history.m_numLaps >= 1 && history.m_lapHistoryData.Length > history.m_numLaps)
                        currentLapHistory = history.m_lapHistoryData[history.m_numLaps - 1];
                }

                // Cars with race number 0 are skipped.
                if (participantData.m_raceNumber != 0)
                {
                    // Cars whose three world coordinates are all exactly zero are also skipped. A
                    // listed car gets its team name as both car name and class. Its position on
                    // track is lap distance over track length, in/out of pit come from pit status
                    // > 1 and > 0, and the gap is milliseconds divided by 1000. Front and rear
                    // tyres both use the single visual compound.
                    if (motion.m_worldPositionX != 0 || motion.m_worldPositionY != 0 || motion.m_worldPositionZ != 0)
                        opponents.Add(new Opponent()
                        {
                            CarName = F12024Strings.GetTeamName(participantData.m_teamId),
                            CarClass = F12024Strings.GetTeamName(participantData.m_teamId),
                            BestLapTime = TimeSpanFromMilliseconds(GetBestLapTimeMS(i)),
                            LastLapTime = TimeSpanFromMilliseconds(lap.m_lastLapTimeInMS),
                            Coordinates = new double[] { motion.m_worldPositionX, motion.m_worldPositionY, motion.m_worldPositionZ },
                            Position = lap.m_carPosition,
                            IsPlayer = i == NewData.Raw.PacketLapData.m_header.m_playerCarIndex,
                            Name = GetName(participantData.m_name),
                            Id = i.ToString(),
                            IsCarInPit = lap.m_pitStatus > 1,
                            IsCarInPitLane = lap.m_pitStatus > 0,
                            CurrentLap = lap.m_currentLapNum,
                            TrackPositionPercent = lap.m_lapDistance / GD_TrackLength(),
                            GaptoLeader = lap.m_deltaToRaceLeaderInMS() / 1000.0,
                            Speed = telemetry.m_speed,
                            CarNumber = participantData.m_raceNumber.ToString(),
                            BestLapSectorTimes = SectorTimes.FromMillisecondsSplits(bestLapHistory?.m_sector1TimeInMS(), bestLapHistory?.m_sector2TimeInMS(), bestLapHistory?.m_sector3TimeInMS()),
                            LastLapSectorTimes = SectorTimes.FromMillisecondsSplits(lastLapHistory?.m_sector1TimeInMS(), lastLapHistory?.m_sector2TimeInMS(), lastLapHistory?.m_sector3TimeInMS()),
                            CurrentLapSectorTimes = SectorTimes.FromMillisecondsSplits(currentLapHistory?.m_sector1TimeInMS(), currentLapHistory?.m_sector2TimeInMS()), // we know it only after completing sector 2
                            CurrentSector = lap.m_sector + 1,
                            CurrentLapTime = TimeSpan.FromMilliseconds(lap.m_currentLapTimeInMS),

                            FrontTyreCompoundGameCode = ToCompoundName(carStatus.m_visualTyreCompound, NewData.Raw.PacketSessionData.m_formula),
                            RearTyreCompoundGameCode = ToCompoundName(carStatus.m_visualTyreCompound, NewData.Raw.PacketSessionData.m_formula),
                            FrontTyreCompound = ToCompound(carStatus.m_visualTyreCompound, NewData.Raw.PacketSessionData.m_formula),
                            RearTyreCompound = ToCompound(carStatus.m_visualTyreCompound, NewData.Raw.PacketSessionData.m_formula),
                        });
                }
            }
            // The list holds only cars that passed both filters, so its count can be lower than
            // the participant array length.
            return opponents;
        }
        //      F1 24: 16 = soft, 17 = medium, 18 = hard, 7 = inter(mediate), 8 = wet
        //            F123: 16=C5, 17=C4, 18=C3, 7=Inter, 8=Wet
        //F12021       Soft = 16, Medium = 17, Hard = 18, Wet = 7,

          CompoundMapping F1Compounds = CompoundMapping.ToCompoundMapper(new[] { "16,soft,s", "17,medium,m", "18,hard,h", "7,inter,i", "8,wet,w" });
        //F1 2019, 2020:
        //  15 = wet, 19 = super soft, 20 = soft , 21 = medium, 22 = hard
        CompoundMapping  F2_19Compounds = CompoundMapping.ToCompoundMapper(new[] { "15,wet,w", "19,super soft,ss", "20,soft,s", "21,medium,m", "22,hard,h" });
            
            
            /// <summary>
            /// Formula value 2 selects the F2_19Compounds table; any other value uses F1Compounds.
            /// Each table entry is text holding a numeric compound code, a name and a short code.
            /// This method returns the mapped name form.
            /// </summary>
            private string ToCompoundName(int m_tyreCompound, byte era)
        {

            if (era == 2)
                return F2_19Compounds.ToCompoundName(m_tyreCompound);
            
            else return F1Compounds.ToCompoundName(m_tyreCompound);
        }

        /// <summary>
        /// Uses the same table choice as ToCompoundName but returns the mapped compound value
        /// instead of the name.
        /// </summary>
        private string ToCompound(int m_tyreCompound, byte era)
        {
            if (era == 2)
                return F2_19Compounds.ToCompound(m_tyreCompound); 
            else return F1Compounds.ToCompound(m_tyreCompound);
        }
    }


}
