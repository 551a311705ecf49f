/*
 * Turns the game's UDP telemetry into the GameManagerBase getters. An F12025TelemetryReader is
 * created with the port given to UDPPort and collects packets. GetNewRawData wraps the reader's
 * latest data in an F12025TelemetryContainerEx, and most GD_ methods read one field of NewData.Raw
 * for the player car, converting units or indices on the way. Per-wheel arrays from the game are
 * read as 0 rear left, 1 rear right, 2 front left and 3 front right, as the tyre, brake and
 * pressure getters show. GD_FeedbackData and GD_Opponents build composite results from several
 * packets, and the latter pairs per-car arrays by the same car index.
 */
using LorvoTro.F12025;
using LorvoTro.F12025.Packets;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TaltaZa;
using TaltaZa.Extensions;

namespace LorvoTro
{
    [GameInstallManager(typeof(CodemastersF12025InstallManager))]
    public class CodemastersF12025Manager : GameManagerBase<F12025TelemetryContainerEx, F12025TelemetryReader>, IUDPGame
    {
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
        /// Any nonzero m_isSpectating counts as spectating.
        /// </summary>
        public override bool IsSpectating() => NewData.Raw.PacketSessionData.m_isSpectating > 0;

        /// <summary>
        /// Each entry is a comma-separated triple of game tyre code, compound name and short name,
        /// handed to CompoundMapping.ToCompoundMapper. ToCompoundName and ToCompound use this table
        /// whenever the session's m_formula is anything other than 2.
        /// </summary>
        CompoundMapping F1Compounds = CompoundMapping.ToCompoundMapper(new string[]
            {
                "16,soft,s",
                "17,medium,m",
                "18,hard,h",
                "7,inter,i",
                "8,wet,w"
            });
        /// <summary>
        /// This table is used only when m_formula equals 2, and its codes (15 and 19 to 22) differ
        /// from those in F1Compounds.
        /// </summary>
        CompoundMapping F2_19Compounds = CompoundMapping.ToCompoundMapper(new string[]
            {
                "15,wet,w",
                "19,super soft,ss",
                "20,soft,s",
                "21,medium,m",
                "22,hard,h"
            });

        /// <summary>
        /// The engine map is reported as the player car's m_fuelMix value.
        /// </summary>
        protected override int? GD_EngineMap() => NewData.Raw.PlayerCarStatusData.m_fuelMix;

        /// <summary>
        /// Reading returns the current reader's port. Writing replaces the reader with a new one
        /// constructed with the given port.
        /// </summary>
        public override int UDPPort
        {
            get { return datareader.port; }
            set
            {

                // Starts empty, so the first assignment, with no reader yet, creates a reader with
                // no forward targets.
                var ips = new List<System.Net.IPEndPoint>();
                if (datareader != null)
                {
                    // The old reader is disposed before its replacement is built. Its
                    // UDPForwardTargets list is carried over, so forwarding continues after the
                    // port changes.
                    datareader.Dispose();
                    ips = datareader.UDPForwardTargets;
                }

                datareader = new F12025TelemetryReader(value) { UDPForwardTargets = ips };
            }
        }
        /// <summary>
        /// Builds a separate reader for the given port without touching datareader. The caller owns
        /// the returned IDisposable and is responsible for disposing it.
        /// </summary>
        public IDisposable GetNewReader(int port) => new F12025TelemetryReader(port);

        public CodemastersF12025Manager() : base() { }

        /// <summary>
        /// The null-conditional call lets Exit run even if no reader was ever created.
        /// </summary>
        public override void Exit() => datareader?.Dispose();

        /// <summary>
        /// Menu and race state are not detected: the manager always reports not in menus and,
        /// below, always in race.
        /// </summary>
        protected override bool IsGameInMenus() => false;
        /// <summary>
        /// Fills a fresh container through SharedMemoryHelper.FillSharedMemory. That method takes
        /// its argument as a ref object, hence the boxed local.
        /// </summary>
        public override F12025TelemetryContainerEx GetDataSample()
        {
            var sample = new F12025TelemetryContainerEx();
            object boxedSample = sample;
            SharedMemoryHelper.FillSharedMemory(ref boxedSample);
            return sample;
        }
        public override bool IsGameInRace() => true;

        /// <summary>
        /// Decodes the reader's last button status through the shared FI20XXCommon helper, using
        /// the Buttons enum to name the pressed buttons.
        /// </summary>
        public override List<string> GetGameReportedPressedButtons() => FI20XXCommon.GetGameReportedPressedButtons<Buttons>(datareader.GetLastButtonStatus());

