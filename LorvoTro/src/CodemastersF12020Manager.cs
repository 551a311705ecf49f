/*
 * Turns F1 2020 UDP telemetry into the generic game-manager view. A telemetry reader bound to a
 * UDP port collects packets. GetNewRawData wraps the reader's latest data in a container, and each
 * GD_ override reads player-car fields from that container's Raw view, converting units, scales or
 * indices where needed. Tyre, brake, pressure and wear getters pick array slots 2, 3, 0 and 1 for
 * front-left, front-right, rear-left and rear-right. Running and paused state come from the reader
 * rather than from packet contents, while race and menu state are fixed constants. Opponents are
 * built per participant slot from parallel per-car arrays, and fields the game does not supply are
 * marked NotAvailable and return zero or null.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LorvoTro
{
    /// <summary>
    /// The two type arguments give the raw container type behind NewData.Raw and the reader type
    /// behind datareader, so every getter below reads typed F1 2020 packet fields. IUDPForward is
    /// served through the reader's UDPForwardTargets list.
    /// </summary>
    [GameInstallManagerAttribute(typeof(CodemastersF12020InstallManager))]
    public class CodemastersF12020Manager : GameManagerBase<F12020.Packets.F12020TelemetryContainerEx, F12020.F12020TelemetryReader>,
        IUDPGame,
        IGameManager,
        ICarManager,
        IUDPForward
    {
        /// <summary>
        /// push-to-pass logic doesn't apply to F1 2020
        /// </summary>
        [NotAvailable]
        public override bool? GD_PushToPassActive()
        {
            // Null is returned rather than false, so the value is left unset instead of being
            // reported as off.
            return null;
        }
        [NotAvailable]
        protected override double GD_Handbrake()
        {
            // Handbrake input is not read from the packets, so it is always reported as released.
            return 0;
        }
        protected override int GD_MaxGears()
        {
            // The gear count comes from the player car's status packet, not from a fixed table.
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

        public override bool IsSpectating()
        {
            // Any positive spectating flag counts as spectating, not only the value 1.
            return NewData.Raw.PacketSessionData.m_isSpectating > 0;
        }

        public override List<string> GetGameReportedPressedButtons()
        {
            // The reader keeps the last button status it received. The Buttons enum passed as the
            // type argument tells the shared helper how to turn that status into a list of button
            // names.
            return FI20XXCommon.GetGameReportedPressedButtons<F12020.Packets.Buttons>(datareader.GetLastButtonStatus());
        }

        /// <summary>
        /// The constructor only calls the base. In this class, datareader is assigned only by the
        /// UDPPort setter.
        /// </summary>
        public CodemastersF12020Manager() : base()
        {
        }

        protected override int? GD_EngineMap()
        {
            return NewData.Raw.PlayerCarStatusData.m_fuelMix;
        }

        public override int UDPPort
        {
            get
            {
                // The port is read from the current reader rather than from a separate field, so
                // it always matches the socket the reader was built with.
                return datareader.port;
            }
            set
            {
                // The forward targets are taken from the old reader before it is replaced, so
                // changing the port keeps every forwarding listener; with no previous reader the
                // list starts empty.
                List<System.Net.IPEndPoint> old = new List<System.Net.IPEndPoint>();
                if (datareader != null)
                {
                    datareader.Dispose();
                    old = datareader.UDPForwardTargets;
                }
                // A fresh reader is created on the new port in place of the one disposed above,
                // and the saved forward targets are then copied onto it.
                datareader = new F12020.F12020TelemetryReader(value);
                datareader.UDPForwardTargets = old;
            }
        }

        /// <summary>
        /// The reader returned here is separate from datareader and is not stored. The caller owns
        /// it and must dispose it.
        /// </summary>
        public IDisposable GetNewReader(int port)
        {
            return new F12020.F12020TelemetryReader(port);
        }


        public override void Exit()
        {
            // The null-conditional call lets Exit run even when no port was ever set and no reader
            // exists.
            datareader?.Dispose();
        }

        protected override bool IsGameInMenus()
        {
            // Menus are never reported, so downstream logic always treats the game as out of the
            // menus.
            return false;
        }

        public override F12020.Packets.F12020TelemetryContainerEx GetDataSample()
        {
            var ret = new F12020.Packets.F12020TelemetryContainerEx();
            // FillSharedMemory takes its argument as an object by reference, so the sample
            // container is boxed into boxedSample before the call.
            object boxedSample = ret;
            SharedMemoryHelper.FillSharedMemory(ref boxedSample);

            return ret;
        }

        public override bool IsGameInRace()
        {
            // A race is always reported, so whether data is live depends on IsGameRunning and
            // IsGamePaused instead.
            return true;
        }

        protected override bool IsGamePaused()
        {
            // Treats the game as paused once no packet has arrived for more than half a second.
            return (DateTime.Now - datareader.LastDataReceived).TotalSeconds > 0.5;
        }

        protected override bool IsGameRunning()
        {
            // Running state follows the reader's IsRunning flag rather than anything in the
            // packets.
            return datareader.IsRunning;
        }

        protected override double? GD_GroundSpeedKmH()
        {
            // The speed helper works in metres per second, so multiplying by 3.6 gives km/h, e.g.
            // 50 m/s -> 180 km/h.
            return GameReaderCommon.Feedback.FeedbackData.ToSpeed(NewData.Raw.cmWorldSpeedX, NewData.Raw.cmWorldSpeedY, NewData.Raw.cmWorldSpeedZ) * 3.6;
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // Feedback is filled only when a previous sample exists; otherwise an empty
            // FeedbackData with only the default max speed is returned.
            var enoughData = data.GameRunning && data.GameOldData != null;
            // DefaultMaxSpeed is 150 even when no feedback values can be filled.
            FeedbackData d = new FeedbackData() { DefaultMaxSpeed = 150d };
            if (enoughData)
            {
                // Suspension and wheel speeds come from this CMPacket view of the raw object,
                // while slip, surface and velocity come from the typed NewData.Raw fields.
                var c = (data.NewData.GetRawDataObject() as CMPacket);


                // These values are listed in FL, FR, RL, RR order, which matches the feedback
                // arrays directly, so no index remapping is needed here.
                var velocities = new double[] {
                    c.sSuspensionVelocityFrontLeft,
                    c.sSuspensionVelocityFrontRight,
                    c.sSuspensionVelocityRearLeft,
                    c.sSuspensionVelocityRearRight
                };
                for (int i = 0; i < 4; i++)
                {
                    // The normalised value divides by 2000, so a raw suspension velocity of 1000
                    // becomes 0.5, while the raw value is kept as-is in the Ms array.
                    d.SuspensionVelocity[i] = velocities[i] / 2000d;
                    d.SuspensionVelocityMs[i] = velocities[i];
                }

                for (int i1 = 0; i1 < 4; i1++)
                {
                    // The game's per-wheel arrays are ordered rear-left, rear-right, front-left,
                    // front-right; (i + 2) % 4 maps feedback index 0..3 (FL, FR, RL, RR) onto that
                    // order, e.g. 0 -> 2 and 2 -> 0.
                    d.WheelSlip[i1] = NewData.Raw.PacketMotionData.m_wheelSlip[(i1 + 2) % 4];
                }

                for (int i2 = 0; i2 < 4; i2++)
                {
                    // Surface codes 7 and 4 count as grass or gravel here, and code 1 counts as
                    // kerb; rumble is raised for all three, so any change to one list must be
                    // mirrored in the others.
                    d.WheelInGrassOrGravel[i2] = NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i2 + 2) % 4] == 7 || NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i2 + 2) % 4] == 4;
                    d.WheelRumble[i2] = NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i2 + 2) % 4] == 7 || NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i2 + 2) % 4] == 4 || NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i2 + 2) % 4] == 1 ? 1 : 0;
                    d.WheelsOnKerbs[i2] = NewData.Raw.PlayerCarTelemetryData.m_surfaceType[(i2 + 2) % 4] == 1;
                }

                var velocitiesW = new float[] {
                    c.sWheelSpeedFrontLeft,
                    c.sWheelSpeedFrontRight,
                    c.sWheelSpeedRearLeft,
                    c.sWheelSpeedRearRight
                };
                for (int i3 = 0; i3 < 4; i3++)
                {
                    // Wheel speeds are converted to km/h with the same factor of 3.6 used for
                    // ground speed.
                    d.WheelSpeed[i3] = velocitiesW[i3] * 3.6;
                }

                // Local velocity is built from the player's world velocity together with the car's
                // forward and right direction vectors.
                d.LocalVelocity = CarMotionDataHelper.GetLocalVelocityFromCarMotionData(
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

            return d;
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            // The contextual flag is ignored. Every capability is true except GearGrinding and
            // WheelsRPS, which match the feedback values this class does not fill.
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

        public override bool UseYawCalibration()
        {
            // Yaw calibration is always requested for this game.
            return true;
        }

        protected override double GD_OrientationPitch()
        {
            // Pitch, roll and yaw are converted from radians to degrees and negated so their signs
            // match the dashboard's convention.
            return -GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_pitch);
        }

        protected override double GD_OrientationRoll()
        {
            // Same radian-to-degree conversion and sign flip as pitch. For example, 0.1 rad of
            // roll becomes about -5.73 degrees.
            return -GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_roll);
        }

        protected override double GD_OrientationYaw()
        {
            return -GeometryUtilities.RadianToDegree(NewData.Raw.PlayerMotionData.m_yaw);
        }

        protected override double? GD_AccelerationSway()
        {
            // The g-force values are scaled by standard gravity, 9.80665, to give m/s^2; 1.5 g
            // lateral becomes about 14.7 m/s^2.
            return NewData.Raw.PlayerMotionData.m_gForceLateral*9.80665;
        }

        protected override double? GD_AccelerationHeave()
        {
            // Vertical g uses the same gravity scale as sway and is not negated. For example, 1 g
            // becomes 9.80665 m/s^2.
            return NewData.Raw.PlayerMotionData.m_gForceVertical * 9.80665;
        }

        protected override double? GD_AccelerationSurge()
        {
            // Longitudinal g is negated so that surge points the way the feedback side expects.
            return -NewData.Raw.PlayerMotionData.m_gForceLongitudinal * 9.80665;
        }

        protected override void PreParseData()
        {
        }

        protected override int GD_DRSAvailable()
        {
            // Any positive DRS-allowed value is reported as 1, and zero as 0.
            return NewData.Raw.PlayerCarStatusData.m_drsAllowed > 0 ? 1 : 0;
        }

        protected override int GD_DRSEnabled()
        {
            // DRS counts as enabled whenever the telemetry flag is positive.
            return NewData.Raw.PlayerCarTelemetryData.m_drs > 0 ? 1 : 0;
        }

        protected override double GD_TrackLength()
        {
            // The raw track length is passed through unchanged. It is also the divisor for track
            // position and opponent progress.
            return NewData.Raw.PacketSessionData.m_trackLength;
        }

        protected override double GD_TrackPositionPercent()
        {
            // A zero track length gives infinity or NaN here, since no guard is applied.
            return NewData.Raw.PlayerLapData.m_lapDistance / NewData.Raw.PacketSessionData.m_trackLength;
        }

        protected override double? GD_EstimatedFuelRemaingLaps()
        {
            // Adds back the fraction of the race already driven, so the estimate covers the rest
            // of the race rather than the whole distance. With 10 completed laps at half distance
            // on the lap it subtracts 10.5; a total of 99 laps skips this correction. Max(1, ...)
            // keeps a zero track length from dividing by zero.
            return NewData.Raw.PlayerCarStatusData.m_fuelRemainingLaps + ((GD_TotalLaps() == 99) ? 0 : -(GD_CompletedLaps() + Math.Max(0, NewData.Raw.PlayerLapData.m_lapDistance) / Math.Max(1d, NewData.Raw.PacketSessionData.m_trackLength)));
        }

        protected override TimeSpan? GD_Sector1Time()
        {
            // A sector time of zero or less means the sector has no time yet, so null is returned.
            // For example, 32500 ms becomes 32.5 s.
            if (NewData.Raw.PlayerLapData.m_sector1TimeInMS > 0)
                return TimeSpan.FromMilliseconds(NewData.Raw.PlayerLapData.m_sector1TimeInMS);
            return null;
        }
        protected override TimeSpan? GD_Sector2Time()
        {
            // Sector 2 is reported as a running total of sectors 1 and 2, and only when both are
            // positive.
            if (NewData.Raw.PlayerLapData.m_sector2TimeInMS > 0 && NewData.Raw.PlayerLapData.m_sector1TimeInMS > 0)
                return TimeSpan.FromMilliseconds(NewData.Raw.PlayerLapData.m_sector2TimeInMS + NewData.Raw.PlayerLapData.m_sector1TimeInMS);
            // Null is returned while either sector is still unset, so a partial sum is never
            // shown.
            return null;
        }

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

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return null;
        }

        protected override TimeSpan GD_BestLapTime()
        {
            // The game's best lap is in seconds. For example, 83.2 becomes 1:23.2. It is converted
            // with TimeSpan.FromSeconds directly, unlike current and last lap times, which use
            // TimeSpanFromSeconds.
            return TimeSpan.FromSeconds(NewData.Raw.PlayerLapData.m_bestLapTime);
        }

        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            // Slot 2 of the inner-temperature array is the front-left tyre.
            return NewData.Raw.PlayerCarTelemetryData.m_tyresInnerTemperature[2];
        }
        /// <summary>
        /// Only one temperature exists per tyre besides the inner one, so middle and outer both
        /// return the surface temperature.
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
            // Slot 3 of the inner-temperature array is the front-right tyre.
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
            // Slot 0 of the inner-temperature array is the rear-left tyre.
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
            // Slot 1 of the inner-temperature array is the rear-right tyre.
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
            // Brake input arrives as a fraction and is scaled to percent. For example, 0.25
            // becomes 25.
            return NewData.Raw.PlayerCarTelemetryData.m_brake * 100;
        }

        protected override double? GD_BrakeBias()
        {
            // Brake bias is read from the player's car setup packet, not from telemetry.
            return NewData.Raw.PlayerCarSetup.m_brakeBias;
        }

        protected override double GD_ERSMax()
        {
            // The ERS maximum is a fixed value rather than one read from the packet.
            return 4000000d;
        }

        protected override double GD_ERSStored()
        {
            // Stored energy is reported raw and is measured against the fixed GD_ERSMax value. For
            // example, 2,000,000 stored shows as half of 4,000,000.
            return NewData.Raw.PlayerCarStatusData.m_ersStoreEnergy;
        }

        protected override double GD_BrakeTemperatureFrontLeft()
        {
            // Brake temperatures use the same slot order as the tyres, with slot 2 for front-left.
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
            // Tyre pressures use the same slot order, with slot 2 for front-left.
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
            // World position is returned as X, Y, Z in the game's own axes, with no axis swap or
            // scaling.
            return new double[] {
                NewData.Raw.PlayerMotionData.m_worldPositionX,
                NewData.Raw.PlayerMotionData.m_worldPositionY,
                NewData.Raw.PlayerMotionData.m_worldPositionZ,
            };
        }

        [NotAvailable]
        protected override double GD_CarDamage1()
        {
            // The five car damage channels are not mapped and always return 0.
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
            // The car model is the team name looked up from the player's team id, so every car of
            // a team shares one model name.
            return F12020.F12020Strings.GetTeamName(NewData.Raw.PlayerParticipantData.m_teamId);
        }

        protected override double GD_Clutch()
        {
            // Clutch is scaled from a fraction to percent in the same way as brake and throttle.
            return NewData.Raw.PlayerCarTelemetryData.m_clutch * 100;
        }

        protected override int GD_CompletedLaps()
        {
            // The game numbers the current lap from 1, so completed laps are one less, e.g. lap 5
            // -> 4 completed.
            return NewData.Raw.PlayerLapData.m_currentLapNum - 1;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            // Current lap time goes through the base TimeSpanFromSeconds helper, with null as its
            // second argument.
            return TimeSpanFromSeconds(NewData.Raw.PlayerLapData.m_currentLapTime, null);
        }

        protected override int GD_CurrentSectorIndex()
        {
            // The game's sector index starts at 0, and the dashboard expects it to start at 1.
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
            // The engine temperature field is reported as oil temperature, because there is no
            // separate oil field.
            return NewData.Raw.PlayerCarTelemetryData.m_engineTemperature;
        }

        [NotAvailable]
        protected override double GD_WaterTemperature()
        {
            // Water temperature has no source here and always returns 0.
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
            // Vehicle flag codes as read here: 1 green, 2 blue, 3 yellow; any other value clears
            // all three.
            return NewData.Raw.PlayerCarStatusData.m_vehicleFiaFlags == 2 ? 1 : 0;
        }

        protected override int GD_Flag_Green()
        {
            return NewData.Raw.PlayerCarStatusData.m_vehicleFiaFlags == 1 ? 1 : 0;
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
            return NewData.Raw.PlayerCarStatusData.m_vehicleFiaFlags == 3 ? 1 : 0;
        }

        protected override double GD_Fuel()
        {
            // Fuel in tank and GD_MaxFuel both come from the status packet, so they share one
            // unit.
            return NewData.Raw.PlayerCarStatusData.m_fuelInTank;
        }

        protected override double GD_Throttle()
        {
            // Throttle is scaled from a fraction to percent. For example, 0.8 becomes 80.
            return NewData.Raw.PlayerCarTelemetryData.m_throttle * 100;
        }

        protected override string GD_Gear()
        {
            // The raw gear number is formatted by the reader's GetGear with true as its second
            // argument.
            return datareader.GetGear(NewData.Raw.PlayerCarTelemetryData.m_gear,true);
        }

        protected override int GD_IsInPit()
        {
            // Any positive pit status sets this to 1, the same test as GD_IsInPitLane. Opponents,
            // by contrast, need status above 1 to count as in the pit.
            return NewData.Raw.PlayerLapData.m_pitStatus > 0 ? 1 : 0;
        }

        protected override int GD_IsInPitLane()
        {
            // Any positive pit status counts as being in the pit lane.
            return NewData.Raw.PlayerLapData.m_pitStatus > 0 ? 1 : 0;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpanFromSeconds(NewData.Raw.PlayerLapData.m_lastLapTime, null);
        }

        protected override double GD_MaxFuel()
        {
            // Tank capacity is read from the status packet on each call.
            return NewData.Raw.PlayerCarStatusData.m_fuelCapacity;
        }

        protected override double GD_MaxRpm()
        {
            // Casting to int and clamping at zero keeps a negative or unset max RPM from reaching
            // the dashboard.
            return Math.Max(0,(int)NewData.Raw.PlayerCarStatusData.m_maxRPM);
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }

        protected override int GD_PitLimiterOn()
        {
            // The pit limiter counts as on for any positive status value.
            return NewData.Raw.PlayerCarStatusData.m_pitLimiterStatus > 0 ? 1 : 0;
        }

        protected override int GD_Position()
        {
            // The player's race position is passed through as reported.
            return NewData.Raw.PlayerLapData.m_carPosition;
        }

        protected override double GD_RoadTemperature()
        {
            // The session packet's track temperature is used as road temperature.
            return NewData.Raw.PacketSessionData.m_trackTemperature;
        }

        protected override double GD_Rpms()
        {
            // Engine RPM is passed through unscaled and can be compared against GD_MaxRpm.
            return NewData.Raw.PlayerCarTelemetryData.m_engineRPM;
        }

        protected override TimeSpan GD_SessionTimeLeft()
        {
            // The remaining session time arrives in seconds and is converted to a TimeSpan.
            return TimeSpan.FromSeconds(NewData.Raw.PacketSessionData.m_sessionTimeLeft);
        }

        protected override string GD_SessionTypeName()
        {
            // Session type codes 1 to 12 map to fixed names. For example, 10 gives "Race". Zero
            // and any code outside that range give "unknown".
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
                case 12: return "Time Trial";
                default: return "unknown";
            }
        }

        protected override double GD_SpeedKmh()
        {
            // Speed is taken from telemetry without conversion, unlike ground speed, which is
            // built from world velocity.
            return NewData.Raw.PlayerCarTelemetryData.m_speed;
        }

        protected override int GD_TCActive()
        {
            // Any non-zero traction control setting counts as active. For example, level 2 gives
            // active 1 and level 2.
            return NewData.Raw.PlayerCarStatusData.m_tractionControl > 0 ? 1 : 0;
        }

        protected override int GD_TCLevel()
        {
            return NewData.Raw.PlayerCarStatusData.m_tractionControl;
        }

        protected override int GD_TotalLaps()
        {
            // A total of 99 laps is treated specially by the fuel-laps estimate, which then skips
            // its race-progress correction.
            return NewData.Raw.PacketSessionData.m_totalLaps;
        }

        [NotAvailable]
        protected override string GD_TrackConfig()
        {
            return null;
        }

        protected override string GD_TrackName()
        {
            // The track name is looked up from the session's track id.
            return F12020.F12020Strings.GetTrackName(NewData.Raw.PacketSessionData.m_trackId);
        }

        [NotAvailable]
        protected override double GD_Turbo()
        {
            return 0;
        }

        protected override double GD_TyreTemperatureFrontLeft()
        {
            // Surface temperature slot 2 is front-left. The middle and outer getters for each tyre
            // also return this value.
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
            // Tyre dirt is not supplied and always returns 0.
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
            // The game reports tyre wear as percent worn, so this returns percent remaining, e.g.
            // 30 worn -> 70.
            return 100 - NewData.Raw.PlayerCarStatusData.m_tyresWear[2];
        }

        protected override double GD_TyreWearFrontRight()
        {
            // Percent worn becomes percent remaining here too, using slot 3 for front-right.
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

        protected override F12020.Packets.F12020TelemetryContainerEx GetNewRawData()
        {
            // Each call wraps the reader's latest data in a new container, which becomes the
            // source for NewData.Raw.
            return new F12020.Packets.F12020TelemetryContainerEx(datareader.LatestData);
        }
        public string GetName(char[] data)
        {
            // A null buffer gives null rather than an empty string.
            if (data == null)
            {
                return null;
            }
            // Each char is narrowed to a byte before UTF-8 decoding, and the result is cut at the
            // first NUL, since the name sits in a fixed, zero-padded buffer.
            var nameBytes = data.Select(i => (byte)i).ToArray();
            // UTF-8 decoding covers multi-byte names, since the bytes are taken one per char.
            string _name = Encoding.UTF8.GetString(nameBytes) ?? "";
            return _name.Split('\0')[0];
        }


        protected override List<Opponent> GD_Opponents()
        {
            // A new list is built on each call, so opponent entries do not carry over between
            // samples.
            var opponentsList = new List<Opponent>();
            // The status, lap, telemetry and motion arrays are indexed with the same slot r as the
            // participants array, so all of them must hold at least as many entries as
            // m_participants.
            for (int r = 0; r < NewData.Raw.PacketParticipantsData.m_participants.Length; r++)
            {
                var status = NewData.Raw.PacketCarStatusData.m_carStatusData[r];
                var m_lapData = NewData.Raw.PacketLapData.m_lapData[r];
                var m_carTelemetryData = NewData.Raw.PacketCarTelemetryData.m_carTelemetryData[r];
                var m_carMotionData = NewData.Raw.PacketMotionData.m_carMotionData[r];
                var participantData = NewData.Raw.PacketParticipantsData.m_participants[r];
                // A race number of zero marks an unused participant slot, so it is skipped before
                // any per-car values are read.
                if (participantData.m_raceNumber == 0)
                    continue;
                // Counts the participants up to and including this one that share its driver id,
                // so the first car with a given id gets 1 and later duplicates get 2, 3 and so on;
                // only counts above 1 are appended to the name.
                int cloneCarIndex = NewData.Raw.PacketParticipantsData.m_participants.Take(r + 1).Where(j => j.m_driverId == participantData.m_driverId).Count();
                //skip initial 0 positions
                if ((m_carMotionData.m_worldPositionX == 0)
                    && (m_carMotionData.m_worldPositionY == 0)
                    && (m_carMotionData.m_worldPositionZ == 0))
                {
                    // A car whose world position is exactly zero on all three axes is left out of
                    // the list.
                    continue;
                }
                else
                {
                    // IsCarInPit needs pit status above 1 while IsCarInPitLane needs above 0, so
                    // status 1 counts only as the pit lane. A driver id above 99 shows the team
                    // name without a clone suffix. Otherwise, two cars with the same driver id in
                    // slots 3 and 9 are named "X" and "X 2". One visual compound value fills both
                    // front and rear tyres. Progress divides lap distance by GD_TrackLength.
                    opponentsList.Add(new Opponent()
                    {
                        CarName = F12020.F12020Strings.GetTeamName(participantData.m_teamId),
                        BestLapTime = TimeSpanFromSeconds(m_lapData.m_bestLapTime, null),
                        LastLapTime = TimeSpanFromSeconds(m_lapData.m_lastLapTime, null),
                        Coordinates = new double[]
                        {
                            m_carMotionData.m_worldPositionX,
                            m_carMotionData.m_worldPositionY,
                            m_carMotionData.m_worldPositionZ,
                        },
                        Position = m_lapData.m_carPosition,
                        IsPlayer = r == NewData.Raw.PacketLapData.m_header.m_playerCarIndex,
                        Name = participantData.m_driverId > 99 ? F12020.F12020Strings.GetTeamName(participantData.m_teamId) : F12020.F12020Strings.GetDriverName(participantData.m_driverId) + (cloneCarIndex > 1 ? $" {cloneCarIndex}" : ""),
                        Id = r.ToString(),
                        IsCarInPit = m_lapData.m_pitStatus > 1,
                        IsCarInPitLane = m_lapData.m_pitStatus > 0,
                        CurrentLap = m_lapData.m_currentLapNum,
                        TrackPositionPercent = m_lapData.m_lapDistance / GD_TrackLength(),
                        Speed = m_carTelemetryData.m_speed,
                        CarClass = null,
                        CarNumber = participantData.m_raceNumber.ToString(),
                        FrontTyreCompoundGameCode = ToCompoundName(status.m_visualTyreCompound),
                        RearTyreCompoundGameCode = ToCompoundName(status.m_visualTyreCompound),
                        FrontTyreCompound = ToCompound(status.m_visualTyreCompound),
                        RearTyreCompound = ToCompound(status.m_visualTyreCompound),
                        CurrentSector = m_lapData.m_sector + 1
                    });
                }
            }

            // Skipped slots leave no gaps in the list, and each entry's Id keeps its original slot
            // index as a string.
            return opponentsList;
        }
        /// <summary>
        /// Maps the visual compound code to a lowercase name; unknown codes give null.
        /// </summary>
        string ToCompoundName(int m_tyreCompound)
        {
            switch (m_tyreCompound)
            {
                case 16:
                    return "soft";
                case 17:
                    return "medium";
                case 18:
                    return "hard";
                case 7:
                    return "inter";
                case 8:
                    return "wet";
                // Any code not listed, including zero, gives null, so the opponent's front and
                // rear compound names stay unset.
                default:
                    return null;
            }
        }
        /// <summary>
        /// Same codes as ToCompoundName, but returned as one-letter abbreviations.
        /// </summary>
        string ToCompound(int m_tyreCompound)
        {
            switch (m_tyreCompound)
            {
                case 16:
                    return "S";
                case 17:
                    return "M";
                case 18:
                    return "H";
                case 7:
                    return "I";
                case 8:
                    return "W";
                default:
                    // As in ToCompoundName, unlisted codes give null rather than a letter.
                    return null;
            }
        }
    }
}
