using GameReaderCommon;
using R3E;
using R3E.Constant;
using R3E.Data;
using R3EVersion2;
using R3EVersion2.Data;
using RREReader.QuickType;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TaltaZa;
using TaltaZa.Extensions;
using Feedback = GameReaderCommon.Feedback;

namespace R3EReader {
    /// <summary>
    /// Reads the game's shared memory through a small version header, then maps either the current
    /// or the legacy layout into the host's values. Legacy frames are converted into the current
    /// layout before any getter reads them.
    /// </summary>
    public class RREManager: GameManagerBase<Shared, SharedMemoryReader<Shared>> {
        // Shared memory reader for the header, used to determine the version of the shared memory stream
        private SharedMemoryReader<SharedHeader> headerReader;

        // Shared memory reader for the legacy shared memory layout
        private SharedMemoryReader<LegacyShared> legacyReader;

        // Flag indicating if the legacy shared memory is being used
        private bool isLegacy;

        // Method to check if Push To Pass is active
        public override bool? GD_PushToPassActive() {
            return NewData.Raw.PushToPass.Engaged > 0;
        }

        // Method to get the handbrake value, currently not available
        [NotAvailable]
        protected override double GD_Handbrake() {
            return 0;
        }

        // Method to get the maximum number of gears
        protected override int GD_MaxGears() {
            return NewData.Raw.NumGears;
        }

        // Method to get the left turn indicator, currently not available
        [NotAvailable]
        public override int GD_TurnIndicatorLeft() {
            return 0;
        }

        // Method to get the right turn indicator, currently not available
        [NotAvailable]
        public override int GD_TurnIndicatorRight() {
            return 0;
        }

        // Method to get the maximum ERS percentage, currently not available
        [NotAvailable]
        protected override double GD_ERSMax() {
            return 0;
        }

        // Method to get the stored ERS percentage, currently not available
        [NotAvailable]
        protected override double GD_ERSStored() {
            return 0;
        }

        // Method to get the engine map setting
        protected override int? GD_EngineMap() {
            return NewData.Raw.EngineMapSetting;
        }

        // Property to store the R3E infos
        public R3EInfos R3EInfos { get; private set; }

        // Constructor for the RREManager class
        public RREManager() {
            // Initialize the shared memory readers with the correct names
            headerReader = new SharedMemoryReader<SharedHeader>("$R3E", false);
            // The version is logged once, on the first connection to the header.
            headerReader.OnInitialConnect += HeaderReader_OnInitialConnect;
            legacyReader = new SharedMemoryReader<LegacyShared>("$R3E", false);
            datareader = new SharedMemoryReader<Shared>("$R3E", false);
        }

        // Event handler for the initial connection of the header reader
        private void HeaderReader_OnInitialConnect(object sender, EventArgs e) {
            // Read the shared header to determine the version of the shared memory stream
            var header = headerReader.ReadFast();
            SimHub.Logging.Current.Info($"R3EReader: Detected R3E memory version {header.VersionMajor}.{header.VersionMinor}");
        }

        // Method to start the manager
        public override void Start() {
            try {
                // The optional data file supplies car, class and team names; any read or parse
                // failure is ignored, so R3EInfos can stay null.
                if (DetectedInstallPath != null) {
                    // Try to read the R3E data file
                    string filePath = Path.Combine(DetectedInstallPath, "Game\\GameData\\General\\r3e-data.json");
                    if (File.Exists(filePath)) {
                        R3EInfos = R3EInfos.FromJson(File.ReadAllText(filePath));
                    }
                }
            } catch { }

            // The base start runs even when the data file could not be loaded.
            base.Start();
        }

        // Method to check if the game is in menus
        protected override bool IsGameInMenus() {
            return false;
        }

        // Method to get the track length
        protected override double GD_TrackLength() {
            return NewData.Raw.LayoutLength;
        }

        // Method to convert the gear value to a string
        public static string GetGear(int gear) {
            // Gear 0 is shown as neutral and -1 as reverse; any other value is shown as its
            // number.
            if (gear == 0)
                return "N";
            if (gear == -1)
                return "R";
            return gear.ToString();
        }

        // Method to get the feedback capabilities
        protected override Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual) {
            return new Feedback.FeedbackCapabilities() {
                Brake = true,
                Gear = true,
                GearGrinding = false,
                WheelsRPS = true,
                WheelsSpeed = true,
                RPM = true,
                WheelsRumble = true,
                WheelsOnKerbs = true,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSlip = true,
                Yaw = true,
                Pitch = true,
                Roll = true,
                Coordinates = true,
                SuspensionVelocityCalibrationRate = 99,
                Sway = true,
                Surge = true,
                Heave = true,
                TCActive = true,
                ABSActive = true,
                GroundSpeed = true,
                LocalVelocity = true,
                HasTrackLength = true,
                HasTrackProgression = true,
                PitchChangeVelocity = true,
                RollChangeVelocity = true,
                YawChangeVelocity = true
            };
        }

