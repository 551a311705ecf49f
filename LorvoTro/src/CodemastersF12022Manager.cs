/*
 * Adapts the game's UDP telemetry to the shared game-manager interface. A telemetry reader held in
 * datareader receives packets, GetNewRawData wraps its latest data in a container, and each GD_
 * getter reads fields of NewData.Raw, converting units, signs and wheel order. Per-wheel game
 * arrays are read as rear-left 0, rear-right 1, front-left 2, front-right 3, while the feedback
 * arrays are filled front first, so the feedback loops read game index (i + 2) % 4. GD_Opponents
 * walks the per-car arrays by slot index and joins lap, motion, status, telemetry, participant and
 * session-history data. Setting UDPPort replaces the reader but keeps its forward targets.
 */
using GameReaderCommon;
using System;
using System.Collections.Generic;
using LorvoTro.F12022;
using LorvoTro.F12022.Packets;
using TaltaZa.Extensions;
using System.Linq;
using System.Text;
using GameReaderCommon.Feedback;

namespace LorvoTro
{
    /// <summary>
    /// Registers the install manager type for this game and binds the base class to the container
    /// and reader types; the reader instance lives in the inherited datareader field, which every
    /// getter below depends on.
    /// </summary>
    [GameInstallManager(typeof(CodemastersF12022InstallManager))]
    public class CodemastersF12022Manager : GameManagerBase<F12022TelemetryContainerEx, F12022TelemetryReader>, IUDPGame, IUDPForward
    {
        /// <summary>
        /// NotAvailable marks a value the telemetry does not supply; here the getter returns null.
        /// </summary>
        [NotAvailable]
        public override bool? GD_PushToPassActive() => null;
        [NotAvailable]
        protected override double GD_Handbrake() => 0;
        protected override int GD_MaxGears() => NewData.Raw.PlayerCarStatusData.m_maxGears;
        [NotAvailable]
        public override int GD_TurnIndicatorLeft() => 0;
        [NotAvailable]
        public override int GD_TurnIndicatorRight() => 0;
        /// <summary>
        /// Any non-zero spectating byte in the session packet counts as spectating.
        /// </summary>
        public override bool IsSpectating() => NewData.Raw.PacketSessionData.m_isSpectating > 0;
        public CodemastersF12022Manager() { }

        /// <summary>
        /// Each entry has the form "code,name,short name"; this table serves every formula value
        /// except 2, as chosen in ToCompoundName and ToCompound.
        /// </summary>
        CompoundMapping F1Compounds = CompoundMapping.ToCompoundMapper("16,soft,s", "17,medium,m", "18,hard,h", "7,inter,i", "8,wet,w");
        /// <summary>
        /// Selected only when the session formula byte is 2.
        /// </summary>
        CompoundMapping F2_19Compounds = CompoundMapping.ToCompoundMapper("15,wet,w", "19,super soft,ss", "20,soft,s", "21,medium,m", "22,hard,h");
        /// <summary>
        /// The engine map is reported from the car's fuel-mix setting.
        /// </summary>
        protected override int? GD_EngineMap() { return NewData.Raw.PlayerCarStatusData.m_fuelMix; }
        public override int UDPPort
        {
            get => datareader.port;
            // Disposes the current reader and moves its UDP forward targets into the replacement
            // bound to the new port, so forwarding survives a port change; on the first set there
            // is no reader and the target list starts empty.
            set {
                List<System.Net.IPEndPoint> TargetForward = new List<System.Net.IPEndPoint>();
                if (datareader != null)
                {
                    datareader.Dispose();
                    TargetForward = datareader.UDPForwardTargets;
                }
                datareader = new F12022.F12022TelemetryReader(value) { UDPForwardTargets = TargetForward };
            }
        } 

        /// <summary>
        /// Builds a reader on the given port without storing it, so the manager's own datareader is
        /// left untouched.
        /// </summary>
        public IDisposable GetNewReader(int port)
        {
            return new F12022TelemetryReader(port);
        }

        public override void Exit()
        {
            datareader?.Dispose();
        }

        /// <summary>
        /// The game is never reported as in menus, and IsGameInRace always returns true; running
        /// and paused states come from the reader instead.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return false;
        }

