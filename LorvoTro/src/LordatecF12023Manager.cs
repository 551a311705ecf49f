/*
 * Turns the game's UDP telemetry into the host's game-data interface. A telemetry reader bound to
 * a UDP port collects packets, each update wraps the reader's latest data in a new container, and
 * the GD_ overrides read the player's car, lap, session and motion entries from NewData.Raw.
 * Per-wheel arrays from the game are read as rear left, rear right, front left, front right, so
 * values are remapped into front-left-first order wherever feedback arrays are filled. The port
 * setter swaps in a new reader while keeping the old one's forward targets, and Exit disposes
 * whichever reader is current.
 */
using LorvoTro.F12023;
using LorvoTro.F12023.Packets;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using TaltaZa.Extensions;

namespace LorvoTro
{
    /// <summary>
    /// Game manager that binds the container and reader types to the base class and also exposes
    /// the UDP port and forwarding hooks; most overrides are one-line reads of the newest raw
    /// sample, and those tagged NotAvailable return fixed placeholders.
    /// </summary>
    [GameInstallManager(typeof(CodemastersF12023InstallManager))]
    public class CodemastersF12023Manager : GameManagerBase<F12023TelemetryContainerEx, F12023TelemetryReader>, IUDPGame, IUDPForward
    {
        [NotAvailable]
        public override bool? GD_PushToPassActive()
        {
            return null;
        }
        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return 0;
        }
        /// <summary>
        /// Returns the gear count straight from the player's car status entry.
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
        /// Any nonzero spectating byte in the session packet counts as spectating.
        /// </summary>
        public override bool IsSpectating()
        {
            return NewData.Raw.PacketSessionData.m_isSpectating > 0;
        }
        /// <summary>
        /// Compound table used whenever the session's formula byte is not 2; each string lists a
        /// game compound code followed by two labels, and both ToCompoundName and ToCompound look
        /// codes up here.
        /// </summary>
        private CompoundMapping F1Compounds = CompoundMapping.ToCompoundMapper(
            "16,soft,s", "17,medium,m", "18,hard,h", "7,inter,i", "8,wet,w");
        /// <summary>
        /// Compound table used only when the session's formula byte equals 2, chosen by the
        /// ToCompoundName and ToCompound helpers at the end of the class.
        /// </summary>
        private CompoundMapping F2_19Compounds = CompoundMapping.ToCompoundMapper(
             "15,wet,w", "19,super soft,ss", "20,soft,s", "21,medium,m", "22,hard,h");

        /// <summary>
        /// Reports the car's fuel mix setting as the engine map value.
        /// </summary>
        protected override int? GD_EngineMap()
        {
            return NewData.Raw.PlayerCarStatusData.m_fuelMix;
        }

        /// <summary>
        /// Reading the port reads it from the current reader; setting it builds a fresh reader on
        /// the new port.
        /// </summary>
        public override int UDPPort
        {
            get => datareader.port;
            // Disposes the old reader first, then hands its forward-target list to the
            // replacement, so forwarding destinations survive a port change. When no reader exists
            // yet, the new one starts with an empty list.
            set
            {
                var UDPForwardTargets = new List<IPEndPoint>();

                if (datareader is not null)
                {
                    datareader.Dispose();
                    UDPForwardTargets = datareader.UDPForwardTargets;
                }

                datareader = new F12023TelemetryReader(value)
                {
                    UDPForwardTargets = UDPForwardTargets
                };
            }
        }
        /// <summary>
        /// Creates a separate reader on the given port without replacing the active one; the caller
        /// owns the returned object and must dispose it.
        /// </summary>
        public IDisposable GetNewReader(int port)
        {
            return new F12023TelemetryReader(port);
        }

        /// <summary>
        /// Null-conditional so exiting before any reader was created does nothing.
        /// </summary>
        public override void Exit()
        {
            datareader?.Dispose();
        }