        // Method to get the ground speed in km/h
        protected override double? GD_GroundSpeedKmH() {
            // Speed in m/s is multiplied by 3.6 to give km/h.
            return Feedback.FeedbackData.ToSpeed(
                data.GameNewData.Raw.Player.Velocity.X,
                 data.GameNewData.Raw.Player.Velocity.Y,
                 data.GameNewData.Raw.Player.Velocity.Z
                ) * 3.6;
        }

        // Method to get the pitch change velocity
        protected override double? GD_PitchChangeVelocity() {
            // Pitch rate is negated to match the sign of the host; roll and yaw keep the game's
            // sign.
            return -GeometryUtilities.RadianToDegree(NewData.Raw.Player.LocalAngularVelocity.X);
        }

        // Method to get the roll change velocity
        protected override double? GD_RollChangeVelocity() {
            return GeometryUtilities.RadianToDegree(NewData.Raw.Player.LocalAngularVelocity.Z);
        }

        // Method to get the yaw change velocity
        protected override double? GD_YawChangeVelocity() {
            return GeometryUtilities.RadianToDegree(NewData.Raw.Player.LocalAngularVelocity.Y);
        }

        // Method to get the feedback data
        protected override Feedback.FeedbackData GD_FeedbackData() {
            // Feedback values are only filled once a previous frame exists; otherwise a blank
            // object with only the default max speed is returned.
            bool hasData = data.GameRunning && data.GameOldData != null;
            var data1 = new Feedback.FeedbackData() {
                DefaultMaxSpeed = 150
            };
            if (hasData) {
                // The axes are negated and reordered into the host's local velocity order:
                // forward, sideways, vertical.
                data1.LocalVelocity = new Feedback.LocalVelocity(-NewData.Raw.Player.LocalVelocity.Z, -NewData.Raw.Player.LocalVelocity.X, -NewData.Raw.Player.LocalVelocity.Y);
                // Grip of 1 maps to zero slip and grip of 0.5 maps to full slip; for example, a
                // grip of 0.8 gives a slip of 0.4.
                data1.FrontLeftWheelSlip = (1f - NewData.Raw.TireGrip.FrontLeft) * 2;
                data1.FrontRightWheelSlip = (1f - NewData.Raw.TireGrip.FrontRight) * 2;
                data1.RearLeftWheelSlip = (1f - NewData.Raw.TireGrip.RearLeft) * 2;
                data1.RearRightWheelSlip = (1f - NewData.Raw.TireGrip.RearRight) * 2;
                data1.FrontRightWheelRPS = -NewData.Raw.TireRps.FrontRight;
                data1.FrontLeftWheelRPS = -NewData.Raw.TireRps.FrontLeft;
                data1.RearLeftWheelRPS = -NewData.Raw.TireRps.RearLeft;
                data1.RearRightWheelRPS = -NewData.Raw.TireRps.RearRight;
                // Tyre speed is negated and converted from m/s to km/h, so 10 m/s becomes 36 km/h.
                data1.FrontLeftWheelSpeed = -NewData.Raw.TireSpeed.FrontLeft * 3.6;
                data1.FrontRightWheelSpeed = -NewData.Raw.TireSpeed.FrontRight * 3.6;
                data1.RearLeftWheelSpeed = -NewData.Raw.TireSpeed.RearLeft * 3.6;
                data1.RearRightWheelSpeed = -NewData.Raw.TireSpeed.RearRight * 3.6;
                data1.FrontLeftWheelRumble = CheckRumble(NewData.Raw.TireOnMtrl.FrontLeft);
                data1.FrontRightWheelRumble = CheckRumble(NewData.Raw.TireOnMtrl.FrontRight);
                data1.RearLeftWheelRumble = CheckRumble(NewData.Raw.TireOnMtrl.RearLeft);
                data1.RearRightWheelRumble = CheckRumble(NewData.Raw.TireOnMtrl.RearRight);
                data1.WheelsOnKerbs[0] = CheckKerbs(NewData.Raw.TireOnMtrl.FrontLeft);
                data1.WheelsOnKerbs[1] = CheckKerbs(NewData.Raw.TireOnMtrl.FrontRight);
                data1.WheelsOnKerbs[2] = CheckKerbs(NewData.Raw.TireOnMtrl.RearLeft);
                data1.WheelsOnKerbs[3] = CheckKerbs(NewData.Raw.TireOnMtrl.RearRight);
                // A third-spring velocity of -1 marks it as unused, so the per-corner suspension
                // velocity is taken instead. When present, both wheels on that axle share the
                // single third-spring value.
                if (NewData.Raw.Player.ThirdSpringSuspensionVelocityFront != -1) {
                    // The suspension velocity is scaled by 10 for the feedback channel; the Ms
                    // fields further down keep the raw value.
                    data1.FrontLeftSuspensionVelocity = NewData.Raw.Player.ThirdSpringSuspensionVelocityFront * 10;
                    data1.FrontRightSuspensionVelocity = NewData.Raw.Player.ThirdSpringSuspensionVelocityFront * 10;
                } else {
                    data1.FrontLeftSuspensionVelocity = NewData.Raw.Player.SuspensionVelocity.FrontLeft * 10;
                    data1.FrontRightSuspensionVelocity = NewData.Raw.Player.SuspensionVelocity.FrontRight * 10;
                }
                if (NewData.Raw.Player.ThirdSpringSuspensionVelocityRear != -1) {
                    data1.RearLeftSuspensionVelocity = NewData.Raw.Player.ThirdSpringSuspensionVelocityRear * 10;
                    data1.RearRightSuspensionVelocity = NewData.Raw.Player.ThirdSpringSuspensionVelocityRear * 10;
                } else {
                    data1.RearLeftSuspensionVelocity = NewData.Raw.Player.SuspensionVelocity.RearLeft * 10;
                    data1.RearRightSuspensionVelocity = NewData.Raw.Player.SuspensionVelocity.RearRight * 10;
                }
                if (NewData.Raw.Player.ThirdSpringSuspensionVelocityFront != -1) {
                    data1.FrontLeftSuspensionVelocityMs = NewData.Raw.Player.ThirdSpringSuspensionVelocityFront;
                    data1.FrontRightSuspensionVelocityMs = NewData.Raw.Player.ThirdSpringSuspensionVelocityFront;
                } else {
                    data1.FrontLeftSuspensionVelocityMs = NewData.Raw.Player.SuspensionVelocity.FrontLeft;
                    data1.FrontRightSuspensionVelocityMs = NewData.Raw.Player.SuspensionVelocity.FrontRight;
                }
                if (NewData.Raw.Player.ThirdSpringSuspensionVelocityRear != -1) {
                    data1.RearLeftSuspensionVelocityMs = NewData.Raw.Player.ThirdSpringSuspensionVelocityRear;
                    data1.RearRightSuspensionVelocityMs = NewData.Raw.Player.ThirdSpringSuspensionVelocityRear;
                } else {
                    data1.RearLeftSuspensionVelocityMs = NewData.Raw.Player.SuspensionVelocity.RearLeft;
                    data1.RearRightSuspensionVelocityMs = NewData.Raw.Player.SuspensionVelocity.RearRight;
                }
            }
            return data1;
        }

