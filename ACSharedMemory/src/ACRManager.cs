/*
 * Adapts the game's shared-memory telemetry to the common game-manager base by turning raw
 * physics, graphics and static-info blocks into the values requested through the GD_ overrides.
 * CheckGameRunning, called from IsGameRunning, checks for the process, opens the reader, copies
 * all three blocks into LastData with a stopwatch timestamp, and decides whether the game is live
 * from packet-id changes and non-zero orientation. GetNewRawData returns that snapshot, so it
 * always reflects the latest CheckGameRunning call. PreParseData smooths the local velocity and,
 * when the ReconstructAccelerations setting is on, derives accelerations from a short queue of
 * timestamped samples; the sway, heave, surge and feedback getters read those results. Settings
 * stay null until LoadGameSettings runs, so every settings read falls back to defaults.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Text;
using ACSharedMemory.ACR.Reader;
using GameReaderCommon.Feedback;
using System.Diagnostics;
using ACSharedMemory.ACR.MMFModels;

namespace ACSharedMemory
{
    /// <summary>
    /// Game manager that is also its own settings host; the constructor creates the shared-memory
    /// group reader that Exit disposes.
    /// </summary>
    public class ACRManager : GameManagerBase<ACRRawData, ACRSharedMemoryGroupReader>, IGameSettings
    {
        #region IGameSettings
        /// <summary>
        /// Null until LoadGameSettings is called, which is why SaveGameSettings,
        /// SettingsEditControl and ReconstructAccelerations all null-check it.
        /// </summary>
        GameSettingsManager<ACRSettings> settings = null;
        public void LoadGameSettings()
        {
            settings = new GameSettingsManager<ACRSettings>(this);
        }
        public void SaveGameSettings()
        {
            settings?.Save();
        }

        /// <summary>
        /// Each get builds a new editor control; without loaded settings it binds a fresh
        /// ACRSettings object that is not stored anywhere in this manager.
        /// </summary>
        public Control SettingsEditControl
        {
            get { return new ACRGameSettingsUI() { Settings = settings?.Settings ?? new ACRSettings() }; }
        }
        #endregion
        /// <summary>
        /// Reports a fixed pit limiter speed of 60 whatever the car or track.
        /// </summary>
        protected override double? GD_PitLimiterSpeed()
        {
            return 60;
        }
        /// <summary>
        /// Virtual so a subclass can report spectating; IsSpectating returns this value.
        /// </summary>
        public virtual bool SpectatorMode { get { return false; } }
        protected override bool GD_IsLapValid()
        {
            return data.GameNewData.Raw.Graphics.IsValidLap();
        }
        /// <summary>
        /// Any positive P2PActivation value counts as push-to-pass active.
        /// </summary>
        public override bool? GD_PushToPassActive()
        {
            return NewData.Raw.Physics.P2PActivation > 0;
        }
        /// <summary>
        /// Casts a fixed integer to the base NewLapTrigger enum; changing the number changes which
        /// lap-detection mode the base applies.
        /// </summary>
        protected override NewLapTrigger NewLapTrigger
        {
            get { return (NewLapTrigger)20; }
        }
        /// <summary>
        /// Returns 0, so no gear count is taken from the data.
        /// </summary>
        protected override int GD_MaxGears()
        {
            return 0;
        }
        /// <summary>
        /// Declares which feedback channels consumers can rely on; these match what GD_FeedbackData
        /// fills (local velocity, suspension velocity, wheel slip, wheel RPS), while wheel speed,
        /// rumble and kerbs are declared absent. The contextual argument is ignored, and slip
        /// calibration uses 3.0 for both slip and low-lock scaling.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                GearGrinding = false,
                RPM = true,
                WheelsRumble = false,
                WheelsOnKerbs = false,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSlip = true,
                WheelsRPS = true,
                WheelsSpeed = false,
                Yaw = true,
                Pitch = true,
                Roll = true,
                YawPitchRollCalibrationRate = 99.0,
                TCActive = true,
                ABSActive = true,
                Sway = true,
                Surge = true,
                Heave = true,
                GroundSpeed = true,
                LocalVelocity = true,
                HasTrackLength = true,
                HasTrackProgression = false,
                WheelSlipCalibrationProvider = new WheelSlipProvider
                {
                    SlipScale = 3.0,
                    LockScaleLow = 3.0
                },
                DetectLockFromWheelsRPSAndDummyRadius = true,
            };
        }
        /// <summary>
        /// Raw flags are collapsed to 1 or 0 so any positive value means on.
        /// </summary>
        protected override int GD_EngineIgnitionOn()
        {
            return NewData.Raw.Physics.ignitionOn > 0 ? 1 : 0;
        }
        protected override int GD_EngineStarted()
        {
            return NewData.Raw.Physics.isEngineRunning > 0 ? 1 : 0;
        }
        /// <summary>
        /// With reconstruction on, returns the negated X component derived in PreParseData;
        /// otherwise converts AccG from g to m/s² with standard gravity, e.g. 0.5 g gives about
        /// 4.903 m/s².
        /// </summary>
        protected override double? GD_AccelerationSway()
        {
            return ReconstructAccelerations ? -localAcceleration[0] : (NewData.Raw.Physics.AccG[0] * 9.80665);
        }
        /// <summary>
        /// Heave keeps the sign of component 1 on both paths, unlike sway and surge.
        /// </summary>
        protected override double? GD_AccelerationHeave()
        {
            return ReconstructAccelerations ? localAcceleration[1] : (NewData.Raw.Physics.AccG[1] * 9.80665);
        }
        /// <summary>
        /// Surge is negated on both paths, so switching the setting keeps the same sign convention.
        /// </summary>
        protected override double? GD_AccelerationSurge()
        {
            return ReconstructAccelerations ? -localAcceleration[2] : -(NewData.Raw.Physics.AccG[2] * 9.80665);
        }
        /// <summary>
        /// False when settings were never loaded.
        /// </summary>
        bool ReconstructAccelerations => settings?.Settings.ReconstructAccelerations ?? false;
        /// <summary>
        /// Combines the three velocity components with FeedbackData.ToSpeed and multiplies by 3.6,
        /// the m/s to km/h factor; a magnitude of 25 gives 90 km/h.
        /// </summary>
        protected override double? GD_GroundSpeedKmH()
        {
            return FeedbackData.ToSpeed(NewData.Raw.Physics.Velocity[0], NewData.Raw.Physics.Velocity[1], NewData.Raw.Physics.Velocity[2]) * 3.6;
        }
        /// <summary>
        /// Builds per-frame motion feedback. Suspension velocity is a difference between the new
        /// and old frame, so without a previous frame only the default max speed is returned.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            // Requires the old sample because the suspension velocities below are frame-to-frame
            // differences.
            var hasData = data.GameRunning && data.GameOldData != null;
            var feedback = new FeedbackData()
            {
                DefaultMaxSpeed = 150,
            };

            if (hasData)
            {
                // Reorders the smoothed local velocity: component 2 comes first, and components 0
                // and 1 are negated.
                feedback.LocalVelocity = new LocalVelocity(
                  velocitySmoothed[2],
                  -velocitySmoothed[0],
                  -velocitySmoothed[1]);

                // Heuristic for this frame only: between 10 and 100 km/h, a throttle drop from
                // above 20 to exactly 0 marks the speed limiter active, e.g. 50 km/h with throttle
                // 80 then 0.
                if (data.NewData.SpeedKmh > 10 &&
                    data.NewData.SpeedKmh < 100 &&
                    data.OldData.Throttle > 20 &&
                    data.NewData.Throttle == 0)
                {
                    feedback.SpeedLimiterActive = true;
                }

                for (var i = 0; i < 4; i++)
                {
                    // An unchanged physics packet id means no new physics step. The previous
                    // frame's velocities are reused so a zero difference does not appear; when no
                    // previous feedback exists, the value is computed below instead.
                    if (data.GameNewData.Raw.Physics.PacketId == data.GameOldData.Raw.Physics.PacketId)
                    {
                        if (data.OldData?.FeedbackData != null)
                        {
                            feedback.SuspensionVelocity[i] = data.OldData.FeedbackData.SuspensionVelocity[i];
                            feedback.SuspensionVelocityMs[i] = data.OldData.FeedbackData.SuspensionVelocityMs[i];
                            continue;
                        }
                    }
                    // Travel change divided by the elapsed PacketTime in seconds, e.g. 0.052 to
                    // 0.050 over 0.02 s gives -0.1. Equal packet times yield 0 instead of dividing
                    // by zero, and both arrays receive the same value.
                    feedback.SuspensionVelocity[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : ((data.GameNewData.Raw.Physics.SuspensionTravel[i] - data.GameOldData.Raw.Physics.SuspensionTravel[i])) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                    feedback.SuspensionVelocityMs[i] = data.NewData.PacketTime == data.OldData.PacketTime ? 0 : ((data.GameNewData.Raw.Physics.SuspensionTravel[i] - data.GameOldData.Raw.Physics.SuspensionTravel[i])) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds;
                }

                for (var i = 0; i < 4; i++)
                {
                    // Slip is copied straight from physics for all four wheels.
                    feedback.WheelSlip[i] = data.GameNewData.Raw.Physics.WheelSlip[i];
                }
                for (var i = 0; i < 4; i++)
                {
                    // Dividing angular speed by 2π turns radians per second into revolutions per
                    // second, e.g. 62.83 gives 10.
                    feedback.WheelRPS[i] = data.GameNewData.Raw.Physics.WheelAngularSpeed[i] / (2 * Math.PI);
                }
            }

            return feedback;
        }

        /// <summary>
        /// Source of the ReadAt millisecond timestamps; it is restarted whenever the game is found
        /// not running.
        /// </summary>
        Stopwatch sw = Stopwatch.StartNew();
        /// <summary>
        /// Acceleration derived from smoothed velocity in PreParseData; it is zeroed when
        /// reconstruction is off or too few samples are queued.
        /// </summary>
        double[] localAcceleration = new double[3];
        /// <summary>
        /// Timestamp in milliseconds paired with a copy of the smoothed velocity at that moment.
        /// </summary>
        Queue<(double t, double[] v)> VelocityQueue = new Queue<(double t, double[] v)>();
        /// <summary>
        /// Exponential moving average state that carries over between frames; IsGameRunning does
        /// not reset it.
        /// </summary>
        double[] velocitySmoothed = new double[3];

        /// <summary>
        /// The reader created here is used by CheckGameRunning and released in Exit.
        /// </summary>
        public ACRManager()
        {
            datareader = new ACRSharedMemoryGroupReader();
        }

        /// <summary>
        /// Never reports menus; IsGameInRace likewise always returns true.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return false;
        }
        private bool IsRace
        {
            get { return NewData.Raw.Graphics.Session == AC_SESSION_TYPE.AC_RACE; }
        }
        /// <summary>
        /// Set only by CheckGameRunning, so it is null until the first successful read.
        /// </summary>
        public ACRRawData LastData { get; private set; }

        /// <summary>
        /// The raw gear is offset by one: raw 0 gives "R", raw 1 gives "N", raw 3 gives "2".
        /// </summary>
        public static string GetGear(int gear)
        {
            gear -= 1;
            if (gear == 0)
            {
                return "N";
            }
            if (gear == -1)
            {
                return "R";
            }

            return gear.ToString();
        }
        protected override double GD_TrackLength()
        {
            return NewData.Raw.StaticInfo.TrackSplineLength;
        }
        protected override double GD_TrackPositionPercent()
        {
            return NewData.Raw.Graphics.NormalizedCarPosition;
        }

        /// <summary>
        /// Decodes UTF-8, strips trailing NULs and whitespace, then cuts at the first remaining
        /// NUL, e.g. "abc\0xy\0\0" becomes "abc\0xy" and then "abc"; an empty array gives an empty
        /// string.
        /// </summary>
        public static string getNameFromBytes(byte[] name)
        {
            string buffStr = Encoding.UTF8.GetString(name);
            buffStr = buffStr.TrimEnd('\0');
            buffStr = buffStr.Trim();

            int cutStrIdx = buffStr.IndexOf('\0');
            if (cutStrIdx >= 0)
            {
                buffStr = buffStr.Substring(0, cutStrIdx);
            }
            return buffStr;
        }

        /// <summary>
        /// Releases the shared-memory reader created in the constructor.
        /// </summary>
        public override void Exit()
        {
            datareader.Dispose();
        }
        /// <summary>
        /// KersCurrentKJ times 1000 turns kilojoules into joules to match the maxima in GD_ERSMax;
        /// ErsPowerLevel gets the same factor, and the larger of the two is reported.
        /// </summary>
        protected override double GD_ERSStored()
        {
            return Math.Max(NewData.Raw.Physics.KersCurrentKJ * 1000, NewData.Raw.Physics.ErsPowerLevel * 1000);
        }
        /// <summary>
        /// Uses whichever of the KERS or ERS maxima is larger, pairing with GD_ERSStored.
        /// </summary>
        protected override double GD_ERSMax()
        {
            return Math.Max(NewData.Raw.StaticInfo.KersMaxJ, NewData.Raw.StaticInfo.ErsMaxJ);
        }
        /// <summary>
        /// Shifts the zero-based engine map to one-based.
        /// </summary>
        protected override int? GD_EngineMap()
        {
            return NewData.Raw.Graphics.EngineMap + 1;
        }
        /// <summary>
        /// Each block is boxed as object so FillSharedMemory can replace it through ref and it can
        /// be unboxed afterwards; ReadAt is left unset in the sample.
        /// </summary>
        public override ACRRawData GetDataSample()
        {
            object physics = new Physics();
            SharedMemoryHelper.FillSharedMemory(ref physics);

            object graphics = new Graphics();
            SharedMemoryHelper.FillSharedMemory(ref graphics);

            object staticInfo = new ACR.MMFModels.StaticInfo();
            SharedMemoryHelper.FillSharedMemory(ref staticInfo);

            return new ACRRawData() { Graphics = (Graphics)graphics, Physics = (Physics)physics, StaticInfo = (ACR.MMFModels.StaticInfo)staticInfo };
        }
        public override bool IsGameInRace()
        {
            return true;
        }
        /// <summary>
        /// Any positive raw ABS value counts as active.
        /// </summary>
        protected override int GD_ABSActive()
        {
            return NewData.Raw.Physics.Abs > 0 ? 1 : 0;
        }
        [NotAvailable]
        protected override int GD_ABSLevel()
        {
            return NewData.Raw.Graphics.ABS;
        }
        /// <summary>
        /// Like every temperature here, the raw value goes through KelvinToCelsius with its flag
        /// set to true.
        /// </summary>
        protected override double GD_AirTemperature()
        {
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.AirTemp, true);
        }
        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return null;
        }
        /// <summary>
        /// Raw values at or above 214748300 are reported as zero; other values are milliseconds,
        /// e.g. 95123 becomes 1:35.123.
        /// </summary>
        protected override TimeSpan GD_BestLapTime()
        {
            return TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.iBestTime >= 214748300 ?
                0 :
                data.GameNewData.Raw.Graphics.iBestTime);
        }
        /// <summary>
        /// Scales the raw brake input by 100, e.g. 0.35 becomes 35.
        /// </summary>
        protected override double GD_Brake()
        {
            return data.GameNewData.Raw.Physics.Brake * 100;
        }
        /// <summary>
        /// Brake bias is scaled by 100 in the same way.
        /// </summary>
        protected override double? GD_BrakeBias()
        {
            return NewData.Raw.Physics.BrakeBias * 100;
        }
        protected override double GD_BrakeTemperatureFrontLeft()
        {
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.BrakeTemp[0], true);
        }
        protected override double GD_BrakeTemperatureFrontRight()
        {
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.BrakeTemp[1], true);
        }
        protected override double GD_BrakeTemperatureRearLeft()
        {
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.BrakeTemp[2], true);
        }
        protected override double GD_BrakeTemperatureRearRight()
        {
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.BrakeTemp[3], true);
        }
        protected override double[] GD_CarCoordinates()
        {
            return null;
        }
        /// <summary>
        /// The five damage getters read CarDamage slots 0 to 4 in order.
        /// </summary>
        protected override double GD_CarDamage1()
        {
            return data.GameNewData.Raw.Physics.CarDamage[0];
        }
        protected override double GD_CarDamage2()
        {
            return data.GameNewData.Raw.Physics.CarDamage[1];
        }
        protected override double GD_CarDamage3()
        {
            return data.GameNewData.Raw.Physics.CarDamage[2];
        }
        protected override double GD_CarDamage4()
        {
            return data.GameNewData.Raw.Physics.CarDamage[3];
        }
        protected override double GD_CarDamage5()
        {
            return data.GameNewData.Raw.Physics.CarDamage[4];
        }
        /// <summary>
        /// Calls the base class GD_CarId rather than the override below, so the model comes from
        /// the base implementation and not from StaticInfo.CarModel.
        /// </summary>
        protected override string GD_CarModel()
        {
            return base.GD_CarId();
        }
        protected override string GD_CarId()
        {
            return NewData.Raw.StaticInfo.CarModel;
        }
        /// <summary>
        /// Inverts the raw clutch value: 1 gives 0 and 0.25 gives 75.
        /// </summary>
        protected override double GD_Clutch()
        {
            return (100 - (NewData.Raw.Physics.Clutch * 100));
        }
        protected override int GD_CompletedLaps()
        {
            return data.GameNewData.Raw.Graphics.CompletedLaps;
        }
        protected override TimeSpan GD_CurrentLapTime()
        {
            return TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.iCurrentTime >= 214748300 ?
                0 :
                data.GameNewData.Raw.Graphics.iCurrentTime);
        }
        /// <summary>
        /// Shifts the zero-based sector index to one-based.
        /// </summary>
        protected override int GD_CurrentSectorIndex()
        {
            return NewData.Raw.Graphics.CurrentSectorIndex + 1;
        }
        /// <summary>
        /// The two negations cancel, so pitch keeps the game's sign, e.g. 0.1 rad gives about
        /// 5.73°.
        /// </summary>
        protected override double GD_OrientationPitch()
        {
            return -GeometryUtilities.RadianToDegree(-NewData.Raw.Physics.Pitch);
        }
        /// <summary>
        /// Roll is inverted once, so 0.1 rad gives about -5.73°.
        /// </summary>
        protected override double GD_OrientationRoll()
        {
            return GeometryUtilities.RadianToDegree(-NewData.Raw.Physics.Roll);
        }
        /// <summary>
        /// As with pitch, the two negations cancel, so heading keeps its sign.
        /// </summary>
        protected override double GD_OrientationYaw()
        {
            return -GeometryUtilities.RadianToDegree(-NewData.Raw.Physics.Heading);
        }
        protected override double? GD_DeltaToAllTimeBest()
        {
            return null;
        }
        /// <summary>
        /// Converts milliseconds to seconds, e.g. 1500 gives 1.5.
        /// </summary>
        protected override double? GD_DeltaToSessionBest()
        {
            return NewData.Raw.Graphics.iDeltaLapTime / 1000d;
        }
        /// <summary>
        /// DRS availability and state pass through as raw integers.
        /// </summary>
        protected override int GD_DRSAvailable()
        {
            return NewData.Raw.Physics.DrsAvailable;
        }
        protected override int GD_DRSEnabled()
        {
            return (int)NewData.Raw.Physics.Drs;
        }
        [NotAvailable]
        protected override double GD_OilPressure()
        {
            return 0;
        }
        [NotAvailable]
        protected override double GD_OilTemperature()
        {
            return 0;
        }
        protected override double GD_WaterTemperature()
        {
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.waterTemperature, true);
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
        protected override int GD_Flag_Blue()
        {
            return 0;
        }
        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }
        [NotAvailable]
        protected override int GD_Flag_Green()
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
        [NotAvailable]
        protected override int GD_Flag_Yellow()
        {
            return 0;
        }
        /// <summary>
        /// Fuel is passed through without unit conversion.
        /// </summary>
        protected override double GD_Fuel()
        {
            return data.GameNewData.Raw.Physics.Fuel;
        }
        /// <summary>
        /// Scales the raw throttle by 100; GD_FeedbackData's limiter heuristic compares these
        /// scaled values.
        /// </summary>
        protected override double GD_Throttle()
        {
            return data.GameNewData.Raw.Physics.Gas * 100;
        }
        protected override string GD_Gear()
        {
            return GetGear(NewData.Raw.Physics.Gear);
        }
        [NotAvailable]
        protected override int GD_IsInPit()
        {
            return 0;
        }
        [NotAvailable]
        protected override int GD_IsInPitLane()
        {
            return 0;
        }
        [NotAvailable]
        protected override TimeSpan GD_LastLapTime()
        {
            return TimeSpan.Zero;
        }
        [NotAvailable]
        protected override TimeSpan? GD_Sector1Time()
        {
            return null;
        }
        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time()
        {
            return null;
        }

        [NotAvailable]
        protected override double GD_MaxFuel()
        {
            return 0;
        }

        /// <summary>
        /// Caches the first plausible max RPM per car model. A change in the model string (ordinal
        /// compare) clears the cache, and only a currentMaxRpm from 1000 to 30000 is accepted. If
        /// the game reports 8500 and later 9000, 8500 stays until the car changes; the value stays
        /// 0 until something plausible arrives.
        /// </summary>
        [NotAvailable]
        protected override double GD_MaxRpm()
        {
            string carModel = NewData.Raw.StaticInfo.CarModel;
            if (!string.Equals(reportedMaxRpmCarModel, carModel, StringComparison.Ordinal))
            {
                reportedMaxRpmCarModel = carModel;
                reportedMaxRpm = 0;
            }

            int currentMaxRpm = NewData.Raw.Physics.currentMaxRpm;
            if (reportedMaxRpm == 0 && currentMaxRpm >= 1000 && currentMaxRpm <= 30000)
            {
                reportedMaxRpm = currentMaxRpm;
            }

            return reportedMaxRpm;
        }
        /// <summary>
        /// Clamps RPM to the cached maximum, or to 12000 while that maximum is still 0, e.g. raw
        /// 13500 with no maximum gives 12000.
        /// </summary>
        protected override double GD_Rpms()
        {
            var maxRPM = GD_MaxRpm();
            if (maxRPM == 0)
                maxRPM = 12000;
            return Math.Min(data.GameNewData.Raw.Physics.Rpms, maxRPM);
        }
        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return 0;
        }
        [NotAvailable]
        public override int? GD_SectorsCount()
        {
            return null;
        }
        double GetTrackPositionPercent(ksBroadcastingNetwork.Structs.RealtimeCarUpdate value)
        {
            return Math.Min(value.SplinePosition, 0.999999999999999);
        }
        /// <summary>
        /// Any positive raw flag counts as pit limiter on.
        /// </summary>
        protected override int GD_PitLimiterOn()
        {
            return data.GameNewData.Raw.Physics.PitLimiterOn > 0 ? 1 : 0;
        }
        protected override int GD_Position()
        {
            return data.GameNewData.Raw.Graphics.Position;
        }
        protected override double GD_RoadTemperature()
        {
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.RoadTemp, true);
        }
        [NotAvailable]
        protected override TimeSpan GD_SessionTimeLeft()
        {
            return TimeSpan.Zero;
        }
        [NotAvailable]
        protected override string GD_SessionTypeName()
        {
            return null;
        }
        protected override double GD_SpeedKmh()
        {
            return data.GameNewData.Raw.Physics.SpeedKmh;
        }
        protected override int GD_TCActive()
        {
            return NewData.Raw.Physics.TC > 0 ? 1 : 0;
        }
        protected override int GD_TCLevel()
        {
            return NewData.Raw.Graphics.TC;
        }
        protected override int GD_TotalLaps()
        {
            return data.GameNewData.Raw.Graphics.NumberOfLaps;
        }
        /// <summary>
        /// The exact, case-sensitive literal "track config" is turned into null; any other string
        /// is returned as is.
        /// </summary>
        protected override string GD_TrackConfig()
        {
            return NewData.Raw.StaticInfo.TrackConfiguration == "track config" ? null : NewData.Raw.StaticInfo.TrackConfiguration;
        }
        protected override string GD_TrackName()
        {
            return NewData.Raw.StaticInfo.Track;
        }
        protected override string GD_TrackId()
        {
            return null;
        }
        protected override double GD_Turbo()
        {
            return data.GameNewData.Raw.Physics.Turbo;
        }
        /// <summary>
        /// The four corner temperatures use tyre core temperature, while the inner, middle and
        /// outer getters below use the separate TyreTempI, M and O arrays.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeft()
        {
            return TemperatureConverter.KelvinToCelsius(data.GameNewData.Raw.Physics.TyreCoreTemperature[0], true);
        }
        protected override double GD_TyreTemperatureFrontRight()
        {
            return TemperatureConverter.KelvinToCelsius(data.GameNewData.Raw.Physics.TyreCoreTemperature[1], true);
        }
        protected override double GD_TyreTemperatureRearLeft()
        {
            return TemperatureConverter.KelvinToCelsius(data.GameNewData.Raw.Physics.TyreCoreTemperature[2], true);
        }
        protected override double GD_TyreTemperatureRearRight()
        {
            return TemperatureConverter.KelvinToCelsius(data.GameNewData.Raw.Physics.TyreCoreTemperature[3], true);
        }
        /// <summary>
        /// The left-side Inner getters read TyreTempO and the Outer getters read TyreTempI, while
        /// the right side reads them the other way round; keep this pairing in mind when editing
        /// any of them.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.TyreTempO[0], true);
        }
        protected override double GD_TyreTemperatureFrontLeftMiddle()
        {
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.TyreTempM[0], true);
        }

        protected override double GD_TyreTemperatureFrontLeftOuter()
        {
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.TyreTempI[0], true);
        }
        protected override double GD_TyreTemperatureFrontRightInner()
        {
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.TyreTempI[1], true);
        }
        protected override double GD_TyreTemperatureFrontRightMiddle()
        {
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.TyreTempM[1], true);
        }
        protected override double GD_TyreTemperatureFrontRightOuter()
        {
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.TyreTempO[1], true);
        }
        protected override double GD_TyreTemperatureRearLeftInner()
        {
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.TyreTempO[2], true);
        }
        protected override double GD_TyreTemperatureRearLeftMiddle()
        {
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.TyreTempM[2], true);
        }
        protected override double GD_TyreTemperatureRearLeftOuter()
        {
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.TyreTempI[2], true);
        }
        protected override double GD_TyreTemperatureRearRightInner()
        {
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.TyreTempI[3], true);
        }
        protected override double GD_TyreTemperatureRearRightMiddle()
        {
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.TyreTempM[3], true);
        }
        protected override double GD_TyreTemperatureRearRightOuter()
        {
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.TyreTempO[3], true);
        }
        /// <summary>
        /// Scales dirt level by 100 for each wheel.
        /// </summary>
        protected override double GD_TyreDirtFrontLeft()
        {
            return data.GameNewData.Raw.Physics.TyreDirtyLevel[0] * 100;
        }
        protected override double GD_TyreDirtFrontRight()
        {
            return data.GameNewData.Raw.Physics.TyreDirtyLevel[1] * 100;
        }
        protected override double GD_TyreDirtRearLeft()
        {
            return data.GameNewData.Raw.Physics.TyreDirtyLevel[2] * 100;
        }
        protected override double GD_TyreDirtRearRight()
        {
            return data.GameNewData.Raw.Physics.TyreDirtyLevel[3] * 100;
        }
        /// <summary>
        /// Pressures are passed through unconverted, indexed FL, FR, RL, RR like the other wheel
        /// arrays.
        /// </summary>
        protected override double GD_TyrePressureFrontLeft()
        {
            return data.GameNewData.Raw.Physics.WheelsPressure[0];
        }
        protected override double GD_TyrePressureFrontRight()
        {
            return data.GameNewData.Raw.Physics.WheelsPressure[1];
        }
        protected override double GD_TyrePressureRearLeft()
        {
            return data.GameNewData.Raw.Physics.WheelsPressure[2];
        }
        protected override double GD_TyrePressureRearRight()
        {
            return data.GameNewData.Raw.Physics.WheelsPressure[3];
        }
        /// <summary>
        /// Wear values are passed through unscaled.
        /// </summary>
        protected override double GD_TyreWearFrontLeft()
        {
            return data.GameNewData.Raw.Physics.TyreWear[0];
        }
        protected override double GD_TyreWearFrontRight()
        {
            return data.GameNewData.Raw.Physics.TyreWear[1];
        }
        protected override double GD_TyreWearRearLeft()
        {
            return data.GameNewData.Raw.Physics.TyreWear[2];
        }
        protected override double GD_TyreWearRearRight()
        {
            return data.GameNewData.Raw.Physics.TyreWear[3];
        }
        /// <summary>
        /// Returns the snapshot that the last CheckGameRunning call stored.
        /// </summary>
        protected override ACRRawData GetNewRawData()
        {
            return LastData;
        }
        public override bool IsSpectating()
        {
            return SpectatorMode;
        }

        /// <summary>
        /// Only the AC_PAUSE status counts as paused.
        /// </summary>
        protected override bool IsGamePaused()
        {
            return NewData.Raw.Graphics.Status == AC_STATUS.AC_PAUSE;
        }
        /// <summary>
        /// Any positive raw value lights the indicator; the right side works the same way.
        /// </summary>
        public override int GD_TurnIndicatorLeft()
        {
            return NewData.Raw.Graphics.directionLightsLeft > 0 ? 1 : 0;
        }

        public override int GD_TurnIndicatorRight()
        {
            return NewData.Raw.Graphics.directionLightsRight > 0 ? 1 : 0;
        }
        /// <summary>
        /// When the game is not running, clears the acceleration state and velocity queue and
        /// restarts the stopwatch, so stale samples and a long time gap do not feed the next
        /// derivative.
        /// </summary>
        protected override bool IsGameRunning()
        {
            var ret = CheckGameRunning();
            if (!ret)
            {
                localAcceleration = new double[3];
                VelocityQueue.Clear();
                sw.Restart();
                localAcceleration = new double[3];
            }
            return ret;
        }
        /// <summary>
        /// A NaN kerb vibration is replaced with 0 before the data is parsed.
        /// </summary>
        protected override void PreParseData()
        {
            if (float.IsNaN(data.GameNewData.Raw.Physics.kerbVibration))
            {
                data.GameNewData.Raw.Physics.kerbVibration = 0;
            }
            // AC Physics has got plenty of vibration in its physics data
            // this is a way get a smoothed data for our working, mostly the local velocity,
            // which then can be resampled and derived into acceleration
            var smoothingFactor = 0.15;
            // Each frame moves 15% toward the new sample, e.g. smoothed 10 and raw 20 gives 11.5.
            for (int i = 0; i < 3; i++)
            {
                velocitySmoothed[i] = (velocitySmoothed[i] * (1 - smoothingFactor)) + (data.GameNewData.Raw.Physics.LocalVelocity[i] * smoothingFactor);
            }

            // With reconstruction off, the queue is dropped and acceleration zeroed, so turning it
            // on later starts from fresh samples.
            if (!ReconstructAccelerations)
            {
                VelocityQueue.Clear();
                Array.Clear(localAcceleration, 0, localAcceleration.Length);
                return;
            }
            // ToArray copies the vector because velocitySmoothed is changed in place each frame;
            // storing the reference would make every queued sample identical.
            VelocityQueue.Enqueue((data.GameNewData.Raw.ReadAt, velocitySmoothed.ToArray()));
            var sampleLimit = 4;
            // Acceleration is the current smoothed velocity minus the oldest queued one, divided
            // by their ReadAt gap in seconds; 20.0 to 20.3 over 50 ms gives 6. After warm-up the
            // oldest entry is four frames back, because trimming happens after the difference is
            // taken. A non-positive gap keeps the previous value.
            if (VelocityQueue.Count >= sampleLimit)
            {
                var tp = VelocityQueue.First();
                var timediff = (data.GameNewData.Raw.ReadAt - tp.t) / 1000d;

                if (timediff > 0)
                {
                    localAcceleration[0] = (velocitySmoothed[0] - tp.v[0]) / timediff;
                    localAcceleration[1] = (velocitySmoothed[1] - tp.v[1]) / timediff;
                    localAcceleration[2] = (velocitySmoothed[2] - tp.v[2]) / timediff;
                }

                while (VelocityQueue.Count > sampleLimit)
                {
                    VelocityQueue.Dequeue();
                }
            }
            else
            {
                // The first three frames after a reset report zero acceleration.
                localAcceleration = new double[3];
            }
        }
        /// <summary>
        /// Order matters: process check, debounced open, then a full read. The packet id must have
        /// changed within the last 2 s, and roll, pitch and heading must all be nonzero.
        /// </summary>
        private bool CheckGameRunning()
        {
            var ret = (GetGameProcess() != null);
            if (!ret) return false;
            ret = ret && datareader.TryOpenDebounced();
            if (!ret) return false;
            var data = datareader.ReadAll();
            LastData = new ACRRawData()
            {
                StaticInfo = data.StaticInfo,
                Graphics = data.Graphics,
                Physics = data.Physics,
                ReadAt = sw.Elapsed.TotalMilliseconds
            };
            // On the first read the id is compared with itself, so no change is recorded. Because
            // lastPacketIdChange starts at its default, the game counts as not running until the
            // id has changed at least once.
            if (LastData.Physics.PacketId != (lastPacketId ?? LastData.Physics.PacketId))
                lastPacketIdChange = DateTime.UtcNow;
            lastPacketId = LastData.Physics.PacketId;
            // An id unchanged for more than 2 seconds counts as stale data.
            ret = ret && lastPacketIdChange > DateTime.UtcNow.AddSeconds(-2);
            // An exact zero in any of the three orientation values is treated as not running.
            ret = ret && (LastData.Physics.Roll != 0 && LastData.Physics.Pitch != 0 && LastData.Physics.Heading != 0);
            return ret;
        }
        DateTime lastYellowOver;
        /// <summary>
        /// Cache state for GD_MaxRpm, keyed by the car model string.
        /// </summary>
        string reportedMaxRpmCarModel;
        int reportedMaxRpm;
        /// <summary>
        /// Updated only when the physics packet id changes; CheckGameRunning uses it for the
        /// 2-second staleness test.
        /// </summary>
        DateTime lastPacketIdChange;
        int? lastPacketId;

        /// <summary>
        /// Always reports 0 for the handbrake.
        /// </summary>
        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return 0;
        }

    }
}