        /// <summary>
        /// Fixed at false, so the host never sees this game as being in menus.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return false;
        }
        /// <summary>
        /// Builds an empty container and lets the shared-memory helper fill it. The helper takes
        /// its argument as a ref object, which is why the sample is passed through a boxed
        /// variable.
        /// </summary>
        public override F12023TelemetryContainerEx GetDataSample()
        {
            var dataSample = new F12023TelemetryContainerEx();

            object boxedSample = dataSample;
            SharedMemoryHelper.FillSharedMemory(ref boxedSample);

            return dataSample;
        }

        /// <summary>
        /// Fixed at true; IsGamePaused and IsGameRunning carry the live state instead.
        /// </summary>
        public override bool IsGameInRace()
        {
            return true;
        }

        /// <summary>
        /// Takes the reader's last button status and lets the shared helper turn it into button
        /// names, using the Buttons enum as the name source.
        /// </summary>
        public override List<string> GetGameReportedPressedButtons()
        {
            return FI20XXCommon.GetGameReportedPressedButtons<Buttons>(datareader.GetLastButtonStatus());
        }

        /// <summary>
        /// Counts as paused once more than half a second has passed since the last packet arrived.
        /// For example, data last received 0.7 s ago gives true, and 0.3 s ago gives false.
        /// </summary>
        protected override bool IsGamePaused()
        {
            return (DateTime.Now - datareader.LastDataReceived).TotalSeconds > 0.5;
        }

        /// <summary>
        /// Running state comes only from the reader's own flag.
        /// </summary>
        protected override bool IsGameRunning()
        {
            return datareader.IsRunning;
        }

        /// <summary>
        /// Combines the three world-speed components into one speed and multiplies by 3.6, the m/s
        /// to km/h factor.
        /// </summary>
        protected override double? GD_GroundSpeedKmH()
        {
            return FeedbackData.ToSpeed(NewData.Raw.cmWorldSpeedX, NewData.Raw.cmWorldSpeedY, NewData.Raw.cmWorldSpeedZ) * 3.6;
        }

        /// <summary>
        /// Returns a feedback object that always carries DefaultMaxSpeed 150. The per-wheel and
        /// velocity fields are filled only while the game runs and an older sample exists, so the
        /// first frame after startup yields only the default.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            bool telemAvailable = data.GameRunning && data.GameOldData is not null;
            var fd = new FeedbackData
            {
                DefaultMaxSpeed = 150,
            };
            if (telemAvailable)
            {
                // The suspension and wheel-speed values come from the raw object cast to CMPacket,
                // while the slip, surface and motion values below come from NewData.Raw.
                var newdata = data.NewData.GetRawDataObject() as CMPacket;

                var susVeloArr = new double[] {
                    newdata.sSuspensionVelocityFrontLeft,
                    newdata.sSuspensionVelocityFrontRight,
                    newdata.sSuspensionVelocityRearLeft,
                    newdata.sSuspensionVelocityRearRight,
                };
                // Each feedback slot gets the raw suspension velocity twice: once divided by 2000
                // and once unchanged as the Ms value. A raw 1000 gives 0.5 and 1000.
                for (int i = 0; i < 4; i++)
                {
                    fd.SuspensionVelocity[i] = susVeloArr[i] / 2000;
                    fd.SuspensionVelocityMs[i] = susVeloArr[i];
                }
                // Index (i + 2) % 4 maps feedback order FL, FR, RL, RR onto the game's RL, RR, FL,
                // FR order. For example i = 0 reads raw index 2 and i = 2 reads raw index 0.
                for (int i = 0; i < 4; i++)
                {
                    fd.WheelSlip[i] = NewData.Raw.PacketMotionExData.m_wheelSlipRatio[(i + 2) % 4];
                }
                // Surface codes 7 and 4 set the grass-or-gravel flag and code 1 sets the kerb
                // flag; rumble is 1 for any of the three codes and 0 otherwise. The same (i + 2) %
                // 4 remap applies.
                for (int i = 0; i < 4; i++)
                {
                    fd.WheelInGrassOrGravel[i] = NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 7 || NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 4;
                    fd.WheelRumble[i] = (NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 7 || NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 4 || NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 1) ? 1 : 0;
                    fd.WheelsOnKerbs[i] = (NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 1);
                }
                // Already in FL, FR, RL, RR order, so no remap is needed; each speed is scaled by
                // 3.6 into km/h.
                var wheelSpeedArray = new[] {
                    newdata.sWheelSpeedFrontLeft,
                    newdata.sWheelSpeedFrontRight,
                    newdata.sWheelSpeedRearLeft,
                    newdata.sWheelSpeedRearRight,
                };
                for (int i = 0; i < 4; i++)
                {
                    fd.WheelSpeed[i] = wheelSpeedArray[i] * 3.6;
                }
                // Local velocity is derived by the helper from the player's world velocity
                // together with the forward and right direction vectors.
                fd.LocalVelocity = CarMotionDataHelper.GetLocalVelocityFromCarMotionData(NewData.Raw.PlayerMotionData.m_worldVelocityX, NewData.Raw.PlayerMotionData.m_worldVelocityY, NewData.Raw.PlayerMotionData.m_worldVelocityZ,
                    NewData.Raw.PlayerMotionData.m_worldForwardDirX, NewData.Raw.PlayerMotionData.m_worldForwardDirY, NewData.Raw.PlayerMotionData.m_worldForwardDirZ,
                    NewData.Raw.PlayerMotionData.m_worldRightDirX, NewData.Raw.PlayerMotionData.m_worldRightDirY, NewData.Raw.PlayerMotionData.m_worldRightDirZ);
            }
            return fd;
        }

        /// <summary>
        /// The same capability set is returned whatever the contextual flag is. GearGrinding and
        /// WheelsRPS are the only ones switched off, matching the fields GD_FeedbackData never
        /// fills.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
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
                HasTrackProgression = true,
            };
        }
        public override bool UseYawCalibration()
        {
            return true;
        }
        /// <summary>
        /// Radians are converted to degrees and the sign is flipped, so pitch runs the opposite way
        /// from the game's value.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
            return -GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_pitch);
        }
        /// <summary>
        /// Roll keeps the game's sign and is only converted to degrees.
        /// </summary>
        protected override double GD_OrientationRoll()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_roll);
        }
        /// <summary>
        /// The sign is flipped and 90 degrees subtracted. A raw yaw of 0 reports -90, and a raw π/2
        /// reports -180.
        /// </summary>
        protected override double GD_OrientationYaw()
        {
            return -GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_yaw) - 90;
        }
        /// <summary>
        /// Multiplies g-force by 9.80665, standard gravity, to give m/s²; 0.5 g becomes about 4.90.
        /// </summary>
        protected override double? GD_AccelerationSway()
        {
            return NewData.Raw.PlayerMotionData.m_gForceLateral * 9.80665;
        }
        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.PlayerMotionData.m_gForceVertical * 9.80665;
        }
        /// <summary>
        /// Same g to m/s² scaling, with the sign flipped for the longitudinal axis.
        /// </summary>
        protected override double? GD_AccelerationSurge()
        {
            return -NewData.Raw.PlayerMotionData.m_gForceLongitudinal * 9.80665;
        }
        /// <summary>
        /// Returns a fraction, not a percent: lap distance 2500 on a 5000 m track gives 0.5.
        /// </summary>
        protected override double GD_TrackPositionPercent()
        {
            return NewData.Raw.PlayerLapData.m_lapDistance / NewData.Raw.PacketSessionData.m_trackLength;
        }

        protected override void PreParseData()
        {
        }
        /// <summary>
        /// Collapses the game's value to 1 or 0 for the host.
        /// </summary>
        protected override int GD_DRSAvailable()
        {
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
            // Without the 99 total-laps case, the estimate is shifted down by race progress so
            // far, completed laps plus the fraction of the current lap. Example: 10 laps of fuel,
            // 3 laps done and lapDistance 2500 of 5000 gives 10 - (3 + 0.5) = 6.5. Max(1, ...)
            // keeps a zero track length from dividing by zero, and Max(0, ...) stops a negative
            // lap distance from adding laps.
            return NewData.Raw.PlayerCarStatusData.m_fuelRemainingLaps + (GD_TotalLaps() == 99 ? 0 : -(GD_CompletedLaps() + (Math.Max(0, NewData.Raw.PlayerLapData.m_lapDistance) / Math.Max(1, (int)NewData.Raw.PacketSessionData.m_trackLength))));
        }

        /// <summary>
        /// Converts milliseconds to seconds as a double, so 31250 ms becomes 31.25 s.
        /// </summary>
        protected override TimeSpan? GD_Sector1Time()
        {
            return TimeSpan.FromSeconds(NewData.Raw.PlayerLapData.m_sector1TimeInMS / 1000.0);
        }

        /// <summary>
        /// Reports the cumulative time at the end of sector 2 (sector 1 plus sector 2), and null
        /// until sector 2 has a positive time. For example, 30000 and 32000 ms give 62 s.
        /// </summary>
        protected override TimeSpan? GD_Sector2Time()
        {
            if (NewData.Raw.PlayerLapData.m_sector2TimeInMS > 0)
                return TimeSpan.FromSeconds(NewData.Raw.PlayerLapData.m_sector1TimeInMS / 1000.0 + NewData.Raw.PlayerLapData.m_sector2TimeInMS / 1000.0);
            else
                return null;
        }

        [NotAvailable]
        protected override int GD_ABSActive()
        {
            return 0;
        }

        /// <summary>
        /// Any nonzero anti-lock setting reports level 1, so the level is on/off only.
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
        /// The player slot is taken from the car-setup packet's header, and GetBestLapTimeMS
        /// returns 0 when no best lap is known, which yields a zero TimeSpan.
        /// </summary>
        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpan.FromMilliseconds(GetBestLapTimeMS(NewData.Raw.PacketCarSetupData.m_header.m_playerCarIndex));
        }

        /// <summary>
        /// Inner temperatures use the same raw order: index 2 front left, 3 front right, 0 rear
        /// left, 1 rear right.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_tyresInnerTemperature[2];
        }

        /// <summary>
        /// The middle and outer readings for every wheel fall back to that wheel's surface
        /// temperature.
        /// </summary>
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
        /// Scales the raw pedal value by 100, so 0.5 becomes 50; throttle and clutch use the same
        /// scaling.
        /// </summary>
        protected override double GD_Brake()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_brake * 100;
        }

        protected override double? GD_BrakeBias()
        {
            return NewData.Raw.PlayerCarSetup.m_brakeBias;
        }

        /// <summary>
        /// Fixed capacity that GD_ERSStored is measured against.
        /// </summary>
        protected override double GD_ERSMax()
        {
            return 4000000;
        }

        protected override double GD_ERSStored()
        {
            return NewData.Raw.PlayerCarStatusData.m_ersStoreEnergy;
        }

        /// <summary>
        /// Brake temperatures follow the raw wheel order, with indices 2 and 3 for the front and 0
        /// and 1 for the rear.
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
        /// Tyre pressures use the same raw wheel order as brakes and temperatures.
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
        /// Returns a new three-element X, Y, Z array on every call.
        /// </summary>
        protected override double[] GD_CarCoordinates()
        {
            return new double[] { NewData.Raw.PlayerMotionData.m_worldPositionX, NewData.Raw.PlayerMotionData.m_worldPositionY, NewData.Raw.PlayerMotionData.m_worldPositionZ };
        }

        /// <summary>
        /// CarDamage1 to CarDamage5 all return 0.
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
        /// Uses the team name as the car model, looked up from the participant's team id.
        /// </summary>
        protected override string GD_CarModel()
        {
            return F12023Strings.GetTeamName(NewData.Raw.PlayerParticipantData.m_teamId);
        }

        protected override double GD_Clutch()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_clutch * 100;
        }

        /// <summary>
        /// Current lap number is one-based, so lap 1 reports 0 completed laps and lap 4 reports 3.
        /// </summary>
        protected override int GD_CompletedLaps()
        {
            return NewData.Raw.PlayerLapData.m_currentLapNum - 1;
        }

        /// <summary>
        /// Uses the base class millisecond helper, as the last-lap and opponent times do.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime()
        {
            return TimeSpanFromMilliseconds(NewData.Raw.PlayerLapData.m_currentLapTimeInMS);
        }

        /// <summary>
        /// Shifts the game's zero-based sector to one-based: raw 0 becomes sector 1.
        /// </summary>
        protected override int GD_CurrentSectorIndex()
        {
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

        /// <summary>
        /// Each flag method tests one value of the FIA flag byte: 1 for green, 2 for blue, 3 for
        /// yellow; any other value leaves all three at 0.
        /// </summary>
        protected override int GD_Flag_Blue()
        {
            return ((NewData.Raw.PlayerCarStatusData.m_vehicleFiaFlags == 2) ? 1 : 0);
        }

        protected override int GD_Flag_Green()
        {
            return ((NewData.Raw.PlayerCarStatusData.m_vehicleFiaFlags == 1) ? 1 : 0);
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
            return ((NewData.Raw.PlayerCarStatusData.m_vehicleFiaFlags == 3) ? 1 : 0);
        }

        protected override double GD_Fuel()
        {
            return NewData.Raw.PlayerCarStatusData.m_fuelInTank;
        }

        protected override double GD_Throttle()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_throttle * 100;
        }

        /// <summary>
        /// The reader formats the raw gear number; the true argument is passed on to its
        /// formatting.
        /// </summary>
        protected override string GD_Gear()
        {
            return datareader.GetGear(NewData.Raw.PlayerCarTelemetryData.m_gear, true);
        }

        protected override int GD_IsInPit()
        {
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
            return NewData.Raw.PlayerCarStatusData.m_fuelCapacity;
        }

        /// <summary>
        /// Casts to int and clamps at zero, so a negative raw value reports 0.
        /// </summary>
        protected override double GD_MaxRpm()
        {
            return Math.Max(0, (int)(NewData.Raw.PlayerCarStatusData.m_maxRPM));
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
            return TimeSpan.FromSeconds(NewData.Raw.PacketSessionData.m_sessionTimeLeft);
        }

        /// <summary>
        /// Maps session type codes 1 to 13 to display names; 0 and any code outside that range give
        /// "unknown".
        /// </summary>
        protected override string GD_SessionTypeName()
        {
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
                case 10: return "Race";
                case 11: return "Race 2";
                case 12: return "Race 3";
                case 13: return "Time Trial";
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

        /// <summary>
        /// Returns the raw traction-control setting, while GD_TCActive reduces the same value to 1
        /// or 0.
        /// </summary>
        protected override int GD_TCLevel()
        {
            return NewData.Raw.PlayerCarStatusData.m_tractionControl;
        }

        /// <summary>
        /// GD_EstimatedFuelRemaingLaps tests this value against 99 to decide whether to subtract
        /// race progress.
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

        protected override string GD_TrackName()
        {
            return F12023Strings.GetTrackName(NewData.Raw.PacketSessionData.m_trackId);
        }

        [NotAvailable]
        protected override double GD_Turbo()
        {
            return 0;
        }

        /// <summary>
        /// Surface temperatures, also used by the Middle and Outer overrides, read raw index 2 for
        /// front left, 3 for front right, 0 for rear left and 1 for rear right.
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
        /// Inverts the game's wear percentage into remaining tread: raw wear 15 reports 85.
        /// </summary>
        protected override double GD_TyreWearFrontLeft()
        {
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

        /// <summary>
        /// Wraps the reader's latest data in a new container on every call.
        /// </summary>
        protected override F12023TelemetryContainerEx GetNewRawData()
        {
            return new F12023TelemetryContainerEx(datareader.LatestData);
        }
        /// <summary>
        /// Decodes the bytes as UTF-8 and keeps the text before the first NUL, so "ABC\0\0" becomes
        /// "ABC"; null input returns null.
        /// </summary>
        public string GetName(byte[] data) => data is null ? null : Encoding.UTF8.GetString(data)?.Split('\0')[0];

        /// <summary>
        /// Looks up the car's session history; a missing entry falls back to one whose best-lap
        /// number is 0xFF, and with no lap array that path returns 0. Lap numbers are one-based, so
        /// lap 3 reads index 2, and the array must hold more entries than the lap number, here at
        /// least 4. Any failed check returns 0.
        /// </summary>
        float GetBestLapTimeMS(int carIdx)
        {
            var dt = NewData.Raw.PacketSessionHistoryData.GetValueOrDefault(carIdx, new PacketSessionHistoryData { m_bestLapTimeLapNum = 0xFF });
            if (dt.m_lapHistoryData != null && dt.m_bestLapTimeLapNum > 0 && dt.m_lapHistoryData.Length > dt.m_bestLapTimeLapNum)
                return dt.m_lapHistoryData[dt.m_bestLapTimeLapNum - 1].m_lapTimeInMS;

            return 0;
        }

        /// <summary>
        /// Builds one Opponent per participant slot. The same index i reads the status, lap,
        /// telemetry and motion arrays in parallel, so each of those must be at least as long as
        /// the participants array.
        /// </summary>
        protected override List<Opponent> GD_Opponents()
        {
            var clist = new List<Opponent>();
            for (var i = 0; i < NewData.Raw.PacketParticipantsData.m_participants.Length; i++)
            {
                var carStatusData = NewData.Raw.PacketCarStatusData.m_carStatusData[i];
                var lapDataExtended = NewData.Raw.PacketLapData.m_lapData[i];
                var carTelemetryData = NewData.Raw.PacketCarTelemetryData.m_carTelemetryData[i];
                var carMotionData = NewData.Raw.PacketMotionData.m_carMotionData[i];
                var participantData = NewData.Raw.PacketParticipantsData.m_participants[i];
                LapHistoryData? bestLapHD = null, lastCompleteLapHD = null, currentLapHD = null;
                // Slots without a history entry leave all three lap records null, which gives
                // empty sector times below.
                if (NewData.Raw.PacketSessionHistoryData.TryGetValue(i, out var phD))
                {
                    // Best-lap and last-complete records need at least two laps in history. The
                    // last complete lap is the one before the current lap, so with 5 laps it is
                    // index 3 (lap 4) and the current lap is index 4.
                    if (phD.m_numLaps > 1)
                    {
                        if (phD.m_bestLapTimeLapNum > 0 && phD.m_lapHistoryData.Length > phD.m_bestLapTimeLapNum)
                            bestLapHD = phD.m_lapHistoryData[phD.m_bestLapTimeLapNum - 1];
                        if (phD.m_numLaps > 1 && phD.m_lapHistoryData.Length > phD.m_numLaps)
                            lastCompleteLapHD = phD.m_lapHistoryData[phD.m_numLaps - 2];
                    }
                    //Cant seem to find a reliable trigger to update phD.m_numLaps at the end of a lap
                    if (phD.m_numLaps >= 1 && phD.m_numLaps >= 1 && phD.m_lapHistoryData.Length > phD.m_numLaps)
                        currentLapHD = phD.m_lapHistoryData[phD.m_numLaps - 1];
                }

                // A race number of 0, or a world position of exactly 0,0,0, keeps the slot out of
                // the list.
                if (participantData.m_raceNumber != 0)
                {
                    if (carMotionData.m_worldPositionX != 0 || carMotionData.m_worldPositionY != 0 || carMotionData.m_worldPositionZ != 0)
                    {
                        // Id is the slot index as text, and IsPlayer compares it with the lap
                        // packet header's player index. Pit is pit status above 1 while pit lane
                        // is any nonzero status. Current-lap sector times pass only sectors 1 and
                        // 2, and both axles get the same visual compound.
                        clist.Add(new Opponent()
                        {
                            CarName = F12023Strings.GetTeamName(participantData.m_teamId),
                            CarClass = F12023Strings.GetTeamName(participantData.m_teamId),
                            BestLapTime = TimeSpanFromMilliseconds(GetBestLapTimeMS(i)),
                            LastLapTime = TimeSpanFromMilliseconds(lapDataExtended.m_lastLapTimeInMS),
                            Coordinates = new double[] { carMotionData.m_worldPositionX, carMotionData.m_worldPositionY, carMotionData.m_worldPositionZ },
                            Position = lapDataExtended.m_carPosition,
                            IsPlayer = i == NewData.Raw.PacketLapData.m_header.m_playerCarIndex,
                            Name = GetName(participantData.m_name),
                            Id = i.ToString(),
                            IsCarInPit = lapDataExtended.m_pitStatus > 1,
                            IsCarInPitLane = lapDataExtended.m_pitStatus > 0,
                            CurrentLap = lapDataExtended.m_currentLapNum,
                            TrackPositionPercent = lapDataExtended.m_lapDistance / GD_TrackLength(),
                            GaptoLeader = lapDataExtended.m_deltaToRaceLeaderInMS / 1000.0,
                            Speed = carTelemetryData.m_speed,
                            CarNumber = participantData.m_raceNumber.ToString(),
                            BestLapSectorTimes = SectorTimes.FromMillisecondsSplits(bestLapHD?.m_sector1TimeInMS, bestLapHD?.m_sector2TimeInMS, bestLapHD?.m_sector3TimeInMS),
                            LastLapSectorTimes = SectorTimes.FromMillisecondsSplits(lastCompleteLapHD?.m_sector1TimeInMS, lastCompleteLapHD?.m_sector2TimeInMS, lastCompleteLapHD?.m_sector3TimeInMS),
                            CurrentLapSectorTimes = SectorTimes.FromMillisecondsSplits(currentLapHD?.m_sector1TimeInMS, currentLapHD?.m_sector2TimeInMS),
                            CurrentSector = (lapDataExtended.m_sector) + 1,
                            CurrentLapTime = TimeSpan.FromMilliseconds(lapDataExtended.m_currentLapTimeInMS),
                            FrontTyreCompoundGameCode = ToCompoundName(carStatusData.m_visualTyreCompound, NewData.Raw.PacketSessionData.m_formula),
                            RearTyreCompoundGameCode = ToCompoundName(carStatusData.m_visualTyreCompound, NewData.Raw.PacketSessionData.m_formula),
                            FrontTyreCompound = ToCompound(carStatusData.m_visualTyreCompound, NewData.Raw.PacketSessionData.m_formula),
                            RearTyreCompound = ToCompound(carStatusData.m_visualTyreCompound, NewData.Raw.PacketSessionData.m_formula),
                        });
                    }
                }
            }
            return clist;
        }

        /// <summary>
        /// Chooses the table by the session's formula byte: 2 selects the F2_19Compounds table and
        /// every other value selects F1Compounds.
        /// </summary>
        private string ToCompoundName(int m_tyreCompound, byte era)
        {
            if (era == 2)
                return F2_19Compounds.ToCompoundName(m_tyreCompound);
            return F1Compounds.ToCompoundName(m_tyreCompound);
        }
        /// <summary>
        /// Same table choice as ToCompoundName, but returns the compound value the mapping reports
        /// for the code instead of its name.
        /// </summary>
        private string ToCompound(int m_tyreCompound, byte era)
        {
            if (era == 2)
                return F2_19Compounds.ToCompound(m_tyreCompound);
            return F1Compounds.ToCompound(m_tyreCompound);
        }
    }
}