        // Helper method to check rumble
        private double CheckRumble(int mtrlTypm) {
            // Material codes 2, 3, 4 and 5 produce rumble; code 5 alone also counts as a kerb.
            return mtrlTypm.In(2, 4, 5, 3) ? 1 : 0;
        }

        // Helper method to check kerbs
        private bool CheckKerbs(int mtrlTypm) {
            return mtrlTypm.In(5);
        }

        // Method to exit the manager and dispose resources
        public override void Exit() {
            // All three readers are disposed on exit, whichever layout was in use.
            headerReader.Dispose();
            datareader.Dispose();
            legacyReader.Dispose();
        }

        // Method to get the engine ignition state
        protected override int GD_EngineIgnitionOn() {
            // The player is found by slot id among the active drivers. If no driver matches,
            // FirstOrDefault returns a default entry whose engine state reads as off.
            return NewData.Raw.DriverData.Take(NewData.Raw.NumCars).
                FirstOrDefault(i => i.DriverInfo.SlotId == NewData.Raw.VehicleInfo.SlotId).EngineState >= 1 ? 1 : 0;
        }

        // Method to get the engine start state
        protected override int GD_EngineStarted() {
            return NewData.Raw.DriverData.Take(NewData.Raw.NumCars).
                FirstOrDefault(i => i.DriverInfo.SlotId == NewData.Raw.VehicleInfo.SlotId).EngineState >= 2 ? 1 : 0;
        }

        // Method to get a zero-initialized Shared object
        public override Shared GetDataSample() {
            return SharedMemoryHelper.CreateZeroInitialized<Shared>();
        }

