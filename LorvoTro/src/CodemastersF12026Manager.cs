/*
 * Turns F1 2026 UDP telemetry into the generic game-manager values. An F12026TelemetryReader, held
 * in datareader, listens on a port, and GetNewRawData wraps its latest snapshot in an
 * F12026TelemetryContainerEx. The GD_ overrides then read that snapshot through NewData.Raw,
 * mostly from the player's own car entries, and convert units or scales. GD_FeedbackData and
 * GD_Opponents combine several packets into larger objects. Per-wheel arrays are read with
 * rear-left, rear-right, front-left, front-right at indices 0 to 3, so front corners use 2 and 3
 * and rear corners use 0 and 1. Setting UDPPort disposes the current reader and replaces it.
 */
using LorvoTro.F12026;
using LorvoTro.F12026.Packets;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TaltaZa.Extensions;

namespace LorvoTro
{
    /// <summary>
    /// Registers the install manager type through an attribute. The class uses the telemetry
    /// container and reader as the base's generic arguments and implements IUDPGame, so the
    /// listening port can be changed at runtime.
    /// </summary>
    [GameInstallManager(typeof(CodemastersF12026InstallManager))]
    public class CodemastersF12026Manager : GameManagerBase<F12026TelemetryContainerEx, F12026TelemetryReader>, IUDPGame
    {
        #region disabled stuff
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
        protected override int GD_MaxGears()
        {
            // Comes straight from the player's car status entry, so the count follows whatever car
            // the game reports for the player.
            return this.NewData.Raw.PlayerCarStatusData.m_maxGears;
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
        #endregion

        public override bool IsSpectating()
        {
            // Any non-zero value in the session packet counts as spectating.
            return this.NewData.Raw.PacketSessionData.m_isSpectating > 0;
        }

        /// <summary>
        /// Each string gives a numeric game tyre code followed by two labels, a long one and a
        /// short one. This table is used whenever the session formula is anything other than 2.
        /// </summary>
        CompoundMapping F1Compounds = CompoundMapping.ToCompoundMapper("16,soft,s", "17,medium,m", "18,hard,h", "7,inter,i", "8,wet,w");
        /// <summary>
        /// Used only when the session packet's m_formula equals 2, as chosen in ToCompoundName and
        /// ToCompound below.
        /// </summary>
        CompoundMapping F2_19Compounds = CompoundMapping.ToCompoundMapper("15,wet,w", "19,super soft,ss", "20,soft,s", "21,medium,m", "22,hard,h");

        public CodemastersF12026Manager()
        {
        }

        protected override int? GD_EngineMap()
        {
            // Reports the fuel-mix setting as the engine map value.
            return (NewData.Raw.PlayerCarStatusData.m_fuelMix);
        }

        // IUDPGame
        public override int UDPPort
        {
            get
            {
                // Reads the port straight from the current reader, so datareader must have been
                // created first, normally by this setter.
                return this.datareader.port;
            }
            set
            {
                // Starts as an empty list, so a reader created on the first assignment has no
                // forward targets.
                List<System.Net.IPEndPoint> copyForward = new List<System.Net.IPEndPoint>();
                // Keep the forwards
                if (this.datareader != null)
                {
                    this.datareader.Dispose();
                    // The forward list is read from the old reader after it is disposed and is
                    // then handed to the replacement, so forwards survive a port change.
                    copyForward = this.datareader.UDPForwardTargets;
                }

                // The new reader replaces the old one for every later call that goes through
                // datareader, including IsGameRunning and GetNewRawData.
                this.datareader = new F12026TelemetryReader(value) { UDPForwardTargets = copyForward };
            }
        }

        public IDisposable GetNewReader(int port)
        {
            // Creates a separate reader on the given port; it is not stored in datareader, so the
            // caller owns it and must dispose it.
            return new F12026TelemetryReader(port);
        }

        public override void Exit()
        {
            if (this.datareader != null)
            {
                // The null check allows Exit to be called before any port was assigned.
                this.datareader.Dispose();
            }
        }

        protected override bool IsGameInMenus()
        {
            // Fixed value: menus are never reported.
            return false;
        }

        public override F12026TelemetryContainerEx GetDataSample()
        {
            F12026TelemetryContainerEx data = new F12026TelemetryContainerEx();
            // FillSharedMemory takes a dynamic by ref, so the container is passed through a
            // dynamic alias. The method returns the original instance, not whatever dataDynamic
            // points to after the call.
            dynamic dataDynamic = data;
            SharedMemoryHelper.FillSharedMemory(ref dataDynamic);
            return data;
        }
        public override bool IsGameInRace()
        {
            // Fixed value: the game always reports being in a race, whatever the session type.
            return true;
        }

        public override List<string> GetGameReportedPressedButtons()
        {
            // The shared helper turns the reader's last button bitfield into names, using the
            // Buttons enum as the lookup.
            return FI20XXCommon.GetGameReportedPressedButtons<Buttons>(datareader.GetLastButtonStatus());
        }

        protected override bool IsGamePaused()
        {
            // Pause is inferred from silence. If more than half a second has passed since the last
            // packet, measured against DateTime.Now, the game counts as paused. For example, a
            // packet 0.3 s ago means not paused; one 0.8 s ago means paused.
            return (DateTime.Now - datareader.LastDataReceived).TotalSeconds > 0.5;
        }

        protected override bool IsGameRunning()
        {
            // Running means the reader is active, not that packets are arriving; IsGamePaused
            // covers the second case.
            return datareader.IsRunning;
        }
        protected override double? GD_GroundSpeedKmH()
        {
            // Builds the magnitude of the three world speed components and multiplies by 3.6 to go
            // from per-second to km/h. For example, a magnitude of 50 gives 180.
            return FeedbackData.ToSpeed(this.NewData.Raw.cmWorldSpeedX, this.NewData.Raw.cmWorldSpeedY, this.NewData.Raw.cmWorldSpeedZ) * 3.6;
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // Needs the previous sample as well as a running game. Otherwise fd is returned with
            // only DefaultMaxSpeed set.
            bool gameRunning = data.GameRunning && data.GameOldData != null;
            FeedbackData fd = new FeedbackData { DefaultMaxSpeed = 150 };

            if (gameRunning)
            {
                // The per-wheel speeds and suspension velocities come from this packet object in
                // front-left, front-right, rear-left, rear-right order, so they need no index
                // roll.
                var newPlayer = this.data.NewData.GetRawDataObject() as CMPacket;

                // Suspension Velocity - Damage
                var sSuspensionVelocity = new double[] {
                    newPlayer.sSuspensionVelocityFrontLeft,
                    newPlayer.sSuspensionVelocityFrontRight,
                    newPlayer.sSuspensionVelocityRearLeft,
                    newPlayer.sSuspensionVelocityRearRight
                };
                for (int i = 0; i < 4; i++)
                {
                    // Keeps two forms: the raw velocity in SuspensionVelocityMs and a copy divided
                    // by 2000 in SuspensionVelocity. For example, 1000 becomes 0.5.
                    fd.SuspensionVelocity[i] = sSuspensionVelocity[i] / 2000;
                    fd.SuspensionVelocityMs[i] = sSuspensionVelocity[i];
                }

                // All WheelSlip and Suspension data are by some reason ordered RL,RR,FL,FR, unlike the WheelSpeed and WheelAngularSpeed.
                // We therefore need to roll them to ensure that they are associated with the wheels properly.

                // Wheel Slip - Damage
                for (int i = 0; i < 4; i++)
                {
                    // With the roll, i = 0 (front-left) reads index 2, i = 1 reads 3, i = 2
                    // (rear-left) reads 0 and i = 3 reads 1.
                    fd.WheelSlip[i] = NewData.Raw.PacketMotionExData.m_wheelSlipRatio[(i + 2) % 4];
                }

                // WheelsInGrassOrGravel - Damage
                for (int i = 0; i < 4; i++)
                {
                    // Surface codes 7 and 4 count as grass or gravel here. Both codes also trigger
                    // WheelRumble on the next line, along with code 1.
                    fd.WheelInGrassOrGravel[i] = NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 7 || NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 4;
                    // Rumble is an int flag, 1 or 0. It is set for kerbs (code 1) as well as for
                    // the grass or gravel codes, so a wheel on grass shows both
                    // WheelInGrassOrGravel and WheelRumble.
                    fd.WheelRumble[i] = NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 1 || NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 7 || NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 4 ? 1 : 0;
                    // Only code 1 counts as a kerb.
                    fd.WheelsOnKerbs[i] = NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i + 2) % 4] == 1;
                }

                // Wheel
                var wheelSpeed = new float[] {
                    newPlayer.sWheelSpeedFrontLeft,
                    newPlayer.sWheelSpeedFrontRight,
                    newPlayer.sWheelSpeedRearLeft,
                    newPlayer.sWheelSpeedRearRight
                };
                for (int i = 0; i < 4; i++)
                {
                    // Converts each wheel speed by the same 3.6 factor as GD_GroundSpeedKmH. For
                    // example, 20 becomes 72.
                    fd.WheelSpeed[i] = wheelSpeed[i] * 3.6;
                }

                // Projects the player's world velocity onto the car's forward and right direction
                // vectors from the motion packet, which gives a velocity in the car's own frame.
                fd.LocalVelocity = CarMotionDataHelper.GetLocalVelocityFromCarMotionData(NewData.Raw.PlayerMotionData.m_worldVelocityX, NewData.Raw.PlayerMotionData.m_worldVelocityY, NewData.Raw.PlayerMotionData.m_worldVelocityZ,
                    NewData.Raw.PlayerMotionData.m_worldForwardDirX, NewData.Raw.PlayerMotionData.m_worldForwardDirY, NewData.Raw.PlayerMotionData.m_worldForwardDirZ,
                    NewData.Raw.PlayerMotionData.m_worldRightDirX, NewData.Raw.PlayerMotionData.m_worldRightDirY, NewData.Raw.PlayerMotionData.m_worldRightDirZ);
            }