        /// <summary>
        /// Pause is inferred from silence: if no packet arrived in the last 0.5 seconds, the game
        /// counts as paused. A stalled stream and a real pause therefore look the same.
        /// </summary>
        protected override bool IsGamePaused() => (DateTime.Now - datareader.LastDataReceived).TotalSeconds > 0.5;

        protected override bool IsGameRunning() => datareader.IsRunning;

        /// <summary>
        /// Combines the three world speed components through FeedbackData.ToSpeed and multiplies by
        /// 3.6, the metres-per-second to km/h factor. For example, 50 becomes 180.
        /// </summary>
        protected override double? GD_GroundSpeedKmH() => FeedbackData.ToSpeed(
            NewData.Raw.cmWorldSpeedX,
            NewData.Raw.cmWorldSpeedY,
            NewData.Raw.cmWorldSpeedZ

            ) * 3.6;

        /// <summary>
        /// Builds the force-feedback snapshot. Without a running game and a previous sample, only
        /// DefaultMaxSpeed is set and nothing else is filled.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            var running = data.GameRunning && data.GameOldData != null;
            var ffb = new FeedbackData
            {
                DefaultMaxSpeed = 150,
            };
            if (running)
            {
                // Suspension velocity and wheel speed come from the CMPacket view of the raw data,
                // while slip, surface and motion values are read from NewData.Raw.
                var new_packet = data.NewData.GetRawDataObject() as CMPacket;

                // Wheel order here is front left, front right, rear left, rear right.
                // SuspensionVelocity gets the raw value divided by 2000 and SuspensionVelocityMs
                // the raw value unchanged, so a raw 1000 gives 0.5 and 1000.
                double[] temp = { new_packet.sSuspensionVelocityFrontLeft, new_packet.sSuspensionVelocityFrontRight, new_packet.sSuspensionVelocityRearLeft, new_packet.sSuspensionVelocityRearRight };
                for (int i = 0; i < 4; i++)
                {
                    ffb.SuspensionVelocity[i] = temp[i] / 2000.0;
                    ffb.SuspensionVelocityMs[i] = temp[i];
                }

                // (i + 2) % 4 maps feedback indices 0, 1, 2, 3 (front left, front right, rear
                // left, rear right) onto game indices 2, 3, 0, 1, matching the game's rear-first
                // wheel order.
                for (int i = 0; i < 4; i++)
                    ffb.WheelSlip[i] = NewData.Raw.PacketMotionExData.m_wheelSlipRatio[((i + 2) % 4)];

                for (int i = 0; i < 4; i++)
                {
                    // Surface codes 7 and 4 count as grass or gravel, and code 1 as kerb. Rumble
                    // is 1 for any of the three and 0 otherwise, so a kerb sets rumble without
                    // setting WheelInGrassOrGravel.
                    ffb.WheelInGrassOrGravel[i] = NewData.Raw.PlayerCarTelemetryData.m_surfaceType[((i + 2) % 4)] == 7 || NewData.Raw.PlayerCarTelemetryData.m_surfaceType[((i + 2) % 4)] == 4;
                    ffb.WheelRumble[i] = (NewData.Raw.PlayerCarTelemetryData.m_surfaceType[((i + 2) % 4)] == 7 || NewData.Raw.PlayerCarTelemetryData.m_surfaceType[((i + 2) % 4)] == 4 || NewData.Raw.PlayerCarTelemetryData.m_surfaceType[((i + 2) % 4)] == 1 ? 1 : 0);
                    ffb.WheelsOnKerbs[i] = NewData.Raw.PlayerCarTelemetryData.m_surfaceType[((i + 2) % 4)] == 1;
                }

                float[] temp2 = { new_packet.sWheelSpeedFrontLeft, new_packet.sWheelSpeedFrontRight, new_packet.sWheelSpeedRearLeft, new_packet.sWheelSpeedRearRight };
                for (int i = 0; i < 4; i++)
                {
                    // Wheel speeds are scaled by the same 3.6 factor as ground speed, so 10
                    // becomes 36.
                    ffb.WheelSpeed[i] = temp2[i] * 3.6;
                }

                // Passes the player's world velocity together with the forward and right direction
                // vectors to CarMotionDataHelper to obtain the car-relative LocalVelocity.
                ffb.LocalVelocity = CarMotionDataHelper.GetLocalVelocityFromCarMotionData(
                    NewData.Raw.PlayerMotionData.m_worldVelocityX,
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
            return ffb;
        }

        /// <summary>
        /// Declares which feedback values this manager supplies. GearGrinding and WheelsRPS are
        /// false, and GD_FeedbackData never fills them, so a value newly filled there needs its
        /// flag turned on here.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual) => new FeedbackCapabilities()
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
        public override bool UseYawCalibration() => true;
        /// <summary>
        /// Pitch and yaw are negated after conversion from radians to degrees, while roll keeps its
        /// sign.
        /// </summary>
        protected override double GD_OrientationPitch() => -GameReaderCommon.GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_pitch);
        protected override double GD_OrientationRoll() => GameReaderCommon.GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_roll);
        /// <summary>
        /// Yaw is negated and shifted by -90 degrees. A game yaw of 0 gives -90, and a yaw of pi/2
        /// (90 degrees) gives -180.
        /// </summary>
        protected override double GD_OrientationYaw() => -GameReaderCommon.GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_yaw) - 90;

        /// <summary>
        /// G-force values are multiplied by standard gravity, 9.80665, to give m/s². Surge alone is
        /// negated, so a longitudinal reading of 1 g becomes -9.80665.
        /// </summary>
        protected override double? GD_AccelerationSway() => NewData.Raw.PlayerMotionData.m_gForceLateral * 9.80665;

        protected override double? GD_AccelerationHeave() => NewData.Raw.PlayerMotionData.m_gForceVertical * 9.80665;

        protected override double? GD_AccelerationSurge() => -NewData.Raw.PlayerMotionData.m_gForceLongitudinal * 9.80665;

        /// <summary>
        /// Fraction of the lap covered: 2500 m into a 5000 m lap gives 0.5. A zero or negative
        /// track length returns 0 instead of dividing.
        /// </summary>
        protected override double GD_TrackPositionPercent() => NewData.Raw.PacketSessionData.m_trackLength > 0 ? ((double)NewData.Raw.PlayerLapData.m_lapDistance / NewData.Raw.PacketSessionData.m_trackLength) : 0;

        /// <summary>
        /// Nothing is prepared before the getters run; they read NewData.Raw directly.
        /// </summary>
        protected override void PreParseData()
        {
        }

        /// <summary>
        /// DRS availability comes from the status packet and DRS engagement from the telemetry
        /// packet. Both collapse any nonzero value to 1.
        /// </summary>
        protected override int GD_DRSAvailable() => NewData.Raw.PlayerCarStatusData.m_drsAllowed > 0 ? 1 : 0;

        protected override int GD_DRSEnabled() => NewData.Raw.PlayerCarTelemetryData.m_drs > 0 ? 1 : 0;

        /// <summary>
        /// Opponents divide their lap distance by this value to get their TrackPositionPercent.
        /// </summary>
        protected override double GD_TrackLength() => NewData.Raw.PacketSessionData.m_trackLength;
        /// <summary>
        /// Outside sessions with 99 total laps, the progress already made through the race is
        /// subtracted from the game's fuel-laps figure. For example, with 5 laps of fuel, 3
        /// completed laps and 2500 m into a 5000 m lap, the result is 5 - (3 + 0.5) = 1.5. Negative
        /// lap distance before the line is clamped to 0, and the track length is clamped to at
        /// least 1 to avoid dividing by zero.
        /// </summary>
        protected override double? GD_EstimatedFuelRemaingLaps() => NewData.Raw.PlayerCarStatusData.m_fuelRemainingLaps +
            (GD_TotalLaps() == 99
            ? 0
            : -(GD_CompletedLaps() + Math.Max(0, NewData.Raw.PlayerLapData.m_lapDistance) / Math.Max(1, (int)NewData.Raw.PacketSessionData.m_trackLength)));

        /// <summary>
        /// Sector 1 is always returned, even while its time is still 0.
        /// </summary>
        protected override TimeSpan? GD_Sector1Time() => TimeSpan.FromSeconds(NewData.Raw.PlayerLapData.m_sector1TimeInMS() / 1000.0);

        /// <summary>
        /// The sector 2 time is cumulative, sector 1 plus sector 2: splits of 30000 ms and 25000 ms
        /// give 55 seconds. It stays null until sector 2 has a positive time.
        /// </summary>
        protected override TimeSpan? GD_Sector2Time() => NewData.Raw.PlayerLapData.m_sector2TimeInMS() > 0 ? TimeSpan.FromSeconds(NewData.Raw.PlayerLapData.m_sector1TimeInMS() / 1000.0 + NewData.Raw.PlayerLapData.m_sector2TimeInMS() / 1000.0) : null;

        [NotAvailable]
        protected override int GD_ABSActive() => 0;

        /// <summary>
        /// ABS level is reported as on or off: any nonzero m_antiLockBrakes gives 1.
        /// </summary>
        protected override int GD_ABSLevel() => NewData.Raw.PlayerCarStatusData.m_antiLockBrakes > 0 ? 1 : 0;

        [NotAvailable]
        protected override double GD_AirTemperature() => NewData.Raw.PacketSessionData.m_airTemperature;

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest() => null;

        /// <summary>
        /// The player index comes from the car setup packet's header and is looked up in the
        /// session history by GetBestLapTimeMS. If no usable history exists, the result is 0 ms.
        /// </summary>
        protected override TimeSpan GD_BestLapTime() => TimeSpan.FromMilliseconds(GetBestLapTimeMS(NewData.Raw.PacketCarSetupData.m_header.m_playerCarIndex));

        /// <summary>
        /// Only the inner temperature is read per corner; middle and outer fall back to the surface
        /// temperature getters. Indices follow the rear-first order: 2 front left, 3 front right, 0
        /// rear left, 1 rear right.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftInner() => NewData.Raw.PlayerCarTelemetryData.m_tyresInnerTemperature[2];
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftMiddle() => GD_TyreTemperatureFrontLeft();
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftOuter() => GD_TyreTemperatureFrontLeft();

        protected override double GD_TyreTemperatureFrontRightInner() => NewData.Raw.PlayerCarTelemetryData.m_tyresInnerTemperature[3];
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightMiddle() => GD_TyreTemperatureFrontRight();
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightOuter() => GD_TyreTemperatureFrontRight();

        protected override double GD_TyreTemperatureRearLeftInner() => NewData.Raw.PlayerCarTelemetryData.m_tyresInnerTemperature[0];
        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftMiddle() => GD_TyreTemperatureRearLeft();
        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftOuter() => GD_TyreTemperatureRearLeft();

        protected override double GD_TyreTemperatureRearRightInner() => NewData.Raw.PlayerCarTelemetryData.m_tyresInnerTemperature[1];
        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightMiddle() => GD_TyreTemperatureRearRight();
        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightOuter() => GD_TyreTemperatureRearRight();

        /// <summary>
        /// Pedal inputs are multiplied by 100, so a raw 0.5 reads 50.
        /// </summary>
        protected override double GD_Brake() => NewData.Raw.PlayerCarTelemetryData.m_brake * 100;

        protected override double? GD_BrakeBias() => NewData.Raw.PlayerCarSetup.m_brakeBias;

        /// <summary>
        /// ERS capacity is a fixed constant rather than a game reading, and GD_ERSStored's
        /// m_ersStoreEnergy is set against it.
        /// </summary>
        protected override double GD_ERSMax() => 4000000;

        protected override double GD_ERSStored() => NewData.Raw.PlayerCarStatusData.m_ersStoreEnergy;

        protected override double GD_BrakeTemperatureFrontLeft() => NewData.Raw.PlayerCarTelemetryData.m_brakesTemperature[2];

        protected override double GD_BrakeTemperatureFrontRight() => NewData.Raw.PlayerCarTelemetryData.m_brakesTemperature[3];

        protected override double GD_BrakeTemperatureRearLeft() => NewData.Raw.PlayerCarTelemetryData.m_brakesTemperature[0];

        protected override double GD_BrakeTemperatureRearRight() => NewData.Raw.PlayerCarTelemetryData.m_brakesTemperature[1];

        protected override double GD_TyrePressureFrontLeft() => NewData.Raw.PlayerCarTelemetryData.m_tyresPressure[2];

        protected override double GD_TyrePressureFrontRight() => NewData.Raw.PlayerCarTelemetryData.m_tyresPressure[3];

        protected override double GD_TyrePressureRearLeft() => NewData.Raw.PlayerCarTelemetryData.m_tyresPressure[0];

        protected override double GD_TyrePressureRearRight() => NewData.Raw.PlayerCarTelemetryData.m_tyresPressure[1];

        protected override double[] GD_CarCoordinates() => new double[3] { NewData.Raw.PlayerMotionData.m_worldPositionX, NewData.Raw.PlayerMotionData.m_worldPositionY, NewData.Raw.PlayerMotionData.m_worldPositionZ };

        [NotAvailable]
        protected override double GD_CarDamage1() => 0;

        [NotAvailable]
        protected override double GD_CarDamage2() => 0;
        [NotAvailable]
        protected override double GD_CarDamage3() => 0;
        [NotAvailable]
        protected override double GD_CarDamage4() => 0;
        [NotAvailable]
        protected override double GD_CarDamage5() => 0;

        /// <summary>
        /// The car model is the team name looked up from the player's m_teamId, the same string
        /// opponents receive as both CarName and CarClass.
        /// </summary>
        protected override string GD_CarModel() => F12025Strings.GetTeamName(NewData.Raw.PlayerParticipantData.m_teamId);

        protected override double GD_Clutch() => NewData.Raw.PlayerCarTelemetryData.m_clutch * 100;

        /// <summary>
        /// m_currentLapNum counts the lap in progress, so lap 4 means 3 completed laps and lap 1
        /// gives 0.
        /// </summary>
        protected override int GD_CompletedLaps() => NewData.Raw.PlayerLapData.m_currentLapNum - 1;

        protected override TimeSpan GD_CurrentLapTime() => TimeSpanFromMilliseconds(NewData.Raw.PlayerLapData.m_currentLapTimeInMS);

        /// <summary>
        /// m_sector is zero-based; adding 1 turns 0 into 1.
        /// </summary>
        protected override int GD_CurrentSectorIndex() => NewData.Raw.PlayerLapData.m_sector + 1;

        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest() => null;

        [NotAvailable]
        protected override double? GD_DeltaToSessionBest() => null;

        [NotAvailable]
        protected override double GD_OilPressure() => 0;

        /// <summary>
        /// Oil temperature is taken from the telemetry's engine temperature reading.
        /// </summary>
        protected override double GD_OilTemperature() => NewData.Raw.PlayerCarTelemetryData.m_engineTemperature;

        [NotAvailable]
        protected override double GD_WaterTemperature() => 0;

        [NotAvailable]
        protected override double GD_EngineTorque() => 0;

        [NotAvailable]
        protected override int GD_Flag_Black() => 0;
        [NotAvailable]
        protected override int GD_Flag_Orange() => 0;
        /// <summary>
        /// m_vehicleFIAFlags holds a single code: 1 sets green, 2 blue and 3 yellow. At most one of
        /// these flags is 1 at a time, and any other code leaves all three at 0.
        /// </summary>
        protected override int GD_Flag_Blue() => NewData.Raw.PlayerCarStatusData.m_vehicleFIAFlags == 2 ? 1 : 0;
        protected override int GD_Flag_Green() => NewData.Raw.PlayerCarStatusData.m_vehicleFIAFlags == 1 ? 1 : 0;
        [NotAvailable]
        protected override int GD_Flag_Checkered() => 0;
        [NotAvailable]
        protected override int GD_Flag_White() => 0;
        protected override int GD_Flag_Yellow() => NewData.Raw.PlayerCarStatusData.m_vehicleFIAFlags == 3 ? 1 : 0;

        protected override double GD_Fuel() => NewData.Raw.PlayerCarStatusData.m_fuelInTank;

        protected override double GD_Throttle() => NewData.Raw.PlayerCarTelemetryData.m_throttle * 100;
        /// <summary>
        /// Hands the raw gear to the reader's GetGear with true as the second argument and returns
        /// the string it produces.
        /// </summary>
        protected override string GD_Gear()
        {
            return datareader.GetGear(NewData.Raw.PlayerCarTelemetryData.m_gear, true);
        }

        /// <summary>
        /// Both pit getters treat any nonzero m_pitStatus as 1. GD_Opponents distinguishes them by
        /// requiring a status above 1 for IsCarInPit.
        /// </summary>
        protected override int GD_IsInPit() => NewData.Raw.PlayerLapData.m_pitStatus > 0 ? 1 : 0;

        protected override int GD_IsInPitLane() => NewData.Raw.PlayerLapData.m_pitStatus > 0 ? 1 : 0;

        protected override TimeSpan GD_LastLapTime() => TimeSpanFromMilliseconds(NewData.Raw.PlayerLapData.m_lastLapTimeInMS);

        protected override double GD_MaxFuel() => NewData.Raw.PlayerCarStatusData.m_fuelCapacity;

        /// <summary>
        /// The maximum RPM is cast to int and clamped at 0, so a negative reading reports 0.
        /// </summary>
        protected override double GD_MaxRpm() => Math.Max(0, (int)NewData.Raw.PlayerCarStatusData.m_maxRPM);
        [NotAvailable]
        protected override double GD_MaxTurbo() => 0;

        protected override int GD_PitLimiterOn() => NewData.Raw.PlayerCarStatusData.m_pitLimiterStatus > 0 ? 1 : 0;

        protected override int GD_Position() => NewData.Raw.PlayerLapData.m_carPosition;

        protected override double GD_RoadTemperature() => NewData.Raw.PacketSessionData.m_trackTemperature;

        protected override double GD_Rpms() => NewData.Raw.PlayerCarTelemetryData.m_engineRPM;

        /// <summary>
        /// m_sessionTimeLeft is read as a number of seconds.
        /// </summary>
        protected override TimeSpan GD_SessionTimeLeft() => TimeSpan.FromSeconds(NewData.Raw.PacketSessionData.m_sessionTimeLeft);

        protected override string GD_SessionTypeName()
        {
            // Maps the session type code to a display name. Code 0, codes 10 to 14 and anything
            // above 18 all give "unknown".
            switch (NewData.Raw.PacketSessionData.m_sessionType)
            {
                case 0:
                    return "unknown";
                case 1:
                    return "Practice 1";
                case 2:
                    return "Practice 2";
                case 3:
                    return "Practice 3";
                case 4:
                    return "Short Practice";
                case 5:
                    return "Qualifying 1";
                case 6:
                    return "Qualifying 2";
                case 7:
                    return "Qualifying 3";
                case 8:
                    return "Short Qualifying";
                case 9:
                    return "OSQ";
                case 15:
                    return "Race";
                case 16:
                    return "Race 2";
                case 17:
                    return "Race 3";
                case 18:
                    return "Time Trial";
                default:
                    return "unknown";
            }
        }

        protected override double GD_SpeedKmh() => NewData.Raw.PlayerCarTelemetryData.m_speed;

        protected override int GD_TCActive() => NewData.Raw.PlayerCarStatusData.m_tractionControl > 0 ? 1 : 0;

        protected override int GD_TCLevel() => NewData.Raw.PlayerCarStatusData.m_tractionControl;

        protected override int GD_TotalLaps() => NewData.Raw.PacketSessionData.m_totalLaps;

        [NotAvailable]
        protected override string GD_TrackConfig() => null;

        /// <summary>
        /// The track name stays null until the session reports a positive track length.
        /// </summary>
        protected override string GD_TrackName() => NewData.Raw.PacketSessionData.m_trackLength > 0 ? F12025Strings.GetTrackName(NewData.Raw.PacketSessionData.m_trackId) : null;

        [NotAvailable]
        protected override double GD_Turbo() => 0;

        protected override double GD_TyreTemperatureFrontLeft() => NewData.Raw.PlayerCarTelemetryData.m_tyresSurfaceTemperature[2];

        protected override double GD_TyreTemperatureFrontRight() => NewData.Raw.PlayerCarTelemetryData.m_tyresSurfaceTemperature[3];

        protected override double GD_TyreTemperatureRearLeft() => NewData.Raw.PlayerCarTelemetryData.m_tyresSurfaceTemperature[0];

        protected override double GD_TyreTemperatureRearRight() => NewData.Raw.PlayerCarTelemetryData.m_tyresSurfaceTemperature[1];

        [NotAvailable]
        protected override double GD_TyreDirtFrontLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtFrontRight() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtRearLeft() => 0;

        [NotAvailable]
        protected override double GD_TyreDirtRearRight() => 0;

        /// <summary>
        /// Wear is reported as 100 minus the game's figure, so a game value of 20 gives 80. The
        /// rear-first index order applies here too.
        /// </summary>
        protected override double GD_TyreWearFrontLeft() => (100.0 - NewData.Raw.PlayerCarDamageData.m_tyresWear[2]);

        protected override double GD_TyreWearFrontRight() => (100.0 - NewData.Raw.PlayerCarDamageData.m_tyresWear[3]);

        protected override double GD_TyreWearRearLeft() => (100.0 - NewData.Raw.PlayerCarDamageData.m_tyresWear[0]);

        protected override double GD_TyreWearRearRight() => (100.0 - NewData.Raw.PlayerCarDamageData.m_tyresWear[1]);

        /// <summary>
        /// Each call wraps the reader's LatestData in a new container.
        /// </summary>
        protected override F12025TelemetryContainerEx GetNewRawData() => new F12025TelemetryContainerEx(datareader.LatestData);

        /// <summary>
        /// Decodes the bytes as UTF-8 and keeps the text before the first NUL character, so "Abc"
        /// followed by zero padding gives "Abc". Null input returns null.
        /// </summary>
        public string GetName(byte[] data) => data == null ? null : (Encoding.UTF8.GetString(data) ?? "").Split(char.MinValue)[0];
        /// <summary>
        /// Returns a car's best lap time in milliseconds. It returns 0 when the car has no session
        /// history, no lap array, or a best-lap number that is 0 or not below the array length.
        /// </summary>
        private float GetBestLapTimeMS(int carIdx)
        {
            // The fallback entry has a null lap array and best-lap number 255, so a car without
            // history fails the check below and yields 0.
            var lastLap = NewData.Raw.PacketSessionHistoryData.GetValueOrDefault(carIdx, new PacketSessionHistoryData() { m_bestLapTimeLapNum = 255 });

            if (lastLap.m_lapHistoryData != null && lastLap.m_bestLapTimeLapNum > 0 && lastLap.m_lapHistoryData.Length > lastLap.m_bestLapTimeLapNum)
            {
                // Lap numbers are one-based, so best lap 3 reads array index 2.
                return lastLap.m_lapHistoryData[lastLap.m_bestLapTimeLapNum - 1].m_lapTimeInMS;
            }
            return 0;
        }


        /// <summary>
        /// Builds one Opponent for each participant slot that passes the filters below. Slot index
        /// i reads the matching entries of the status, lap, telemetry and motion arrays, so each of
        /// those arrays must be at least as long as the participants array.
        /// </summary>
        protected override List<Opponent> GD_Opponents()
        {
            var opponents = new List<Opponent>();

            for (int i = 0; i < NewData.Raw.PacketParticipantsData.m_participants.Length; i++)
            {
                CarStatusData carStatusData = NewData.Raw.PacketCarStatusData.m_carStatusData[i];
                LapData lapData = NewData.Raw.PacketLapData.m_lapData[i];
                CarTelemetryData telemetryData = NewData.Raw.PacketCarTelemetryData.m_carTelemetryData[i];
                CarMotionData motionData = NewData.Raw.PacketMotionData.m_carMotionData[i];
                var participantData = NewData.Raw.PacketParticipantsData.m_participants[i];

                // compound
                byte era = NewData.Raw.PacketSessionData.m_formula;

                // last lap
                LapHistoryData? lastLapHistory = null;
                // best lap
                LapHistoryData? bestLapHistory = null;
                // current lap history
                LapHistoryData? currentLapHistory = null;

                // History is looked up by car index. With no entry, all three lap histories stay
                // null and the sector times are built from nulls.
                if (NewData.Raw.PacketSessionHistoryData.TryGetValue(i, out var sessionHistoryData))
                {
                    // The code treats entry m_numLaps - 1 as the lap in progress, so best and last
                    // laps are only looked up once m_numLaps exceeds 1.
                    if (sessionHistoryData.m_numLaps > 1)
                    {
                        if (sessionHistoryData.m_bestLapTimeLapNum > 0 && sessionHistoryData.m_lapHistoryData.Length > sessionHistoryData.m_bestLapTimeLapNum)
                        {
                            bestLapHistory = sessionHistoryData.m_lapHistoryData[sessionHistoryData.m_bestLapTimeLapNum - 1];
                        }
                        if (sessionHistoryData.m_numLaps > 1 && sessionHistoryData.m_lapHistoryData.Length > sessionHistoryData.m_numLaps)
                        {
                            // With m_numLaps at 5, the current lap is index 4 and the last lap is
                            // index 3.
                            lastLapHistory = sessionHistoryData.m_lapHistoryData[sessionHistoryData.m_numLaps - 2];
                        }
                    }
                    // The current lap needs only one recorded lap and is read at index m_numLaps -
                    // 1.
                    if (sessionHistoryData.m_numLaps >= 1 && sessionHistoryData.m_numLaps >= 1 && sessionHistoryData.m_lapHistoryData.Length > sessionHistoryData.m_numLaps)
                    {
                        currentLapHistory = sessionHistoryData.m_lapHistoryData[sessionHistoryData.m_numLaps - 1];
                    }
                }

                // Slots with race number 0, or with a car exactly at the world origin, are
                // skipped. Id values, which are slot indices, can therefore have gaps.
                if (participantData.m_raceNumber != 0)
                {
                    if (motionData.m_worldPositionX != 0 || motionData.m_worldPositionY != 0 || motionData.m_worldPositionZ != 0)
                    {
                        // IsPlayer compares against the lap data header's player index, and
                        // GaptoLeader converts milliseconds to seconds. Only sectors 1 and 2 are
                        // passed for the current lap. Front and rear compounds both come from the
                        // single visual compound code, resolved with the session's era.
                        opponents.Add(
                            new Opponent()
                            {
                                CarName = F12025Strings.GetTeamName(participantData.m_teamId),
                                CarClass = F12025Strings.GetTeamName(participantData.m_teamId),
                                BestLapTime = TimeSpanFromMilliseconds( GetBestLapTimeMS(i)),

                                LastLapTime = TimeSpanFromMilliseconds(lapData.m_lastLapTimeInMS),
                                Coordinates = new double[3] { motionData.m_worldPositionX, motionData.m_worldPositionY, motionData.m_worldPositionZ },
                                Position = lapData.m_carPosition,
                                IsPlayer = i == NewData.Raw.PacketLapData.m_header.m_playerCarIndex,
                                Name = GetName(participantData.m_name),
                                Id = i.ToString(),
                                IsCarInPit = lapData.m_pitStatus > 1,
                                IsCarInPitLane = lapData.m_pitStatus > 0,
                                CurrentLap = lapData.m_currentLapNum,
                                TrackPositionPercent = lapData.m_lapDistance / GD_TrackLength(),
                                GaptoLeader = lapData.m_deltaToRaceLeaderInMS() / 1000d,
                                Speed = telemetryData.m_speed,
                                CarNumber = participantData.m_raceNumber.ToString(),

                                BestLapSectorTimes = SectorTimes.FromMillisecondsSplits(
                                    bestLapHistory?.m_sector1TimeInMS(),
                                    bestLapHistory?.m_sector2TimeInMS(),
                                    bestLapHistory?.m_sector3TimeInMS()
                                ),
                                LastLapSectorTimes = SectorTimes.FromMillisecondsSplits(
                                    lastLapHistory?.m_sector1TimeInMS(),
                                    lastLapHistory?.m_sector2TimeInMS(),
                                    lastLapHistory?.m_sector3TimeInMS()
                                ),
                                CurrentLapSectorTimes = SectorTimes.FromMillisecondsSplits(
                                    currentLapHistory?.m_sector1TimeInMS(),
                                    currentLapHistory?.m_sector2TimeInMS()
                                ),

                                // current sector
                                CurrentSector = lapData.m_sector + 1,

                                // current lap time
                                CurrentLapTime = TimeSpan.FromMilliseconds(lapData.m_currentLapTimeInMS),

                                // compounds
                                FrontTyreCompoundGameCode = ToCompoundName(carStatusData.m_visualTyreCompound, era),
                                RearTyreCompoundGameCode = ToCompoundName(carStatusData.m_visualTyreCompound, era),
                                FrontTyreCompound = ToCompound(carStatusData.m_visualTyreCompound, era),
                                RearTyreCompound = ToCompound(carStatusData.m_visualTyreCompound, era),

                            });
                    }
                }
            }
            return opponents;
        }

        /// <summary>
        /// Both compound lookups pick the table by era: m_formula 2 uses F2_19Compounds, and any
        /// other value uses F1Compounds.
        /// </summary>
        private string ToCompoundName(int m_tyreCompound, byte era)
        {
            if (era == 2)
                return F2_19Compounds.ToCompoundName(m_tyreCompound);
            return F1Compounds.ToCompoundName(m_tyreCompound);
        }

        /// <summary>
        /// Makes the same table choice as ToCompoundName, but calls the selected table's ToCompound
        /// instead of ToCompoundName.
        /// </summary>
        private string ToCompound(int m_tyreCompound, byte era)
        {
            if (era == 2)
                return F2_19Compounds.ToCompound(m_tyreCompound);
            return F1Compounds.ToCompound(m_tyreCompound);
        }
    }
}