        // Method to check if the game is in a race
        public override bool IsGameInRace() {
            // A menus value of 0 or more is treated as being in a race.
            return NewData.Raw.GameInMenus >= 0;
        }

        // Method to get the ABS active state
        protected override int GD_ABSActive() {
            // ABS and TC count as active only when the aid setting reads 5.
            return NewData.Raw.AidSettings.Abs == 5 ? 1 : 0;
        }

        // Method to get the ABS level
        protected override int GD_ABSLevel() {
            return NewData.Raw.AbsSetting;
        }

        // Method to get the air temperature, currently not available
        [NotAvailable]
        protected override double GD_AirTemperature() {
            return 0;
        }

        // Method to get the all-time best lap time, currently not available
        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest() {
            return default;
        }

        // Method to get the best lap time
        protected override TimeSpan GD_BestLapTime() {
            return TimeSpanFromSeconds(NewData.Raw.LapTimeBestSelf, TimeSpan.Zero);
        }

        // Method to get the brake value
        protected override double GD_Brake() {
            return NewData.Raw.Brake * 100;
        }

        // Method to get the brake bias
        protected override double? GD_BrakeBias() {
            // The raw bias is inverted and scaled to a percentage; for example, a raw 0.42 becomes
            // 58.
            return (1 - (NewData.Raw.BrakeBias)) * 100;
        }

        // Methods to get the brake temperatures
        protected override double GD_BrakeTemperatureFrontLeft() {
            return NewData.Raw.BrakeTemp.FrontLeft.CurrentTemp;
        }
        protected override double GD_BrakeTemperatureFrontRight() {
            return NewData.Raw.BrakeTemp.FrontRight.CurrentTemp;
        }
        protected override double GD_BrakeTemperatureRearLeft() {
            return NewData.Raw.BrakeTemp.RearLeft.CurrentTemp;
        }
        protected override double GD_BrakeTemperatureRearRight() {
            return NewData.Raw.BrakeTemp.RearRight.CurrentTemp;
        }

        // Method to get the car coordinates
        protected override double[] GD_CarCoordinates() {
            // Z is negated so both player and opponent coordinates use the same handedness.
            return new double[] { NewData.Raw.Player.Position.X, NewData.Raw.Player.Position.Y, -NewData.Raw.Player.Position.Z };
        }

        // Methods to get the car damage
        protected override double GD_CarDamage1() {
            return NewData.Raw.CarDamage.Aerodynamics;
        }
        protected override double GD_CarDamage2() {
            return NewData.Raw.CarDamage.Engine;
        }
        protected override double GD_CarDamage3() {
            return NewData.Raw.CarDamage.Transmission;
        }
        [NotAvailable]
        protected override double GD_CarDamage4() {
            return 0;
        }
        [NotAvailable]
        protected override double GD_CarDamage5() {
            return 0;
        }

        // Method to get the car model
        protected override string GD_CarModel() {
            return GetName(data.GameNewData.Raw.VehicleInfo.Name);
        }

        // Method to get the car id
        protected override string GD_CarId() {
            return data.GameNewData.Raw.VehicleInfo.ModelId + "," + GD_CarModel();
        }

        // Method to get the clutch value
        protected override double GD_Clutch() {
            return NewData.Raw.Clutch * 100;
        }

        // Method to get the completed laps
        protected override int GD_CompletedLaps() {
            return NewData.Raw.CompletedLaps;
        }

        // Method to get the current lap time
        protected override TimeSpan GD_CurrentLapTime() {
            return TimeSpanFromSeconds(NewData.Raw.LapTimeCurrentSelf, TimeSpan.Zero);
        }

        // Method to get the current sector index
        protected override int GD_CurrentSectorIndex() {
            // A track sector of 0 is reported as sector 3, so sector indices stay in the range 1
            // to 3.
            return NewData.Raw.TrackSector == 0 ? 3 : NewData.Raw.TrackSector;
        }

        // Method to get the delta to all-time best, currently not available
        [NotAvailable]
        protected override double? GD_DeltaToAllTimeBest() {
            return default;
        }

        // Method to get the delta to session best
        [NotAvailable]
        protected override double? GD_DeltaToSessionBest() {
            // Deltas below -999 are reported as zero; the game uses very negative values when no
            // delta is available.
            return NewData.Raw.TimeDeltaBestSelf < -999 ? 0 : NewData.Raw.TimeDeltaBestSelf;
        }

        // Method to get the DRS Available
        protected override int GD_DRSAvailable() {
            return NewData.Raw.Drs.Available > 0 ? 1 : 0;
        }

