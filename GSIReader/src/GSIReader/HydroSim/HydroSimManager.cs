/*
 * Turns the telemetry snapshots that HsReader returns into the getters of the generic game-manager
 * base class. IsGameRunning polls the reader, caches the latest snapshot in lastData and treats
 * the game as live while its session time keeps changing. GetNewRawData hands that cached snapshot
 * to the base class, and the GD_ getters read from NewData.Raw. GD_FeedbackData keeps a
 * time-stamped impact list across calls and sums impact acceleration magnitudes per side into
 * suspension, motor, rumble and kerb outputs over different time windows. Getters marked
 * NotAvailable return fixed values, and a few of them still read telemetry.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using HydroSim.IPC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GSIReader.HydroSim
{
    [GameInstallManager(typeof(HydroSimManagerInstaller))]
    public class HydroSimManager : GameReaderCommon.GameManagerBase<HsRawData, HsReader>
    {
        /// <summary>
        /// Session time seen on the previous successful read; IsGameRunning compares each new read
        /// against it to tell whether the session is advancing.
        /// </summary>
        private double lastSessionTime;
        /// <summary>
        /// UTC time when the session time last changed. It starts at DateTime.MinValue, so if the
        /// first reads show a session time equal to the initial 0, the elapsed time is huge and
        /// IsGameRunning returns false until the time actually moves.
        /// </summary>
        private DateTime lastUpdate;

        /// <summary>
        /// Latest snapshot read in IsGameRunning. It stays null until the reader opens successfully
        /// once, and GetNewRawData returns it unchanged.
        /// </summary>
        private HsRawData lastData;
        public HydroSimManager()
        {
            // The reader is created with the manager so IsGameRunning can poll it from the first
            // call; Exit disposes it.
            datareader = new HsReader();
        }

        public override void Start()
        {
            base.Start();
        }

        public override void Exit() => datareader?.Dispose();

        protected override int GD_MaxGears() => 0;

        [NotAvailable] public override int GD_TurnIndicatorLeft() => 0;
        [NotAvailable] public override int GD_TurnIndicatorRight() => 0;
        /// <summary>
        /// Yaw is passed through as is, while pitch and roll below are negated from the raw
        /// rotation components.
        /// </summary>
        protected override double GD_OrientationYaw() => NewData.Raw.Telemetry.rotation.y;
        protected override double GD_OrientationPitch() => -NewData.Raw.Telemetry.rotation.x;
        [NotAvailable] protected override double GD_OrientationRoll() => -NewData.Raw.Telemetry.rotation.z;
        [NotAvailable] protected override double GD_ERSMax() => 0;
        [NotAvailable] protected override double GD_ERSStored() => 0;
        protected override double? GD_AccelerationSway() => (double)NewData.Raw.Telemetry.localAcceleration.x;
        protected override double? GD_AccelerationHeave() => (double)NewData.Raw.Telemetry.localAcceleration.y;
        /// <summary>
        /// Sway and heave use local x and y directly; surge negates local z, so the sign of forward
        /// acceleration is flipped relative to the raw value.
        /// </summary>
        protected override double? GD_AccelerationSurge() => -(double)NewData.Raw.Telemetry.localAcceleration.z;
        /// <summary>
        /// Impacts paired with the UTC time they were first seen. The list persists between
        /// GD_FeedbackData calls so an impact can keep contributing briefly after the telemetry
        /// stops reporting it, and so its first-seen time is not reset.
        /// </summary>
        private List<KeyValuePair<DateTime, ImpactIPC>> ImpactsList = new List<KeyValuePair<DateTime, ImpactIPC>>();
        /// <summary>
        /// The same capability set is returned whatever the contextual flag is.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            var feedbackCapabilities = new FeedbackCapabilities()
            {
                Brake = false,
                Throttle = true,
                RPM = true,
                Speed = true,
                Yaw = true,
                Pitch = true,
                Roll = true,
                WheelsSlip = false,
                SuspensionVelocity = false,
                Sway = true,
                Surge = true,
                Heave = true,
                Gear = false,
                LocalVelocity = true,
                DirectSuspensionFeedback = true,
                DirectSuspensionFeedbackMotors = true,
                WheelsOnKerbs = true,
                WheelsRumble = true,
            };

            return feedbackCapabilities;
        }


        /// <summary>
        /// Two impacts count as the same one when their time and all three position components
        /// match. Acceleration and impact type are not compared.
        /// </summary>
        private bool Equals(ImpactIPC first, ImpactIPC other)
        {
            return first.time == other.time && first.position.x == other.position.x && first.position.y == other.position.y && first.position.z == other.position.z;
        }

        /// <summary>
        /// Local velocity is passed in z, x, y order, matching the LocalVelocity built in
        /// GD_FeedbackData, and the result is scaled by 3.6, the factor from m/s to km/h.
        /// </summary>
        protected override double? GD_GroundSpeedKmH() 
            => FeedbackData.ToSpeed(NewData.Raw.Telemetry.localVelocity.z, NewData.Raw.Telemetry.localVelocity.x, NewData.Raw.Telemetry.localVelocity.y) * 3.6;

        protected override FeedbackData GD_FeedbackData()
        {
            var fbdata = new FeedbackData() { DefaultMaxSpeed = 100.0 };

            // Feedback values are filled only when the game is running and a previous sample
            // exists. Otherwise only OnTrack is set and every array stays at its default.
            bool hasvalues = data.GameRunning && data.GameOldData != null;
            // OnTrack is true only when the telemetry state equals 1.
            fbdata.OnTrack = NewData.Raw.Telemetry.state == 1;
            if (hasvalues)
            {
                fbdata.LocalVelocity = new LocalVelocity(NewData.Raw.Telemetry.localVelocity.z, NewData.Raw.Telemetry.localVelocity.x, NewData.Raw.Telemetry.localVelocity.y);

                // Only the first impactCount slots of the impacts array are used. Take stops at
                // the array end if the count is larger and yields nothing for a count of zero or
                // less.
                var impactStructs = NewData.Raw.Telemetry.impacts.Take(NewData.Raw.Telemetry.impactCount).ToList();
                // One reference time for the whole call, so adding, aging and window filtering all
                // measure ages against the same instant.
                var reftime = DateTime.UtcNow;

                foreach (var impact in impactStructs)
                {
                    // Avoid duplicates
                    var skipThis = ImpactsList.Any(i => Equals(i.Value, impact));

                    if (skipThis) continue;

                    ImpactsList.Add(new KeyValuePair<DateTime, ImpactIPC>(reftime, impact));
                }

                // The loop iterates over a copy because entries are removed from ImpactsList
                // inside it.
                var list = ImpactsList.ToList();
                foreach (var impact in list)
                {
                    // An impact still present in the current telemetry is kept regardless of its
                    // age.
                    var stillInTelemetry = impactStructs.Any(i => Equals(i, impact.Value));

                    if (stillInTelemetry)
                        continue;

                    var ms = reftime - impact.Key;

                    // Once an impact has dropped out of telemetry it is kept until 300 ms after it
                    // was first seen. For example, if it is first seen at t and gone at t+100 ms,
                    // it is still kept on calls up to t+300 ms.
                    if (ms.TotalMilliseconds < 300) continue;

                    ImpactsList.Remove(impact);
                }

                // Suspension feedback uses only type-0 impacts first seen within the last 50 ms,
                // so each impact feeds these channels only briefly, even while the game keeps
                // reporting it.
                impactStructs = ImpactsList.Where(impact => (reftime - impact.Key).TotalMilliseconds <= 50 && impact.Value.impactType == 0).Select(i => i.Value).ToList();

                // Side is decided by the sign of position x. An impact at exactly x = 0 falls into
                // neither side.
                var allLeftSuspension = impactStructs.Where(i => i.position.x < 0);
                var allRightSuspension = impactStructs.Where(i => i.position.x > 0);

                // Front and rear outputs of a side both get that side's summed acceleration
                // magnitudes divided by 1000. For example, left impacts with accelerations (3,4,0)
                // and (0,0,12) give 5 + 12 = 17, so indexes 0 and 2 get 0.017.
                fbdata.DirectSuspensionFeedback[0] = allLeftSuspension.Sum(i => AccelerationLength(i)) / 1000; 
                fbdata.DirectSuspensionFeedback[1] = allRightSuspension.Sum(i => AccelerationLength(i)) / 1000;
                fbdata.DirectSuspensionFeedback[2] = allLeftSuspension.Sum(i => AccelerationLength(i)) / 1000;
                fbdata.DirectSuspensionFeedback[3] = allRightSuspension.Sum(i => AccelerationLength(i)) / 1000;

                // The motor outputs use the same type-0 impacts with a longer 170 ms window, so
                // one impact drives them for more calls than the 50 ms suspension window does.
                impactStructs = ImpactsList.Where(impact => (reftime - impact.Key).TotalMilliseconds <= 170 && impact.Value.impactType == 0).Select(i => i.Value).ToList();

                allLeftSuspension = impactStructs.Where(i => i.position.x < 0);
                allRightSuspension = impactStructs.Where(i => i.position.x > 0);

                fbdata.DirectSuspensionFeedbackMotors[0] = allLeftSuspension.Sum(i => AccelerationLength(i)) / 1000;
                fbdata.DirectSuspensionFeedbackMotors[1] = allRightSuspension.Sum(i => AccelerationLength(i)) / 1000;
                fbdata.DirectSuspensionFeedbackMotors[2] = allLeftSuspension.Sum(i => AccelerationLength(i)) / 1000;
                fbdata.DirectSuspensionFeedbackMotors[3] = allRightSuspension.Sum(i => AccelerationLength(i)) / 1000;

                // Rumble and kerb outputs use impacts with type above 0 first seen within the last
                // 200 ms. The left query reuses the allLeftSuspension variable, and the right side
                // gets a new variable.
                impactStructs = ImpactsList.Where(impact => (reftime - impact.Key).TotalMilliseconds <= 200 && impact.Value.impactType > 0).Select(i => i.Value).ToList();

                allLeftSuspension = impactStructs.Where(i => i.position.x < 0);
                var allRightSuspension2 = impactStructs.Where(i => i.position.x > 0);
                
                fbdata.FrontLeftWheelRumble = allLeftSuspension.Sum(i => AccelerationLength(i)) / 1000;
                fbdata.FrontRightWheelRumble = allRightSuspension2.Sum(i => AccelerationLength(i)) / 1000;
                fbdata.RearLeftWheelRumble = allLeftSuspension.Sum(i => AccelerationLength(i)) / 1000;
                fbdata.RearRightWheelRumble = allRightSuspension2.Sum(i => AccelerationLength(i)) / 1000;
                // A wheel counts as on a kerb when its side's sum is positive, meaning at least
                // one qualifying impact on that side has a nonzero acceleration.
                fbdata.WheelsOnKerbs[0] = allLeftSuspension.Sum(i => AccelerationLength(i)) / 1000 > 0;
                fbdata.WheelsOnKerbs[1] = allRightSuspension2.Sum(i => AccelerationLength(i)) / 1000 > 0;
                fbdata.WheelsOnKerbs[2] = allLeftSuspension.Sum(i => AccelerationLength(i)) / 1000 > 0;
                fbdata.WheelsOnKerbs[3] = allRightSuspension2.Sum(i => AccelerationLength(i)) / 1000 > 0;

            }

            return fbdata;
        }

        /// <summary>
        /// Euclidean length of the impact's acceleration vector, for example (3,4,0) gives 5.
        /// </summary>
        private static double AccelerationLength(ImpactIPC i)
        {
            return Math.Sqrt(i.acceleration.x * i.acceleration.x + i.acceleration.y * i.acceleration.y + i.acceleration.z * i.acceleration.z);
        }
        protected override double GD_MaxRpm() => NewData.Raw.Telemetry.maxRPM;
        /// <summary>
        /// The redline is read from the maxN2RPM field, separate from the maxRPM used for the
        /// maximum.
        /// </summary>
        protected override double GD_Redline() => NewData.Raw.Telemetry.maxN2RPM;
        protected override double GD_Rpms() => NewData.Raw.Telemetry.rpm;
        /// <summary>
        /// The sample is built with the snapshot's own Initialize so it is not left in its default
        /// state.
        /// </summary>
        public override HsRawData GetDataSample()
        {
            var d = new HsRawData();
            d.Initialize();
            return d;
        }
        protected override double GD_SpeedKmh() => NewData.Raw.Telemetry.speed * 3.6;
        /// <summary>
        /// The session is treated as in progress whenever session time is above zero.
        /// </summary>
        public override bool IsGameInRace()
        {
            return NewData.Raw.Session.time > 0;
        }

        /// <summary>
        /// No reading happens here. The snapshot is whatever IsGameRunning last cached, and it is
        /// null if the reader has never opened.
        /// </summary>
        protected override HsRawData GetNewRawData() => lastData;

        protected override bool IsGameInMenus() => false;

        protected override bool IsGamePaused() => false;

        protected override bool IsGameRunning()
        {
            // Nothing is read unless the debounced open succeeds. On failure the method returns
            // false and lastData keeps its previous value.
            if (datareader.TryOpenDebounced())
            {
                lastData = datareader.ReadAll();
                // A change in session time refreshes the liveness timestamp. An unchanged time
                // leaves it alone, so a frozen session eventually stops counting as running.
                if (lastData.Session.time != lastSessionTime)
                {
                    // Game still running
                    lastSessionTime = lastData.Session.time;
                    lastUpdate = DateTime.UtcNow;
                }

                // A two-second grace period: if the session time last changed at T, the game
                // counts as running until T + 2 s and returns false after that even while the
                // reader stays open.
                if ((DateTime.UtcNow - lastUpdate).TotalSeconds < 2)
                {
                    return true;
                }
            }
            return false;
        }

        protected override void PreParseData()
        {
        }

        [NotAvailable] public override bool? GD_PushToPassActive() => null;
        [NotAvailable] protected override Int32 GD_ABSActive() => 0;
        [NotAvailable] protected override Int32 GD_ABSLevel() => 0;
        [NotAvailable] protected override double GD_AirTemperature() => 0;
        [NotAvailable] protected override TimeSpan? GD_AllTimeBest() => null;
        protected override TimeSpan GD_BestLapTime() => TimeSpan.FromSeconds(NewData.Raw.Telemetry.bestLapTime);
        [NotAvailable] protected override double GD_Brake() => 0;
        [NotAvailable] protected override double GD_Handbrake() => 0;
        [NotAvailable] protected override double? GD_BrakeBias() => 0;
        [NotAvailable] protected override double GD_BrakeTemperatureFrontLeft() => 0;
        [NotAvailable] protected override double GD_BrakeTemperatureFrontRight() => 0;
        [NotAvailable] protected override double GD_BrakeTemperatureRearLeft() => 0;
        [NotAvailable] protected override double GD_BrakeTemperatureRearRight() => 0;
        /// <summary>
        /// X is negated while y and z are passed through.
        /// </summary>
        [NotAvailable] protected override double[] GD_CarCoordinates() => new double[] { -NewData.Raw.Telemetry.position.x, NewData.Raw.Telemetry.position.y, NewData.Raw.Telemetry.position.z };
        protected override bool GD_MapAllowed() => true;
        [NotAvailable] protected override double GD_CarDamage1() => 0;
        [NotAvailable] protected override double GD_CarDamage2() => 0;
        [NotAvailable] protected override double GD_CarDamage3() => 0;
        [NotAvailable] protected override double GD_CarDamage4() => 0;
        [NotAvailable] protected override double GD_CarDamage5() => 0;
        [NotAvailable] protected override string GD_CarModel() => null;
        [NotAvailable] protected override double GD_Clutch() => 0;
        protected override Int32 GD_CompletedLaps() => NewData.Raw.Telemetry.lap;
        protected override TimeSpan GD_CurrentLapTime() => TimeSpan.FromSeconds(NewData.Raw.Telemetry.lapTime);
        protected override Int32 GD_CurrentSectorIndex() => NewData.Raw.PlayerTiming.currentSector;
        [NotAvailable] protected override double? GD_DeltaToAllTimeBest() => 0;
        [NotAvailable] protected override double? GD_DeltaToSessionBest() => 0;
        [NotAvailable] protected override Int32 GD_DRSAvailable() => 0;
        [NotAvailable] protected override Int32 GD_DRSEnabled() => 0;
        [NotAvailable] protected override double GD_EngineTorque() => 0;
        [NotAvailable] protected override Int32 GD_Flag_Orange() => 0;
        [NotAvailable] protected override Int32 GD_Flag_Black() => 0;
        [NotAvailable] protected override Int32 GD_Flag_Blue() => 0;
        [NotAvailable] protected override Int32 GD_Flag_Checkered() => 0;
        [NotAvailable] protected override Int32 GD_Flag_Green() => 0;
        [NotAvailable] protected override Int32 GD_Flag_White() => 0;
        [NotAvailable] protected override Int32 GD_Flag_Yellow() => 0;
        /// <summary>
        /// Fuel and max fuel are both fixed at 100.
        /// </summary>
        [NotAvailable] protected override double GD_Fuel() => 100;
        [NotAvailable] protected override String GD_Gear() => "1";
        [NotAvailable] protected override Int32 GD_IsInPit() => 0;
        [NotAvailable] protected override Int32 GD_IsInPitLane() => 0;
        protected override TimeSpan GD_LastLapTime() => TimeSpan.FromSeconds(NewData.Raw.Telemetry.lastLapTime);
        [NotAvailable] protected override double GD_MaxFuel() => 100;
        [NotAvailable] protected override double GD_MaxTurbo() => 0;
        [NotAvailable] protected override double GD_OilPressure() => 0;
        [NotAvailable] protected override double GD_OilTemperature() => 0;
        [NotAvailable] protected override Int32 GD_PitLimiterOn() => 0;
        protected override Int32 GD_Position() => NewData.Raw.PlayerTiming.position;
        [NotAvailable] protected override double GD_RoadTemperature() => 0;
        protected override TimeSpan? GD_Sector2Time() => null;
        protected override TimeSpan GD_SessionTimeLeft() => TimeSpan.Zero;
        protected override string GD_SessionTypeName()
        {
            // Session codes 0, 1 and 2 map to practice, qualifying and race. Any other code gives
            // an empty name.
            switch (NewData.Raw.Session.currentSession)
            {
                case 0: return "Practice";
                case 1: return "Qualifying";
                case 2: return "Race";
                default: return "";
            }
        }
        [NotAvailable] protected override Int32 GD_TCActive() => 0;
        [NotAvailable] protected override int? GD_EngineMap() => 0;
        [NotAvailable] protected override Int32 GD_TCLevel() => 0;
        /// <summary>
        /// The raw throttle is multiplied by 100.
        /// </summary>
        protected override double GD_Throttle() => NewData.Raw.Telemetry.throttle * 100;
        protected override Int32 GD_TotalLaps() => (Int32)NewData.Raw.Session.totalLaps;

        protected override string GD_TrackName() => NewData.Raw.CourseInfo.courseName;
        protected override string GD_TrackConfig() => NewData.Raw.CourseInfo.layout;
        /// <summary>
        /// The id joins course and layout with a comma, so layouts of the same course get distinct
        /// ids.
        /// </summary>
        protected override string GD_TrackId() => NewData.Raw.CourseInfo.course + "," + NewData.Raw.CourseInfo.layout;
        /// <summary>
        /// Course length is multiplied by 1609.34, the number of metres in a mile.
        /// </summary>
        protected override double GD_TrackLength() => NewData.Raw.CourseInfo.courseLength * 1609.34;

        [NotAvailable] protected override double GD_Turbo() => 0;
        [NotAvailable] protected override double GD_TyreDirtFrontLeft() => 0;
        [NotAvailable] protected override double GD_TyreDirtFrontRight() => 0;
        [NotAvailable] protected override double GD_TyreDirtRearLeft() => 0;
        [NotAvailable] protected override double GD_TyreDirtRearRight() => 0;
        [NotAvailable] protected override double GD_TyrePressureFrontLeft() => 0;
        [NotAvailable] protected override double GD_TyrePressureFrontRight() => 0;
        [NotAvailable] protected override double GD_TyrePressureRearLeft() => 0;
        [NotAvailable] protected override double GD_TyrePressureRearRight() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureFrontLeft() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureFrontLeftInner() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureFrontLeftMiddle() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureFrontLeftOuter() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureFrontRight() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureFrontRightInner() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureFrontRightMiddle() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureFrontRightOuter() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureRearLeft() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureRearLeftInner() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureRearLeftMiddle() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureRearLeftOuter() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureRearRight() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureRearRightInner() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureRearRightMiddle() => 0;
        [NotAvailable] protected override double GD_TyreTemperatureRearRightOuter() => 0;
        [NotAvailable] protected override double GD_TyreWearFrontLeft() => 0;
        [NotAvailable] protected override double GD_TyreWearFrontRight() => 0;
        [NotAvailable] protected override double GD_TyreWearRearLeft() => 0;
        [NotAvailable] protected override double GD_TyreWearRearRight() => 0;
        [NotAvailable] protected override double GD_WaterTemperature() => 0;
        protected override double GD_TrackPositionPercent() => NewData.Raw.Telemetry.normalizedDistance;
        protected override List<Opponent> GD_Opponents()
        {
            // Only the first driverCount entries are used, sorted by race position. The Select is
            // lazy and only runs when ToList is called below.
            var opponents = NewData.Raw.Timing.drivers.Take(NewData.Raw.Timing.driverCount).OrderBy(i => i.position).Select(i =>
            {
                var opponent = new Opponent();
                opponent.Name = i.name;
                // The connection id, converted to a string, serves as the opponent identifier.
                opponent.Id = i.connectionId.ToString();
                opponent.CarName = i.boatClass;
                opponent.IsPlayer = i.isLocalPlayer;
                opponent.Coordinates = new[] { i.worldPosition.x, i.worldPosition.y, i.worldPosition.z };
                opponent.Position = i.position;
                opponent.CarClass = i.boatClass;
                opponent.Name = i.name;
                opponent.TeamName = i.team;
                opponent.CarNumber = i.number;
                opponent.BestLapTime = TimeSpanFromSeconds(i.bestLapTime);
                opponent.LastLapTime = TimeSpanFromSeconds(i.lastLapTime);
                // An opponent counts as connected only when its state equals 1.
                opponent.IsConnected = i.state == 1;
                opponent.CurrentLap = i.lap;
                opponent.TrackPositionPercent = i.normalizedDistance;
                opponent.GaptoLeader = i.gapLeader;
                // Speed is multiplied by 3.6, the same factor used for the player's speed.
                opponent.Speed = i.speed * 3.6;
                opponent.CurrentLapTime = TimeSpan.FromSeconds(i.lapTime);
                return opponent;
            });
            return opponents.ToList();
        }
    }
}