        /// <summary>
        /// Creates an empty container and lets SharedMemoryHelper fill it through a boxed object
        /// reference before returning it.
        /// </summary>
        public override F12022TelemetryContainerEx GetDataSample()
        {
            F12022TelemetryContainerEx sample = new F12022TelemetryContainerEx();
            object boxedSample = sample;
            SharedMemoryHelper.FillSharedMemory(ref boxedSample);
            return sample;
        }
        public override bool IsGameInRace()
        {
            return true;
        }

        public override List<string> GetGameReportedPressedButtons()
        {
            // Turns the reader's last button status into names from the Buttons enum via the
            // shared helper.
            return FI20XXCommon.GetGameReportedPressedButtons<Buttons>(datareader.GetLastButtonStatus());
        }
        protected override bool IsGamePaused()
        {
            // Data older than half a second counts as paused: a last packet 0.7 s ago gives true,
            // one 0.3 s ago gives false. The reader's receive time is compared with DateTime.Now.
            return (DateTime.Now - datareader.LastDataReceived).TotalSeconds > .5; ;
        }
        protected override bool IsGameRunning()
        {
            return datareader.IsRunning;
        }
        protected override double? GD_GroundSpeedKmH()
        {
            // Combines the three world-speed components into one speed and multiplies by 3.6, the
            // factor from metres per second to km/h.
            return FeedbackData.ToSpeed(NewData.Raw.cmWorldSpeedX, NewData.Raw.cmWorldSpeedY, NewData.Raw.cmWorldSpeedZ) * 3.6;
        }
        protected override FeedbackData GD_FeedbackData()
        {
            // Feedback is filled only while the game runs and a previous sample exists; otherwise
            // a FeedbackData with only DefaultMaxSpeed 150 set is returned.
            bool isCarInTrack = data.GameRunning && data.GameOldData != null;
            FeedbackData ret = new FeedbackData { DefaultMaxSpeed = 150 };
            if (isCarInTrack)
            {
                // The raw data object is read as a CMPacket for the suspension and wheel-speed
                // fields; every other field comes from NewData.Raw.
                var carPacket = data.NewData.GetRawDataObject() as CMPacket;

                // These velocities are taken front-left, front-right, rear-left, rear-right; the
                // scaled array divides by 2000 (1000 becomes 0.5) while SuspensionVelocityMs keeps
                // the raw value.
                double[] ssv = new double[] { carPacket.sSuspensionVelocityFrontLeft, carPacket.sSuspensionVelocityFrontRight, carPacket.sSuspensionVelocityRearLeft, carPacket.sSuspensionVelocityRearRight };
                for (int i = 0; i < 4; i++)
                {
                    ret.SuspensionVelocity[i] = ssv[i] / 2000f;
                    ret.SuspensionVelocityMs[i] = ssv[i];
                }
                for (int i = 0; i < 4; i++)
                {
                    // (i + 2) % 4 maps feedback indexes 0, 1, 2, 3 to game indexes 2, 3, 0, 1,
                    // swapping the front and rear pairs to match the game's rear-first arrays.
                    ret.WheelSlip[i] = this.NewData.Raw.PacketMotionData.m_wheelSlip[(i + 2) % 4];
                }
                for (int i = 0; i < 4; i++)
                {
                    // Surface codes 7 and 4 set the grass-or-gravel flag, code 1 sets the kerb
                    // flag, and rumble is 1 for any of the three codes and 0 otherwise.
                    ret.WheelInGrassOrGravel[i] = (this.NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 7) || (this.NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 4);
                    ret.WheelRumble[i] = (this.NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 7) || (this.NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 4) || (this.NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 1) ? 1 : 0;
                    ret.WheelsOnKerbs[i] = (this.NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 1);
                }
                // Wheel speeds are multiplied by 3.6, so 50 becomes 180.
                float[] wSpeeds = new float[] { carPacket.sWheelSpeedFrontLeft, carPacket.sWheelSpeedFrontRight, carPacket.sWheelSpeedRearLeft, carPacket.sWheelSpeedRearRight };
                for (int i = 0; i < 4; i++)
                {
                    ret.WheelSpeed[i] = wSpeeds[i] * 3.6;
                }

                // Local velocity is derived from the player's world velocity together with the
                // car's forward and right direction vectors.
                ret.LocalVelocity = CarMotionDataHelper.GetLocalVelocityFromCarMotionData(
                    this.NewData.Raw.PlayerMotionData.m_worldVelocityX, this.NewData.Raw.PlayerMotionData.m_worldVelocityY, this.NewData.Raw.PlayerMotionData.m_worldVelocityZ,
                    this.NewData.Raw.PlayerMotionData.m_worldForwardDirX, this.NewData.Raw.PlayerMotionData.m_worldForwardDirY, this.NewData.Raw.PlayerMotionData.m_worldForwardDirZ,
                    this.NewData.Raw.PlayerMotionData.m_worldRightDirX, this.NewData.Raw.PlayerMotionData.m_worldRightDirY, this.NewData.Raw.PlayerMotionData.m_worldRightDirZ);
            }
            return ret;
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            // Declares which feedback channels the getters supply: gear grinding and wheel RPS are
            // false, all others true, and the contextual flag does not change the result.
            return new FeedbackCapabilities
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
        /// Yaw calibration is requested for this game, alongside the yaw offset applied in
        /// GD_OrientationYaw.
        /// </summary>
        public override bool UseYawCalibration()
        {
            return true;
        }

        protected override double GD_OrientationPitch()
        {
            // Radians become degrees with the sign flipped: a game pitch of 0.1 rad gives about
            // -5.73 degrees.
            return -GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_pitch);
        }