        // Method to get the DRS enabled state
        protected override int GD_DRSEnabled() {
            return NewData.Raw.Drs.Engaged > 0 ? 1 : 0;
        }

        // Methods to get the oil and water temperatures
        protected override double GD_OilPressure() {
            // Oil pressure is converted from kPa to psi: 400 kPa gives about 58 psi.
            return NewData.Raw.EngineOilPressure * 0.145038;
        }
        protected override double GD_OilTemperature() {
            return NewData.Raw.EngineOilTemp;
        }
        protected override double GD_WaterTemperature() {
            return NewData.Raw.EngineWaterTemp;
        }

        // Method to get the engine torque, currently not available
        [NotAvailable]
        protected override double GD_EngineTorque() {
            return 0;
        }

        // Methods to get the flag states
        protected override int GD_Flag_Black() {
            return NewData.Raw.Flags.Black == 1 ? 1 : 0;
        }
        protected override int GD_Flag_Blue() {
            return NewData.Raw.Flags.Blue == 1 ? 1 : 0;
        }
        protected override int GD_Flag_Green() {
            return NewData.Raw.Flags.Green == 1 ? 1 : 0;
        }
        protected override int GD_Flag_Checkered() {
            return NewData.Raw.Flags.Checkered == 1 ? 1 : 0;
        }
        [NotAvailable]
        protected override int GD_Flag_Orange() {
            return 0;
        }
        protected override int GD_Flag_White() {
            return NewData.Raw.Flags.White == 1 ? 1 : 0;
        }
        protected override int GD_Flag_Yellow() {
            return NewData.Raw.Flags.Yellow == 1 ? 1 : 0;
        }

        // Method to get the fuel value
        protected override double GD_Fuel() {
            return NewData.Raw.FuelLeft;
        }

        // Method to get the throttle value
        protected override double GD_Throttle() {
            return NewData.Raw.Throttle * 100;
        }

        // Method to get the gear value
        protected override string GD_Gear() {
            return GetGear(NewData.Raw.Gear);
        }

        // Methods to check if the car is in the pit
        protected override int GD_IsInPit() {
            return NewData.Raw.InPitlane > 0 ? 1 : 0;
        }
        protected override int GD_IsInPitLane() {
            return NewData.Raw.InPitlane > 0 ? 1 : 0;
        }

        // Method to get the last lap time
        protected override TimeSpan GD_LastLapTime() {
            return TimeSpanFromSeconds(NewData.Raw.LapTimePreviousSelf, TimeSpan.Zero);
        }

        // Methods to get the sector times
        protected override TimeSpan? GD_Sector1Time() {
            // Sector times are withheld while still in the first sector. Sector 2 is withheld
            // until sector 2 has been completed.
            if (GD_CurrentSectorIndex() <= 1)
                return default;
            return TimeSpanFromSeconds(NewData.Raw.SectorTimesCurrentSelf.Sector1, TimeSpan.Zero);
        }

        protected override TimeSpan? GD_Sector2Time() {
            if (GD_CurrentSectorIndex() <= 2)
                return default;
            return TimeSpanFromSeconds(NewData.Raw.SectorTimesCurrentSelf.Sector2, TimeSpan.Zero);
        }

        // Method to get the maximum fuel capacity
        protected override double GD_MaxFuel() {
            return NewData.Raw.FuelCapacity;
        }

        // Method to get the maximum RPM
        protected override double GD_MaxRpm() {
            return Utilities.RpsToRpm(NewData.Raw.MaxEngineRps);
        }

        // Method to get the redline RPM
        protected override double GD_Redline() {
            // Upshift RPS is converted to RPM and rounded to one decimal for the redline.
            return Math.Round(Utilities.RpsToRpm(NewData.Raw.UpshiftRps), 1);
        }

        // Method to get the maximum turbo boost, currently not available
        [NotAvailable]
        protected override double GD_MaxTurbo() {
            return 0;
        }

        // Helper method to get the name from the byte array
        public string GetName(byte[] data) {
            if (data == null)
                return null;
            // The name bytes are decoded as UTF-8 and cut at the first NUL, because the fixed-size
            // buffer is padded with zeros. A null array returns null.
            return (Encoding.UTF8.GetString(data) ?? "").Split('\0')[0];
        }

        // Method to get the track position percentage
        protected override double GD_TrackPositionPercent() {
            return NewData.Raw.LapDistanceFraction;
        }