            return fd;
        }
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            // A fixed set of flags: the contextual argument is not used. GearGrinding and
            // WheelsRPS are false, and no other feedback field is filled in for them.
            var capabilities = new FeedbackCapabilities() { 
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
            // Returns a fresh object on every call, so callers may change it without affecting
            // later calls.
            return capabilities;
        }

        public override bool UseYawCalibration()
        { 
            return true;
        }

        protected override double GD_OrientationPitch()
        {
            // Converts radians to degrees and flips the sign, so the pitch sign convention here is
            // the opposite of the game's.
            return -GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_pitch);
        }

        protected override double GD_OrientationRoll()
        {
            return GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_roll);
        }
        protected override double GD_OrientationYaw()
        {
            // Flips the sign and shifts by 90 degrees. A game yaw of 0 rad gives -90; π/2 rad
            // gives -180.
            return -GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_yaw) - 90.0;
        }

        protected override double? GD_AccelerationSway()
        {
            // Divides the lateral value by 1000 before multiplying by standard gravity. For
            // example, 1500 gives 1.5 × 9.80665 ≈ 14.71.
            return NewData.Raw.PlayerMotionData.m_gForceLateral / 1000.0 * 9.80665;
        }

        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.PlayerMotionData.m_gForceVertical / 1000.0 * 9.80665;
        }
        protected override double? GD_AccelerationSurge()
        {
            // Same scaling as sway and heave, but the sign is flipped so surge points the opposite
            // way to the game's longitudinal value.
            return -(NewData.Raw.PlayerMotionData.m_gForceLongitudinal / 1000.0) * 9.80665;
        }

        protected override double GD_TrackPositionPercent()
        {
            // Returns 0 whenever the session has not yet reported a positive track length;
            // otherwise it is lap distance divided by track length.
            return NewData.Raw.PacketSessionData.m_trackLength > 0 ? NewData.Raw.PlayerLapData.m_lapDistance / NewData.Raw.PacketSessionData.m_trackLength : 0;
        }

        protected override void PreParseData()
        {
        }

        protected override int GD_DRSAvailable()
        {
            // Turns the allowed flag into 1 or 0. Whether DRS is actually open is reported
            // separately by GD_DRSEnabled.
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
            // Subtracts the race distance still to cover from the laps of fuel left. With 10 laps
            // of fuel, current lap 5 (so 4 completed) and 2500 of a 5000 track, the result is 10 -
            // 4 - 0.5 = 5.5. When total laps is 99 the correction is skipped and 10 is returned.
            // The Max calls clamp negative lap distance to 0 and keep the divisor at least 1.
            return NewData.Raw.PlayerCarStatusData.m_fuelRemainingLaps + (GD_TotalLaps() == 99 ? 0 : -GD_CompletedLaps() - System.Math.Max(0, NewData.Raw.PlayerLapData.m_lapDistance) / System.Math.Max(1, (double)NewData.Raw.PacketSessionData.m_trackLength));
        }
        protected override TimeSpan? GD_Sector1Time()
        {
            // Converted from milliseconds to seconds. A 0 ms reading yields TimeSpan.Zero rather
            // than null.
            return TimeSpan.FromSeconds(NewData.Raw.PlayerLapData.m_sector1TimeInMS() / 1000.0);
        }
        protected override TimeSpan? GD_Sector2Time()
        {
            // Returns the cumulative time at the end of sector 2, not sector 2 alone, and null
            // until sector 2 has a value. For example, 30000 ms and 32000 ms give 62 s.
            return NewData.Raw.PlayerLapData.m_sector2TimeInMS() > 0 ? TimeSpan.FromSeconds(NewData.Raw.PlayerLapData.m_sector1TimeInMS() / 1000.0 + NewData.Raw.PlayerLapData.m_sector2TimeInMS() / 1000.0) : null;
        }

        [NotAvailable]
        protected override int GD_ABSActive()
        {
            return 0;
        }
        protected override int GD_ABSLevel()
        {
            // Any non-zero assist setting becomes level 1, so only 0 or 1 is reported.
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
            // Looks up the best lap by the player index carried in the car setup packet header;
            // see GetBestLapTimeMS for the cases that return 0.
            return TimeSpan.FromMilliseconds(GetBestLapTimeMS(NewData.Raw.PacketCarSetupData.m_header.m_playerCarIndex));
        }
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            // Inner temperature of the front-left tyre, which sits at index 2 in the rear-first
            // wheel order.
            return NewData.Raw.PlayerCarTelemetryData.m_tyresInnerTemperature[2];
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            // No middle reading is read here, so the front-left surface temperature is reused; the
            // Outer variants below do the same for each corner.
            return this.GD_TyreTemperatureFrontLeft();
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return this.GD_TyreTemperatureFrontLeft();
        }
        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_tyresInnerTemperature[3];
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return this.GD_TyreTemperatureFrontRight();
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return this.GD_TyreTemperatureFrontRight();
        }
        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_tyresInnerTemperature[0];
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return this.GD_TyreTemperatureRearLeft();
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return this.GD_TyreTemperatureRearLeft();
        }
        protected override double GD_TyreTemperatureRearRightInner()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_tyresInnerTemperature[1];
        }

        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return this.GD_TyreTemperatureRearRight();
        }
        [NotAvailable]
        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return this.GD_TyreTemperatureRearRight();
        }

        protected override double GD_Brake()
        {
            // The telemetry brake value multiplied by 100; throttle and clutch below use the same
            // scaling.
            return NewData.Raw.PlayerCarTelemetryData.m_brake * 100;
        }
        protected override double? GD_BrakeBias()
        {
            // Read from the player's setup entry rather than from live telemetry.
            return NewData.Raw.PlayerCarSetup.m_brakeBias;
        }
        protected override double GD_ERSMax()
        {
            // The ceiling is a fixed constant, not a value read from telemetry.
            return 4000000;
        }
        protected override double GD_ERSStored()
        {
            return NewData.Raw.PlayerCarStatusData.m_ersStoreEnergy;
        }
        protected override double GD_BrakeTemperatureFrontLeft()
        {
            // Brake temperatures use the same rear-first order as the tyre arrays: front-left 2,
            // front-right 3, rear-left 0, rear-right 1.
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
            // World position as X, Y, Z in the motion packet's own axes, with no conversion.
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
            // Both car model and, in GD_Opponents, car class come from the team name lookup, so
            // cars are told apart only by team.
            return F12026Strings.GetTeamName(NewData.Raw.PlayerParticipantData.m_teamId);
        }
        protected override double GD_Clutch()
        {
            return NewData.Raw.PlayerCarTelemetryData.m_clutch * 100;
        }
        protected override int GD_CompletedLaps()
        {
            // The game's lap number counts the lap in progress, so lap 1 reports 0 completed. This
            // value also feeds GD_EstimatedFuelRemaingLaps.
            return NewData.Raw.PlayerLapData.m_currentLapNum - 1;
        }
        protected override TimeSpan GD_CurrentLapTime()
        {
            return TimeSpanFromMilliseconds(NewData.Raw.PlayerLapData.m_currentLapTimeInMS);
        }
        protected override int GD_CurrentSectorIndex()
        {
            // Shifts the game's zero-based sector to the one-based index used here, so the first
            // sector is 1.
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
            return 0.0;
        }
        protected override double GD_OilTemperature()
        {
            // Oil temperature is taken from the engine temperature field.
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
            // Compares the flag field with a single FIAFlag value, so only one of blue, green or
            // yellow can be 1 at a time.
            return NewData.Raw.PlayerCarStatusData.m_vehicleFIAFlags == (int)FIAFlag.BLUE ? 1 : 0;
        }
        protected override int GD_Flag_Green()
        {
            return NewData.Raw.PlayerCarStatusData.m_vehicleFIAFlags == (int)FIAFlag.GREEN ? 1 : 0;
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
            return NewData.Raw.PlayerCarStatusData.m_vehicleFIAFlags == (int)FIAFlag.YELLOW ? 1 : 0;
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
            // Decoding of the raw gear number into its string is left to the reader.
            return datareader.GetGear(NewData.Raw.PlayerCarTelemetryData.m_gear, true);
        }
        protected override int GD_IsInPit()
        {
            // Any non-zero pit status counts, so this and GD_IsInPitLane return the same value.
            // GD_Opponents separates the two, using status above 1 for in pit.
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
        protected override double GD_MaxRpm()
        {
            // Casts to int, then clamps at zero so a negative value is never reported.
            return Math.Max(0,(int)NewData.Raw.PlayerCarStatusData.m_maxRPM);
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
            // The session packet's remaining time, read as a count of seconds.
            return TimeSpan.FromSeconds(NewData.Raw.PacketSessionData.m_sessionTimeLeft);
        }
        protected override string GD_SessionTypeName()
        {
            // Maps the game's session type codes to display names; any code not listed, as well as
            // 0, yields "unknown".
            switch (NewData.Raw.PacketSessionData.m_sessionType)
            {
                case 15: // RACE
                    return "Race";
                case 16: // RACE_2
                    return "Race 2";
                case 17: // RACE_3
                    return "Race 3";
                case 0: // UNKNOWN
                    return "unknown";
                case 1: // PRACTICE_1
                    return "Practice 1";
                case 2: // PRACTICE_2
                    return "Practice 2";
                case 3: // PRACTICE_3
                    return "Practice 3";
                case 4: // PRACTICE_SHORT
                    return "Short Practice";
                case 5: // QUALIFYING_1
                    return "Qualifying 1";
                case 6: // QUALIFYING_2
                    return "Qualifying 2";
                case 7: // QUALIFYING_3
                    return "Qualifying 3";
                case 8: // QUALIFYING_SHORT
                    return "Short Qualifying";
                case 9: // QUALIFYING_ONE_SHOT
                    return "OSQ";
                case 18: // TIME_TRIAL
                    return "Time Trial";
                default:
                    return "unknown";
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
            // Returns the raw assist setting, while GD_TCActive reduces the same field to 0 or 1.
            return NewData.Raw.PlayerCarStatusData.m_tractionControl;
        }
        protected override int GD_TotalLaps()
        {
            // A value of 99 is treated in GD_EstimatedFuelRemaingLaps as having no lap-based
            // distance left to subtract.
            return NewData.Raw.PacketSessionData.m_totalLaps;
        }
        [NotAvailable]
        protected override string GD_TrackConfig()
        {
            return null;
        }
        protected override string GD_TrackName()
        {
            // Returns null until a positive track length arrives, which stops a name being shown
            // from a session packet that is not yet filled in.
            return NewData.Raw.PacketSessionData.m_trackLength <= 0 ? null : F12026Strings.GetTrackName(NewData.Raw.PacketSessionData.m_trackId);
        }
        [NotAvailable]
        protected override double GD_Turbo()
        {
            return 0;
        }
        protected override double GD_TyreTemperatureFrontLeft()
        {
            // Surface temperatures use the rear-first wheel order, and the NotAvailable middle and
            // outer readings fall back to these values.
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
            // Turns wear into remaining tread: a wear of 25 reports 75.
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
        protected override F12026TelemetryContainerEx GetNewRawData()
        {
            // Wraps the reader's latest snapshot in a new container on each call, which is the
            // NewData that the GD_ methods read.
            return new F12026TelemetryContainerEx(this.datareader.LatestData);
        }

        public string GetName(byte[] data)
        {
            if (data == null)
            {
                return null;
            }
            // Decodes UTF-8 and keeps only the text before the first NUL, so a fixed-size buffer
            // holding "Abc" followed by zeros gives "Abc". A null array gives null.
            return (Encoding.UTF8.GetString(data) ?? "").Split('\0')[0];
        }

        private float GetBestLapTimeMS(int carIdx)
        {
            // A car with no history entry gets a placeholder whose lap array is null, which fails
            // the check below and yields 0.
            PacketSessionHistoryData sessionHistory = NewData.Raw.PacketSessionHistoryData.GetValueOrDefault(carIdx, new PacketSessionHistoryData() { m_bestLapTimeLapNum = 0xFF });
            // Best lap numbers are one-based, and the array must be strictly longer than that
            // number. With best lap 3 and a 100-entry array, index 2 is read; best lap 0 yields 0.
            if (sessionHistory.m_lapHistoryData != null && sessionHistory.m_bestLapTimeLapNum > 0 && sessionHistory.m_lapHistoryData.Length > sessionHistory.m_bestLapTimeLapNum)
            {
                return sessionHistory.m_lapHistoryData[sessionHistory.m_bestLapTimeLapNum - 1].m_lapTimeInMS;
            }
            return 0;
        }

        protected override List<Opponent> GD_Opponents()
        {
            var opponents = new List<Opponent>();
            // The participant array's length sets the loop, and the same index i is used in the
            // status, lap, telemetry, motion and history arrays, so those arrays must be at least
            // as long.
            for (int i = 0; i < this.NewData.Raw.PacketParticipantsData.m_participants.Length; i++)
            {
                var carStatus = this.NewData.Raw.PacketCarStatusData.m_carStatusData[i];
                var lapData = this.NewData.Raw.PacketLapData.m_lapData[i];
                var carTelemetry = this.NewData.Raw.PacketCarTelemetryData.m_carTelemetryData[i];
                var motion = this.NewData.Raw.PacketMotionData.m_carMotionData[i];
                var participantData = this.NewData.Raw.PacketParticipantsData.m_participants[i];

                LapHistoryData? bestLap = null;
                LapHistoryData? prevLap = null;
                LapHistoryData? curLap = null;
                if (this.NewData.Raw.PacketSessionHistoryData.TryGetValue(i, out var val))
                {
                    // Best and previous laps are only looked up once a second lap exists in the
                    // history.
                    if (val.m_numLaps > 1)
                    {
                        if (val.m_bestLapTimeLapNum > 0 && val.m_lapHistoryData.Length > val.m_bestLapTimeLapNum)
                        {
                            bestLap = val.m_lapHistoryData[val.m_bestLapTimeLapNum - 1];
                        }
                        if (val.m_numLaps > 1 && val.m_lapHistoryData.Length > val.m_numLaps)
                        {
                            // numLaps - 2 is the last finished lap: with 3 laps in history it
                            // reads index 1, the second lap.
                            prevLap = val.m_lapHistoryData[val.m_numLaps - 2];
                        }
                    }
                    if (val.m_numLaps >= 1 && val.m_numLaps >= 1 && val.m_lapHistoryData.Length > val.m_numLaps)
                    {
                        // numLaps - 1 is the lap in progress: with 3 laps it reads index 2.
                        curLap = val.m_lapHistoryData[val.m_numLaps - 1];
                    }
                }

                // Entries with race number 0 are skipped, as are those whose world position is
                // exactly at the origin on all three axes.
                if (participantData.m_raceNumber != 0)
                {
                    if (motion.m_worldPositionX != 0 || motion.m_worldPositionY != 0 || motion.m_worldPositionZ != 0)
                    {
                        // Null history laps become zero-filled structs through GetValueOrDefault,
                        // so their sector splits come through as zeros. The current lap gets only
                        // two splits, while the best and previous laps get three. Front and rear
                        // compounds both come from the single visual compound.
                        // TrackPositionPercent divides lap distance by GD_TrackLength directly,
                        // without the positive-length check that GD_TrackPositionPercent uses, and
                        // GaptoLeader turns milliseconds into seconds.
                        opponents.Add(new Opponent()
                        {
                            CarName = F12026Strings.GetTeamName(participantData.m_teamId),
                            CarClass = F12026Strings.GetTeamName(participantData.m_teamId),
                            BestLapTime = this.TimeSpanFromMilliseconds(GetBestLapTimeMS(i)),
                            LastLapTime = this.TimeSpanFromMilliseconds(lapData.m_lastLapTimeInMS),
                            Coordinates = new double[] { motion.m_worldPositionX, motion.m_worldPositionY, motion.m_worldPositionZ },
                            Position = lapData.m_carPosition,
                            IsPlayer = i == NewData.Raw.PacketLapData.m_header.m_playerCarIndex,
                            Name = GetName(participantData.m_name),
                            Id = i.ToString(),
                            IsCarInPit = lapData.m_pitStatus > 1,
                            IsCarInPitLane = lapData.m_pitStatus > 0,
                            CurrentLap = lapData.m_currentLapNum,
                            TrackPositionPercent = lapData.m_lapDistance / GD_TrackLength(),
                            GaptoLeader = lapData.m_deltaToRaceLeaderInMS() / 1000.0,
                            Speed = carTelemetry.m_speed,
                            CarNumber = participantData.m_raceNumber.ToString(),
                            BestLapSectorTimes = SectorTimes.FromMillisecondsSplits(bestLap.GetValueOrDefault().m_sector1TimeInMS(), bestLap.GetValueOrDefault().m_sector2TimeInMS(), bestLap.GetValueOrDefault().m_sector3TimeInMS()),
                            LastLapSectorTimes = SectorTimes.FromMillisecondsSplits(prevLap.GetValueOrDefault().m_sector1TimeInMS(), prevLap.GetValueOrDefault().m_sector2TimeInMS(), prevLap.GetValueOrDefault().m_sector3TimeInMS()),
                            CurrentLapSectorTimes = SectorTimes.FromMillisecondsSplits(curLap.GetValueOrDefault().m_sector1TimeInMS(), curLap.GetValueOrDefault().m_sector2TimeInMS()),
                            CurrentSector = lapData.m_sector + 1,
                            CurrentLapTime = TimeSpan.FromMilliseconds(lapData.m_currentLapTimeInMS),
                            FrontTyreCompoundGameCode = ToCompoundName(carStatus.m_visualTyreCompound, NewData.Raw.PacketSessionData.m_formula),
                            RearTyreCompoundGameCode = ToCompoundName(carStatus.m_visualTyreCompound, NewData.Raw.PacketSessionData.m_formula),
                            FrontTyreCompound = ToCompound(carStatus.m_visualTyreCompound, NewData.Raw.PacketSessionData.m_formula),
                            RearTyreCompound = ToCompound(carStatus.m_visualTyreCompound, NewData.Raw.PacketSessionData.m_formula),
                        });
                    }
                }
            }
            // Returns an empty list when no participant passes both filters.
            return opponents;
        }

        private string ToCompoundName(int m_tyreCompound, byte era)
        {
            // Formula value 2 selects the F2_19 table; every other value, including unknown ones,
            // uses the F1 table. ToCompound below uses the same rule.
            if (era == 2)
            {
                return F2_19Compounds.ToCompoundName(m_tyreCompound);
            }
            return F1Compounds.ToCompoundName(m_tyreCompound);
        }

        private string ToCompound(int m_tyreCompound, byte era)
        {
            if (era == 2)
            {
                // Same table choice as ToCompoundName, but returns the mapping's compound value
                // instead of the game code name.
                return F2_19Compounds.ToCompound(m_tyreCompound);
            }
            return F1Compounds.ToCompound(m_tyreCompound);
        }
    }
}