        protected override double GD_OrientationRoll()
        {
            // Roll keeps the game's sign, unlike pitch and yaw.
            return GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_roll);
        }

        protected override double GD_OrientationYaw()
        {
            // Yaw is negated and shifted by -90 degrees: a game yaw of 0 gives -90, and pi/2 gives
            // -180.
            return -GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_yaw) - 90;
        }

        protected override double? GD_AccelerationSway()
        {
            // G-forces become m/s² by multiplying by standard gravity 9.80665; 1.5 g lateral gives
            // about 14.71.
            return NewData.Raw.PlayerMotionData.m_gForceLateral * 9.80665;
        }

        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.PlayerMotionData.m_gForceVertical * 9.80665;
        }

        protected override double? GD_AccelerationSurge()
        {
            // Surge flips the game's longitudinal sign, so 1 g becomes -9.80665.
            return -NewData.Raw.PlayerMotionData.m_gForceLongitudinal * 9.80665;
        }

        protected override double GD_TrackPositionPercent()
        {
            // Returns a fraction rather than a percent: 2500 m into a 5000 m lap gives 0.5.
            return NewData.Raw.PlayerLapData.m_lapDistance / NewData.Raw.PacketSessionData.m_trackLength;
        }

        /// <summary>
        /// Nothing needs preparing before the getters run; each one reads NewData.Raw directly.
        /// </summary>
        protected override void PreParseData()
        {
        }

        protected override int GD_DRSAvailable()
        {
            // Any non-zero DRS-allowed value reports 1, otherwise 0.
            return NewData.Raw.PlayerCarStatusData.m_drsAllowed > 0 ? 1 : 0;
        }

        protected override int GD_DRSEnabled()
        {
            // DRS enabled comes from the telemetry packet, while availability above comes from car
            // status.
            return NewData.Raw.PlayerCarTelemetryData.m_drs > 0 ? 1 : 0;
        }

        protected override double GD_TrackLength()
        {
            return NewData.Raw.PacketSessionData.m_trackLength;
        }

        protected override double? GD_EstimatedFuelRemaingLaps()
        {
            // Fuel laps are shifted by the distance driven since lap one, measured in laps. For
            // example, 5 fuel laps, 3 completed laps, 2500 of 5000 m driven gives 5 - (3 + 0.5) =
            // 1.5. A negative lap distance is clamped to 0, and a track length below 1 is clamped
            // to 1 so the division cannot hit zero. When the total lap count is 99, the game value
            // passes through unchanged.
            return  NewData.Raw.PlayerCarStatusData.m_fuelRemainingLaps + (GD_TotalLaps() == 99 ? 0 : -(GD_CompletedLaps() + Math.Max(0, NewData.Raw.PlayerLapData.m_lapDistance) / (Math.Max(1, (int)NewData.Raw.PacketSessionData.m_trackLength))));
        }

        /// <summary>
        /// Milliseconds become seconds, so 31250 ms gives 31.25 s.
        /// </summary>
        protected override TimeSpan? GD_Sector1Time()
        {
            return TimeSpan.FromSeconds(NewData.Raw.PlayerLapData.m_sector1TimeInMS / 1000.0);
        }

        protected override TimeSpan? GD_Sector2Time()
        {
            // Sector 2 is reported cumulatively from lap start: 30000 ms and 25000 ms give 55 s.
            // Until the game reports a positive sector-2 time the result is null.
            if (NewData.Raw.PlayerLapData.m_sector2TimeInMS > 0)
            {
                return TimeSpan.FromSeconds(NewData.Raw.PlayerLapData.m_sector1TimeInMS / 1000.0 + NewData.Raw.PlayerLapData.m_sector2TimeInMS / 1000.0);
            }
            else
            {
                return null;
            }
        }

        [NotAvailable]
        protected override int GD_ABSActive()
        {
            return 0;
        }

        protected override int GD_ABSLevel()
        {
            // The ABS setting is reduced to on (1) or off (0).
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

        protected override TimeSpan GD_BestLapTime()
        {
            // Uses the player car index from the car-setup packet header; when no best lap is
            // recorded GetBestLapTimeMS yields 0 ms.
            return TimeSpan.FromMilliseconds(GetBestLapTimeMS(NewData.Raw.PacketCarSetupData.m_header.m_playerCarIndex));
        }

        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            // Inner temperature reads game index 2 for front left; the middle and outer getters
            // fall back to the surface temperature of the same wheel.
            return NewData.Raw.PlayerCarTelemetryData.m_tyresInnerTemperature[2];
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

        /// <summary>
        /// The brake value is multiplied by 100 to give a percentage; clutch and throttle use the
        /// same scaling.
        /// </summary>
        protected override double GD_Brake() { return NewData.Raw.PlayerCarTelemetryData.m_brake * 100; }

        protected override double? GD_BrakeBias()
        {
            // Brake bias is read from the player's car setup rather than the status packet.
            return NewData.Raw.PlayerCarSetup.m_brakeBias;
        }

        protected override double GD_ERSMax()
        {
            // ERS capacity is a fixed constant; GD_ERSStored reports the store's energy on the
            // same scale.
            return 4000000;
        }

        protected override double GD_ERSStored() { return NewData.Raw.PlayerCarStatusData.m_ersStoreEnergy; }
        protected override double GD_BrakeTemperatureFrontLeft() { return NewData.Raw.PlayerCarTelemetryData.m_brakesTemperature[2]; }
        protected override double GD_BrakeTemperatureFrontRight() { return NewData.Raw.PlayerCarTelemetryData.m_brakesTemperature[3]; }
        protected override double GD_BrakeTemperatureRearLeft() { return NewData.Raw.PlayerCarTelemetryData.m_brakesTemperature[0]; }
        protected override double GD_BrakeTemperatureRearRight() { return NewData.Raw.PlayerCarTelemetryData.m_brakesTemperature[1]; }
        protected override double GD_TyrePressureFrontLeft() { return NewData.Raw.PlayerCarTelemetryData.m_tyresPressure[2]; }
        protected override double GD_TyrePressureFrontRight() { return NewData.Raw.PlayerCarTelemetryData.m_tyresPressure[3]; }
        protected override double GD_TyrePressureRearLeft() { return NewData.Raw.PlayerCarTelemetryData.m_tyresPressure[0]; }
        protected override double GD_TyrePressureRearRight() { return NewData.Raw.PlayerCarTelemetryData.m_tyresPressure[1]; }
        /// <summary>
        /// World position is returned in X, Y, Z order, the same layout used for opponent
        /// coordinates.
        /// </summary>
        protected override double[] GD_CarCoordinates() { return new double[] { NewData.Raw.PlayerMotionData.m_worldPositionX, NewData.Raw.PlayerMotionData.m_worldPositionY, NewData.Raw.PlayerMotionData.m_worldPositionZ }; }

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
        /// The car model is the team name looked up from the participant's team id.
        /// </summary>
        protected override string GD_CarModel() { return F12022Strings.GetTeamName(NewData.Raw.PlayerParticipantData.m_teamId); }
        protected override double GD_Clutch() { return NewData.Raw.PlayerCarTelemetryData.m_clutch * 100; }
        /// <summary>
        /// The current lap number starts at 1, so lap 1 yields 0 completed laps and lap 4 yields 3.
        /// </summary>
        protected override int GD_CompletedLaps() { return NewData.Raw.PlayerLapData.m_currentLapNum - 1; }
        protected override TimeSpan GD_CurrentLapTime() { 
            return TimeSpanFromMilliseconds(NewData.Raw.PlayerLapData.m_currentLapTimeInMS); }
        /// <summary>
        /// The game's sector index starts at 0; adding 1 turns sector 0 into 1.
        /// </summary>
        protected override int GD_CurrentSectorIndex() { return NewData.Raw.PlayerLapData.m_sector + 1; }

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
        protected override double GD_OilPressure() { return 0; }
        /// <summary>
        /// Oil temperature is taken from the engine temperature field.
        /// </summary>
        protected override double GD_OilTemperature() { return NewData.Raw.PlayerCarTelemetryData.m_engineTemperature; }

        [NotAvailable]
        protected override double GD_WaterTemperature() { return 0; }

        [NotAvailable]
        protected override double GD_EngineTorque() { return 0; }

        [NotAvailable]
        protected override int GD_Flag_Black() { return 0; }

        [NotAvailable]
        protected override int GD_Flag_Orange() { return 0; }
        /// <summary>
        /// m_vehicleFiaFlags value 2 sets blue, 1 sets green and 3 sets yellow; any other value
        /// leaves all three at 0.
        /// </summary>
        protected override int GD_Flag_Blue() { return NewData.Raw.PlayerCarStatusData.m_vehicleFiaFlags == 2 ? 1 : 0; }
        protected override int GD_Flag_Green() { return NewData.Raw.PlayerCarStatusData.m_vehicleFiaFlags == 1 ? 1 : 0; }
        [NotAvailable]
        protected override int GD_Flag_Checkered() { return 0; }

        [NotAvailable]
        protected override int GD_Flag_White()
        {
            return 0;
        }

        protected override int GD_Flag_Yellow() { return NewData.Raw.PlayerCarStatusData.m_vehicleFiaFlags == 3 ? 1 : 0; }
        protected override double GD_Fuel() { return NewData.Raw.PlayerCarStatusData.m_fuelInTank; }
        protected override double GD_Throttle() { return NewData.Raw.PlayerCarTelemetryData.m_throttle * 100; }
        protected override string GD_Gear() { return datareader.GetGear(NewData.Raw.PlayerCarTelemetryData.m_gear, true); }
        /// <summary>
        /// Pit and pit lane both report 1 for any non-zero pit status; the opponent list separates
        /// them with &gt; 1 and &gt; 0.
        /// </summary>
        protected override int GD_IsInPit() { return NewData.Raw.PlayerLapData.m_pitStatus > 0 ? 1 : 0; }
        protected override int GD_IsInPitLane() { return NewData.Raw.PlayerLapData.m_pitStatus > 0 ? 1 : 0; }
        protected override TimeSpan GD_LastLapTime() { 
            return TimeSpanFromMilliseconds(NewData.Raw.PlayerLapData.m_lastLapTimeInMS); }
        protected override double GD_MaxFuel() { return NewData.Raw.PlayerCarStatusData.m_fuelCapacity; }
        /// <summary>
        /// The max RPM is cast to int and negative values clamp to 0.
        /// </summary>
        protected override double GD_MaxRpm() { return Math.Max(0, (int)NewData.Raw.PlayerCarStatusData.m_maxRPM); }

        [NotAvailable]
        protected override double GD_MaxTurbo() { return 0; }
        protected override int GD_PitLimiterOn() { return NewData.Raw.PlayerCarStatusData.m_pitLimiterStatus > 0 ? 1 : 0; }
        protected override int GD_Position() { return NewData.Raw.PlayerLapData.m_carPosition; }
        protected override double GD_RoadTemperature() { return NewData.Raw.PacketSessionData.m_trackTemperature; }
        protected override double GD_Rpms() { return NewData.Raw.PlayerCarTelemetryData.m_engineRPM; }
        protected override TimeSpan GD_SessionTimeLeft()
        {
            return TimeSpan.FromSeconds(NewData.Raw.PacketSessionData.m_sessionTimeLeft);
        }
        protected override string GD_SessionTypeName() { 
            // Session enum values map to display names; UNKNOWN and any value not listed give
            // "unknown".
            switch (NewData.Raw.PacketSessionData.m_sessionType)
            {
                case PacketSessionData.Session.Type.UNKNOWN:
                    return "unknown";
                case PacketSessionData.Session.Type.PRACTICE1:
                    return "Practice 1";
                case PacketSessionData.Session.Type.PRACTICE2:
                    return "Practice 2";
                case PacketSessionData.Session.Type.PRACTICE3:
                    return "Practice 3";
                case PacketSessionData.Session.Type.SHORT_PRACTICE:
                    return "Short Practice";
                case PacketSessionData.Session.Type.QUALIFYING1:
                    return "Qualifying 1";
                case PacketSessionData.Session.Type.QUALIFYING2:
                    return "Qualifying 2";
                case PacketSessionData.Session.Type.QUALIFYING3:
                    return "Qualifying 3";
                case PacketSessionData.Session.Type.SHORT_QUALIFYING:
                    return "Short Qualifying";
                case PacketSessionData.Session.Type.OSQ:
                    return "OSQ";
                case PacketSessionData.Session.Type.RACE:
                    return "Race";
                case PacketSessionData.Session.Type.RACE2:
                    return "Race 2";
                case PacketSessionData.Session.Type.RACE3:
                    return "Race 3";
                case PacketSessionData.Session.Type.TIME_TRIAL:
                    return "Time Trial";
                default:
                    return "unknown";
            }            
        }
        protected override double GD_SpeedKmh() { return NewData.Raw.PlayerCarTelemetryData.m_speed; }
        /// <summary>
        /// TC active is 1 for any non-zero traction-control setting, while GD_TCLevel returns the
        /// setting itself.
        /// </summary>
        protected override int GD_TCActive() { return NewData.Raw.PlayerCarStatusData.m_tractionControl > 0 ? 1 : 0; }
        protected override int GD_TCLevel() { return NewData.Raw.PlayerCarStatusData.m_tractionControl; }
        /// <summary>
        /// The raw total lap count; GD_EstimatedFuelRemaingLaps treats a value of 99 specially.
        /// </summary>
        protected override int GD_TotalLaps() { return (NewData.Raw.PacketSessionData.m_totalLaps); }

        [NotAvailable]
        protected override string GD_TrackConfig()
        {
            return null;
        }

        /// <summary>
        /// The track name is looked up from the session's track id.
        /// </summary>
        protected override string GD_TrackName() { return F12022Strings.GetTrackName(NewData.Raw.PacketSessionData.m_trackId); }

        [NotAvailable]
        protected override double GD_Turbo()
        {
            return 0;
        }

        /// <summary>
        /// Surface temperatures use the rear-first indexing and also back the middle and outer
        /// tyre-temperature getters.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeft() { return NewData.Raw.PlayerCarTelemetryData.m_tyresSurfaceTemperature[2]; }
        protected override double GD_TyreTemperatureFrontRight() { return NewData.Raw.PlayerCarTelemetryData.m_tyresSurfaceTemperature[3]; }
        protected override double GD_TyreTemperatureRearLeft() { return NewData.Raw.PlayerCarTelemetryData.m_tyresSurfaceTemperature[0]; }
        protected override double GD_TyreTemperatureRearRight() { return NewData.Raw.PlayerCarTelemetryData.m_tyresSurfaceTemperature[1]; }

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

        /// <summary>
        /// Wear is turned into remaining tyre: a game wear of 20 gives 80.
        /// </summary>
        protected override double GD_TyreWearFrontLeft() { return 100 - NewData.Raw.PlayerCarDamageData.m_tyresWear[2]; }
        protected override double GD_TyreWearFrontRight() { return 100 - NewData.Raw.PlayerCarDamageData.m_tyresWear[3]; }
        protected override double GD_TyreWearRearLeft() { return 100 - NewData.Raw.PlayerCarDamageData.m_tyresWear[0]; }
        protected override double GD_TyreWearRearRight() { return 100 - NewData.Raw.PlayerCarDamageData.m_tyresWear[1]; }

        protected override F12022TelemetryContainerEx GetNewRawData()
        {
            // Each new sample wraps the reader's LatestData in a fresh container, which becomes
            // NewData for the getters.
            return new F12022TelemetryContainerEx(datareader.LatestData);
        }

        /// <summary>
        /// Each char is cut to its low byte, the bytes are decoded as UTF-8 and the text ends at
        /// the first NUL: {'A','b','c','\0','\0'} gives "Abc". A null array returns null.
        /// </summary>
        public string GetName(char[] data)
        {
            if (data == null)
            {
                return null;
            }
            return (Encoding.UTF8.GetString(data.Select(i => (byte)i).ToArray()) ?? "").Split('\0')[0];
        }

        /// <summary>
        /// A car missing from PacketSessionHistoryData gets a default entry with best-lap number
        /// 255 and no lap array, which falls through to 0.
        /// </summary>
        private float GetBestLapTimeMS(int carIdx)
        {
            var sessionHistoryData = NewData.Raw.PacketSessionHistoryData.GetValueOrDefault(carIdx, new PacketSessionHistoryData { m_bestLapTimeLapNum = 255 });
            // The best-lap number counts from 1, so it must be positive and below the array
            // length; best lap 3 reads index 2.
            if (sessionHistoryData.m_lapHistoryData != null && sessionHistoryData.m_bestLapTimeLapNum > 0 && sessionHistoryData.m_lapHistoryData.Length > sessionHistoryData.m_bestLapTimeLapNum)
            {
                return sessionHistoryData.m_lapHistoryData[sessionHistoryData.m_bestLapTimeLapNum - 1].m_lapTimeInMS;
            }
            // 0 ms stands for no known best lap and is passed on as a zero TimeSpan.
            return 0;
        }

        /// <summary>
        /// Each participant slot is read by the same index from the status, lap, telemetry and
        /// motion arrays, so those arrays must be at least as long as the participant array.
        /// </summary>
        protected override List<Opponent> GD_Opponents()
        {
            List<Opponent> Opponents = new List<Opponent>();
            for (int i = 0; i < NewData.Raw.PacketParticipantsData.m_participants.Length; i++)
            {
                var car = NewData.Raw.PacketCarStatusData.m_carStatusData[i];
                var lapData = NewData.Raw.PacketLapData.m_lapData[i];
                var telemetry = NewData.Raw.PacketCarTelemetryData.m_carTelemetryData[i];
                var motionData = NewData.Raw.PacketMotionData.m_carMotionData[i];
                var participantData = NewData.Raw.PacketParticipantsData.m_participants[i];
                LapHistoryData? personalBestLapHistoryData = null;
                LapHistoryData? lastLapHistoryData = null;
                LapHistoryData? currentLapHistoryData = null;
                // Session history is optional per car; without it the best, last and current
                // sector-time sources all stay null.
                if (NewData.Raw.PacketSessionHistoryData.TryGetValue(i, out var sessionHistoryData))
                {
                    if (sessionHistoryData.m_numLaps > 1)
                    {
                        if (sessionHistoryData.m_bestLapTimeLapNum > 0 && sessionHistoryData.m_lapHistoryData.Length > sessionHistoryData.m_bestLapTimeLapNum)
                        {
                            personalBestLapHistoryData = sessionHistoryData.m_lapHistoryData[sessionHistoryData.m_bestLapTimeLapNum - 1];
                        }
                        // m_numLaps counts the lap in progress, so with 5 laps the current lap is
                        // index 4 and the last finished lap index 3; a last lap needs at least two
                        // laps.
                        if (sessionHistoryData.m_numLaps > 1 && sessionHistoryData.m_lapHistoryData.Length > sessionHistoryData.m_numLaps)
                        {
                            lastLapHistoryData = sessionHistoryData.m_lapHistoryData[sessionHistoryData.m_numLaps - 2];
                        }
                    }
                    // The current lap needs at least one lap of history and an array longer than
                    // the lap count.
                    if (sessionHistoryData.m_numLaps >= 1 && sessionHistoryData.m_numLaps >= 1 && sessionHistoryData.m_lapHistoryData.Length > sessionHistoryData.m_numLaps)
                    {
                        currentLapHistoryData = sessionHistoryData.m_lapHistoryData[sessionHistoryData.m_numLaps - 1];
                    }
                }
                // Slots with race number 0 or a world position of exactly (0, 0, 0) are left out
                // of the list.
                if (participantData.m_raceNumber != 0)
                {
                    if (motionData.m_worldPositionX != 0 || motionData.m_worldPositionY != 0 || motionData.m_worldPositionZ != 0)
                    {
                        // Id is the slot index as text and IsPlayer compares it with the player
                        // index from the lap-data header; TrackPositionPercent is a fraction like
                        // GD_TrackPositionPercent; current-lap sector times pass only the first
                        // two splits; front and rear compounds both come from the single visual
                        // compound.
                        Opponents.Add(new Opponent
                        {
                            CarName = F12022Strings.GetTeamName(participantData.m_teamId),
                            BestLapTime = TimeSpanFromMilliseconds(GetBestLapTimeMS(i)),
                            LastLapTime = TimeSpanFromMilliseconds(lapData.m_lastLapTimeInMS),
                            Coordinates = new double[] { motionData.m_worldPositionX, motionData.m_worldPositionY, motionData.m_worldPositionZ },
                            Position = lapData.m_carPosition,
                            IsPlayer = i == NewData.Raw.PacketLapData.m_header.m_playerCarIndex,
                            Name = GetName(participantData.m_name),
                            Id = i.ToString(),
                            IsCarInPit = lapData.m_pitStatus > 1,
                            IsCarInPitLane = lapData.m_pitStatus > 0,
                            CurrentLap = lapData.m_currentLapNum,
                            TrackPositionPercent = lapData.m_lapDistance / GD_TrackLength(),
                            Speed = telemetry.m_speed,
                            CarClass = null,
                            CarNumber = $"{participantData.m_raceNumber}",
                            BestLapSectorTimes = SectorTimes.FromMillisecondsSplits(personalBestLapHistoryData?.m_sector1TimeInMS, personalBestLapHistoryData?.m_sector2TimeInMS, personalBestLapHistoryData?.m_sector3TimeInMS),
                            LastLapSectorTimes = SectorTimes.FromMillisecondsSplits(lastLapHistoryData?.m_sector1TimeInMS, lastLapHistoryData?.m_sector2TimeInMS, lastLapHistoryData?.m_sector3TimeInMS),
                            CurrentLapSectorTimes = SectorTimes.FromMillisecondsSplits(currentLapHistoryData?.m_sector1TimeInMS, currentLapHistoryData?.m_sector2TimeInMS),
                            CurrentLapTime = TimeSpan.FromMilliseconds(lapData.m_currentLapTimeInMS),
                            CurrentSector = (lapData.m_sector + 1),
                            FrontTyreCompoundGameCode = ToCompoundName(car.m_visualTyreCompound, NewData.Raw.PacketSessionData.m_formula),
                            RearTyreCompoundGameCode = ToCompoundName(car.m_visualTyreCompound, NewData.Raw.PacketSessionData.m_formula),
                            FrontTyreCompound = ToCompound(car.m_visualTyreCompound, NewData.Raw.PacketSessionData.m_formula),
                            RearTyreCompound = ToCompound(car.m_visualTyreCompound, NewData.Raw.PacketSessionData.m_formula),
                        }); ;
                    }
                }
            }
            return Opponents;
        }

        private string ToCompoundName(int m_tyreCompound, byte era)
        {
            // Formula byte 2 selects the second table; any other value uses the first.
            if (era == 2)
                return F2_19Compounds.ToCompoundName(m_tyreCompound);
            return F1Compounds.ToCompoundName(m_tyreCompound);
        }
        private string ToCompound(int m_tyreCompound, byte era)
        {
            // Same formula choice as ToCompoundName, but asks the table for its compound value
            // instead of the name.
            if (era == 2)
                return F2_19Compounds.ToCompound(m_tyreCompound);
            return F1Compounds.ToCompound(m_tyreCompound);
        }
    }
}