        // Method to get the opponents
        protected override List<Opponent> GD_Opponents() {
            // totalGap is mutated inside the projection, which depends on ToList enumerating the
            // sequence exactly once.
            double totalGap = 0;
            // Drivers are grouped by place and only the first entry of each place is kept, so a
            // duplicate place reported during a position change yields one opponent per place.
            // Only the first NumCars entries of the driver array are considered.
            return NewData.Raw.DriverData.Take(NewData.Raw.NumCars).
                GroupBy(i => i.Place).
                Select(i => i.First()).
                OrderBy(i => i.Place).
                Select(i => {
                    Class classData = null;
                    // Class, car and team lookups are skipped when the data file was not loaded;
                    // the names then stay null.
                    R3EInfos?.Classes.TryGetValue(i.DriverInfo.ClassId.ToString(), out classData);
                    PurpleCar carData = null;
                    R3EInfos?.Cars.TryGetValue(i.DriverInfo.ModelId.ToString(), out carData);
                    // TimeDeltaFront is summed in place order to build the gap to the leader;
                    // negative deltas are clamped to zero so they never shrink the running total.
                    // For example, deltas of 0, 1.2 and 0.8 give gaps of 0, 1.2 and 2.0 seconds.
                    // The total is captured by the lambda, so the sequence must stay ordered by
                    // place before this step.
                    totalGap += Math.Max(0, i.TimeDeltaFront);
                    return new Opponent() {
                        CarName = carData?.Name,
                        IsPlayer = i.DriverInfo.SlotId == NewData.Raw.VehicleInfo.SlotId,
                        Coordinates = new double[] { i.Position.X, i.Position.Y, -i.Position.Z },
                        Position = i.Place,
                        CarClass = classData?.Name,
                        Name = GetName(i.DriverInfo.Name),
                        TeamName = GetTeamName(i.DriverInfo.TeamId),
                        CarNumber = i.DriverInfo.CarNumber.ToString(),
                        BestLapTime = TimeSpanFromSeconds(i.SectorTimeBestSelf.Sector3, default),
                        LastLapTime = TimeSpanFromSeconds(i.SectorTimePreviousSelf.Sector3, default),
                        IsCarInPit = i.InPitlane > 0,
                        IsCarInPitLane = i.InPitlane > 0,
                        CurrentLap = i.CompletedLaps + 1,
                        TrackPositionPercent = i.LapDistance / NewData.Raw.LayoutLength,
                        GaptoLeader = totalGap,
                        Speed = i.CarSpeed * 3.6,
                        BestLapSectorTimes = SectorTimes.FromTimes(new double?[] {
                            i.SectorTimeBestSelf.Sector1 * 1000,
                            i.SectorTimeBestSelf.Sector2 * 1000,
                            i.SectorTimeBestSelf.Sector3 * 1000
                        }),
                        LastLapSectorTimes = SectorTimes.FromTimes(new double?[] {
                            i.SectorTimePreviousSelf.Sector1 * 1000,
                            i.SectorTimePreviousSelf.Sector2 * 1000,
                            i.SectorTimePreviousSelf.Sector3 * 1000
                        }),
                        CurrentLapSectorTimes = SectorTimes.FromTimes(new double?[] {
                            i.SectorTimeCurrentSelf.Sector1 * 1000,
                            i.SectorTimeCurrentSelf.Sector2 * 1000,
                        }),
                        CurrentLapTime = TimeSpan.FromMilliseconds(i.LapTimeCurrentSelf * 1000),
                        FrontTyreCompoundGameCode = ((TireSubtype)i.TireSubtypeFront).ToString(),
                        RearTyreCompoundGameCode = ((TireSubtype)i.TireSubtypeRear).ToString(),
                        FrontTyreCompound = ((TireSubtype)i.TireSubtypeFront).ToString().Substring(0, 1),
                        RearTyreCompound = ((TireSubtype)i.TireSubtypeRear).ToString().Substring(0, 1)
                    };
                }).ToList();
        }

        // Get team name by id
        private string GetTeamName(int teamId) {
            Team team = null;
            R3EInfos?.Teams.TryGetValue(teamId.ToString(), out team);
            return team?.Name;
        }

        // Method to get the pit limiter state
        protected override int GD_PitLimiterOn() {
            return NewData.Raw.PitLimiter > 0 ? 1 : 0;
        }

        // Method to get the position
        protected override int GD_Position() {
            return NewData.Raw.Position;
        }

        // Method to get the road temperature, currently not available
        [NotAvailable]
        protected override double GD_RoadTemperature() {
            return 0;
        }

        // Method to get the RPMs
        protected override double GD_Rpms() {
            return Utilities.RpsToRpm(NewData.Raw.EngineRps);
        }

        // Method to get the session time left
        protected override TimeSpan GD_SessionTimeLeft() {
            return TimeSpanFromSeconds(NewData.Raw.SessionTimeRemaining, TimeSpan.Zero);
        }

        // Method to get the session type name
        protected override string GD_SessionTypeName() {
            return ((Session)NewData.Raw.SessionType).ToString();
        }

        // Method to get the speed in km/h
        protected override double GD_SpeedKmh() {
            return Utilities.MpsToKph(data.GameNewData.Raw.CarSpeed);
        }

        // Method to get the new lap trigger
        protected override NewLapTrigger NewLapTrigger => NewLapTrigger.NewLapCountArrived;

        // Property to store the logging
        public object Logging { get; private set; }

        // Method to check if the lap is valid
        protected override bool GD_IsLapValid() {
            // Without a previous frame, the lap is reported as valid.
            if (data.GameOldData == null)
                return true;

            // While the start lights read 0 to 5, the lap is treated as valid and any earlier
            // invalidation is cleared, so movement on the grid does not spoil the first lap.
            if (data.GameNewData.Raw.StartLights >= 0 && data.GameNewData.Raw.StartLights < 6) {
                // While the lights are counting down we cannot invalidate any laps
                ResetLapInvalidatedStatus();
                return true;
            }

            return data.GameNewData.Raw.CurrentLapValid > 0;
        }

        // Method to get the Traction Control active state
        protected override int GD_TCActive() {
            return NewData.Raw.AidSettings.Tc == 5 ? 1 : 0;
        }

        // Method to get the Traction Control level
        protected override int GD_TCLevel() {
            return NewData.Raw.TractionControlSetting;
        }

        // Method to get the total laps
        protected override int GD_TotalLaps() {
            return NewData.Raw.NumberOfLaps;
        }

        // Method to get the track config
        protected override string GD_TrackConfig() {
            return GetName(data.GameNewData.Raw.LayoutName);
        }

        // Method to get the track name
        protected override string GD_TrackName() {
            return GetName(data.GameNewData.Raw.TrackName);
        }

        // Method to get the turbo boost, currently not available
        [NotAvailable]
        protected override double GD_Turbo() {
            return NewData.Raw.TurboPressure;
        }

        // Methods to get the tire temperatures
        protected override double GD_TyreTemperatureFrontLeft() {
            return NewData.Raw.TireTemp.FrontLeft.CurrentTemp.Center;
        }
        protected override double GD_TyreTemperatureFrontRight() {
            return NewData.Raw.TireTemp.FrontRight.CurrentTemp.Center;
        }
        protected override double GD_TyreTemperatureRearLeft() {
            return NewData.Raw.TireTemp.RearLeft.CurrentTemp.Center;
        }
        protected override double GD_TyreTemperatureRearRight() {
            return NewData.Raw.TireTemp.RearRight.CurrentTemp.Center;
        }

        // Methods to get the tire pressures (convert from kPa to psi)
        protected override double GD_TyrePressureFrontLeft() {
            // Converts kPa to psi: 0.000145038 * 1000 is 0.145038, so 200 kPa gives about 29 psi.
            return NewData.Raw.TirePressure.FrontLeft * 0.000145038 * 1000;
        }
        protected override double GD_TyrePressureFrontRight() {
            return NewData.Raw.TirePressure.FrontRight * 0.000145038 * 1000;
        }
        protected override double GD_TyrePressureRearLeft() {
            return NewData.Raw.TirePressure.RearLeft * 0.000145038 * 1000;
        }
        protected override double GD_TyrePressureRearRight() {
            return NewData.Raw.TirePressure.RearRight * 0.000145038 * 1000;
        }

        // Methods to get the tire temperatures per zone
        protected override double GD_TyreTemperatureFrontLeftInner() {
            // On the left-side tyres the inner zone is the right reading and the outer zone is the
            // left reading; the right-side tyres use the opposite mapping.
            return NewData.Raw.TireTemp.FrontLeft.CurrentTemp.Right;
        }
        protected override double GD_TyreTemperatureFrontLeftMiddle() {
            return NewData.Raw.TireTemp.FrontLeft.CurrentTemp.Center;
        }
        protected override double GD_TyreTemperatureFrontLeftOuter() {
            return NewData.Raw.TireTemp.FrontLeft.CurrentTemp.Left;
        }
        protected override double GD_TyreTemperatureFrontRightInner() {
            return NewData.Raw.TireTemp.FrontRight.CurrentTemp.Left;
        }
        protected override double GD_TyreTemperatureFrontRightMiddle() {
            return NewData.Raw.TireTemp.FrontRight.CurrentTemp.Center;
        }
        protected override double GD_TyreTemperatureFrontRightOuter() {
            return NewData.Raw.TireTemp.FrontRight.CurrentTemp.Right;
        }
        protected override double GD_TyreTemperatureRearLeftInner() {
            return NewData.Raw.TireTemp.RearLeft.CurrentTemp.Right;
        }
        protected override double GD_TyreTemperatureRearLeftMiddle() {
            return NewData.Raw.TireTemp.RearLeft.CurrentTemp.Center;
        }
        protected override double GD_TyreTemperatureRearLeftOuter() {
            return NewData.Raw.TireTemp.RearLeft.CurrentTemp.Left;
        }
        protected override double GD_TyreTemperatureRearRightInner() {
            return NewData.Raw.TireTemp.RearRight.CurrentTemp.Left;
        }
        protected override double GD_TyreTemperatureRearRightMiddle() {
            return NewData.Raw.TireTemp.RearRight.CurrentTemp.Center;
        }
        protected override double GD_TyreTemperatureRearRightOuter() {
            return NewData.Raw.TireTemp.RearRight.CurrentTemp.Right;
        }

        // Methods to get the tire dirt levels
        protected override double GD_TyreDirtFrontLeft() {
            return NewData.Raw.TireDirt.FrontLeft * 100;
        }
        protected override double GD_TyreDirtFrontRight() {
            return NewData.Raw.TireDirt.FrontRight * 100;
        }
        protected override double GD_TyreDirtRearLeft() {
            return NewData.Raw.TireDirt.RearLeft * 100;
        }
        protected override double GD_TyreDirtRearRight() {
            return NewData.Raw.TireDirt.RearRight * 100;
        }

        // Methods to get the tire wear levels
        protected override double GD_TyreWearFrontLeft() {
            return NewData.Raw.TireWear.FrontLeft * 100;
        }
        protected override double GD_TyreWearFrontRight() {
            return NewData.Raw.TireWear.FrontRight * 100;
        }
        protected override double GD_TyreWearRearLeft() {
            return NewData.Raw.TireWear.RearLeft * 100;
        }
        protected override double GD_TyreWearRearRight() {
            return NewData.Raw.TireWear.RearRight * 100;
        }

        // Method to get the new raw data
        protected override Shared GetNewRawData() {
            // The legacy reader hands back a fixed-size driver array; it is cut to DriverDataSize
            // before conversion so the converter only sees the drivers actually reported. A size
            // of zero leaves an empty array rather than stale slots.
            if (isLegacy) {
                var data = legacyReader.ReadFast();
                // Trim the driver array to the number of drivers reported by the legacy data
                var drivers = data.DriverData;
                Array.Resize(ref drivers, data.DriverDataSize);
                data.DriverData = drivers;

                return R3ELegacyConverter.Convert(data);
            }
            else
                return datareader.ReadFast();
        }

        // Method to check if the game is paused
        protected override bool IsGamePaused() {
            return NewData.Raw.GamePaused > 0;
        }

        // Method to check if the game is running
        protected override bool IsGameRunning() {
            // All three readers share the same mapping name, so the header must open first to
            // decide which layout to map the data through.
            if (headerReader.TryOpenDebounced()) {
                // The header is read on every running check, so isLegacy follows the version the
                // game currently publishes. A major version of 2 selects the legacy layout; any
                // other major version uses the current layout.
                isLegacy = headerReader.ReadFast().VersionMajor == 2;

                // Only the reader matching the detected layout is opened. The game counts as
                // running only when both the header and that reader open.
                if (isLegacy)
                    return legacyReader.TryOpenDebounced();
                else
                    return datareader.TryOpenDebounced();
            }

            return false;
        }

        // Method to prepare the data before parsing
        protected override void PreParseData() { }

        // Method to get the orientation pitch
        protected override double GD_OrientationPitch() {
            return GeometryUtilities.RadianToDegree(data.GameNewData.Raw.CarOrientation.Pitch);
        }

        // Method to get the orientation roll
        protected override double GD_OrientationRoll() {
            return GeometryUtilities.RadianToDegree(data.GameNewData.Raw.CarOrientation.Roll);
        }

        // Method to get the orientation yaw
        protected override double GD_OrientationYaw() {
            return GeometryUtilities.RadianToDegree(data.GameNewData.Raw.CarOrientation.Yaw);
        }

        // Method to get the acceleration sway
        protected override double? GD_AccelerationSway() {
            return NewData.Raw.LocalAcceleration.X;
        }

        // Method to get the acceleration heave
        protected override double? GD_AccelerationHeave() {
            return NewData.Raw.LocalAcceleration.Y;
        }

        // Method to get the acceleration surge
        protected override double? GD_AccelerationSurge() {
            return NewData.Raw.LocalAcceleration.Z;
        }
    }
}
