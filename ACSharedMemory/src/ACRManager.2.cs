/*
 * Translates a racing game's shared-memory telemetry into the common game-manager values.
 * CheckGameRunning, called from IsGameRunning, finds the game process and opens the reader. It
 * reads the static, graphics and physics blocks into LastData, stamped with stopwatch time, and
 * decides whether the game is live from packet-id activity and orientation. GetNewRawData hands
 * LastData to the base, and PreParseData smooths local velocity and derives acceleration from a
 * short queue. The GD_ overrides then convert raw fields to the units the base expects. LastData
 * is only assigned in CheckGameRunning, so GetNewRawData returns null until a running check has
 * read the game.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;
using System.Linq;
using System.Diagnostics;
using ACSharedMemory.ACR.Reader;
using ACSharedMemory.ACR.MMFModels;
using ksBroadcastingNetwork.Structs;
using System.Collections.Generic;
using System.Text;
using static ACSharedMemory.ACR.MMFModels.Graphics;

namespace ACSharedMemory
{
    /// <summary>
    /// Specialised on ACRRawData and its group reader; data, NewData and datareader used throughout
    /// are inherited from the base, and datareader is assigned in the constructor.
    /// </summary>
    public class ACRManager : GameManagerBase<ACRRawData, ACRSharedMemoryGroupReader>
    {
        /// <summary>
        /// Peak RPM per car, keyed by the exact StaticInfo.CarModel string with the default
        /// case-sensitive comparer; GD_MaxRpm falls back to 0 for any model not listed here.
        /// </summary>
        public Dictionary<string, int> MaxRpms = new Dictionary<string, int>
        {
            ["Lancia Delta Integrale Evo"] = 7300,
            ["FIAT Abarth 124 Rally"] = 8031,
            ["FIAT 131 Abarth"] = 8022,
            ["Peugeot 208 Rally4"] = 6758,
            ["Alfa_Romeo_GTA"] = 8532,
            ["Hyundai i20N Rally2"] = 7583,
            ["Mini Cooper S 1275"] = 7526,
            ["Lancia 037"] = 8547,
            ["Lancia Stratos HF"] = 8530,
            ["Citroen Xsara WRC"] = 7564,
        };

        private DateTime lastYellowOver;
        /// <summary>
        /// Started at construction and restarted whenever the game is found not running, so ReadAt
        /// timestamps count milliseconds from the last restart, not from process start.
        /// </summary>
        private Stopwatch sw = Stopwatch.StartNew();
        /// <summary>
        /// Finite-difference acceleration per local axis; index 0 feeds sway (negated), 1 heave, 2
        /// surge (negated).
        /// </summary>
        double[] localAcceleration = new double[3];

        /// <summary>
        /// Holds (ReadAt in ms, copy of smoothed velocity) pairs; trimmed to at most four entries,
        /// and the oldest entry is the baseline for the acceleration difference.
        /// </summary>
        Queue<(double, double[])> VelocityQueue = new Queue<(double, double[])>();
        /// <summary>
        /// Exponential moving average of the physics local velocity, updated in place each
        /// PreParseData; unlike the queue and acceleration it is not reset when the game stops.
        /// </summary>
        double[] velocitySmoothed = new double[3];

        public ACRManager()
            : base()
        {
            // The reader created here is the one CheckGameRunning opens and reads, and Exit
            // disposes.
            datareader = new ACRSharedMemoryGroupReader();
        }

        /// <summary>
        /// Virtual so a derived manager can report spectating; IsSpectating returns this value.
        /// </summary>
        public virtual bool SpectatorMode => false;

        protected override NewLapTrigger NewLapTrigger => (NewLapTrigger)20;

        protected override double? GD_PitLimiterSpeed()
        {
            // A fixed pit-limiter speed of 60, the same for every car.
            return 60;
        }

        protected override bool GD_IsLapValid()
        {
            return data.GameNewData.Raw.Graphics.IsValidLap();
        }

        public override bool? GD_PushToPassActive()
        {
            // Any positive activation value counts as push-to-pass active.
            return NewData.Raw.Physics.P2PActivation > 0;
        }

        protected override int GD_MaxGears()
        {
            return 0;
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            // Declares which feedback channels this manager fills: SuspensionVelocity, WheelsSlip
            // and WheelsRPS match the arrays GD_FeedbackData writes, and Sway, Surge and Heave are
            // served by the acceleration overrides. Wheel lock comes from wheel RPS with a dummy
            // radius rather than from wheel speed, which is switched off.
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
                YawPitchRollCalibrationRate = 99d,
                TCActive = true,
                ABSActive = true,
                Sway = true,
                Surge = true,
                Heave = true,
                GroundSpeed = true,
                LocalVelocity = true,
                HasTrackLength = true,
                HasTrackProgression = false,
                WheelSlipCalibrationProvider = new WheelSlipProvider()
                {
                    SlipScale = 3,
                    LockScaleLow = 3,
                },
                DetectLockFromWheelsRPSAndDummyRadius = true,
            };
        }

        protected override int GD_EngineIgnitionOn()
        {
            // Collapses the raw flag to 1 for any positive value and 0 otherwise; the
            // engine-running, ABS, TC, pit-limiter and indicator overrides use the same pattern.
            return NewData.Raw.Physics.ignitionOn > 0 ? 1 : 0;
        }

        protected override int GD_EngineStarted()
        {
            return NewData.Raw.Physics.isEngineRunning > 0 ? 1 : 0;
        }

        protected override double? GD_AccelerationSway()
        {
            // Axis signs: localAcceleration {2, 0, -5} gives sway -2, heave 0, surge 5.
            return -localAcceleration[0];
        }

        protected override double? GD_AccelerationHeave()
        {
            return localAcceleration[1];
        }

        protected override double? GD_AccelerationSurge()
        {
            return -localAcceleration[2];
        }

        protected override double? GD_GroundSpeedKmH()
        {
            // Combines the three world velocity components into one speed and multiplies by 3.6,
            // the m/s to km/h factor.
            return FeedbackData.ToSpeed(NewData.Raw.Physics.Velocity[0], NewData.Raw.Physics.Velocity[1], NewData.Raw.Physics.Velocity[2]) * 3.6;
        }

        protected override FeedbackData GD_FeedbackData()
        {
            var gameData = (GameData)data;
            // A previous frame is required because suspension velocity is a difference between
            // frames; without one, only DefaultMaxSpeed is set on the returned feedback.
            bool hasData = gameData.GameRunning && data.GameOldData != null;
            var feedback = new FeedbackData() { DefaultMaxSpeed = 150d };

            if (hasData)
            {
                // Reorders and flips the smoothed axes: smoothed (1, 2, 30) becomes
                // LocalVelocity(30, -1, -2).
                feedback.LocalVelocity = new LocalVelocity(velocitySmoothed[2], -velocitySmoothed[0], -velocitySmoothed[1]);

                // Infers limiter activity when speed is between 10 and 100 km/h and throttle drops
                // from above 20 percent to exactly 0 between frames. For example, 45 to 0 at 60
                // km/h sets the flag for that frame only.
                if (gameData.NewData.SpeedKmh > 10 && gameData.NewData.SpeedKmh < 100 && gameData.OldData.Throttle > 20 && gameData.NewData.Throttle == 0)
                {
                    feedback.SpeedLimiterActive = true;
                }

                for (int i = 0; i < 4; i++)
                {
                    // An unchanged packet id means physics did not advance, so the previous
                    // frame's suspension velocities are carried over instead of dividing a zero
                    // travel change; on the first frames OldData.FeedbackData can be null and the
                    // fresh computation runs instead.
                    if (data.GameNewData.Raw.Physics.PacketId == data.GameOldData.Raw.Physics.PacketId && gameData.OldData?.FeedbackData != null)
                    {
                        feedback.SuspensionVelocity[i] = gameData.OldData.FeedbackData.SuspensionVelocity[i];
                        feedback.SuspensionVelocityMs[i] = gameData.OldData.FeedbackData.SuspensionVelocityMs[i];
                        continue;
                    }

                    // Velocity is travel change over the PacketTime gap. For example, travel 0.050
                    // to 0.052 over 0.01 s gives 0.2 per second, and the same value goes into both
                    // arrays.
                    double elapsed = (gameData.NewData.PacketTime - gameData.OldData.PacketTime).TotalSeconds;
                    double travelDelta = data.GameNewData.Raw.Physics.SuspensionTravel[i] - data.GameOldData.Raw.Physics.SuspensionTravel[i];
                    feedback.SuspensionVelocity[i] = travelDelta / elapsed;
                    feedback.SuspensionVelocityMs[i] = travelDelta / elapsed;
                }

                for (int i = 0; i < 4; i++)
                {
                    feedback.WheelSlip[i] = data.GameNewData.Raw.Physics.WheelSlip[i];
                }

                for (int i = 0; i < 4; i++)
                {
                    // Angular speed divided by 2π gives revolutions per second, so 62.83 rad/s
                    // becomes 10 RPS.
                    feedback.WheelRPS[i] = data.GameNewData.Raw.Physics.WheelAngularSpeed[i] / (2 * Math.PI);
                }
            }

            return feedback;
        }

        protected override bool IsGameInMenus()
        {
            // Menus are never reported; CheckGameRunning's packet and orientation tests are what
            // mark the game inactive.
            return false;
        }
        private bool IsRace => NewData.Raw.Graphics.Session == ACR.MMFModels.AC_SESSION_TYPE.AC_RACE;
        

        /// <summary>
        /// Written only by CheckGameRunning; GetNewRawData returns it.
        /// </summary>
        public ACRRawData LastData { get; private set; }

        /// <summary>
        /// Raw gears are offset by one. After the decrement, raw 0 gives "R", raw 1 gives "N" and
        /// raw 5 gives "4"; any other value prints its decremented number.
        /// </summary>
        public static string GetGear(int gear)
        {
            gear--;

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
        /// Decodes UTF-8, trims trailing NULs and whitespace, then cuts at the first remaining NUL
        /// so text after an embedded terminator is dropped. For example, "AB\0CD\0\0" becomes
        /// "AB\0CD" and then "AB".
        /// </summary>
        public static string getNameFromBytes(byte[] name)
        {
            string gridPosition = Encoding.UTF8.GetString(name).TrimEnd((char)0).Trim();

            int index = gridPosition.IndexOf('\0');
            if (index >= 0)
            {
                gridPosition = gridPosition.Substring(0, index);
            }

            return gridPosition;
        }

        public override void Exit()
        {
            // Releases the reader created in the constructor.
            datareader.Dispose();
        }

        protected override double GD_ERSStored()
        {
            // Both stored values are scaled by 1000 and the larger wins, so whichever system the
            // car reports is shown; GD_ERSMax takes the larger of the two maxima unscaled.
            return Math.Max(NewData.Raw.Physics.KersCurrentKJ * 1000, NewData.Raw.Physics.ErsPowerLevel * 1000);
        }

        protected override double GD_ERSMax()
        {
            return Math.Max(NewData.Raw.StaticInfo.KersMaxJ, NewData.Raw.StaticInfo.ErsMaxJ);
        }

        protected override int? GD_EngineMap()
        {
            // Shifts the zero-based map index to one-based.
            return NewData.Raw.Graphics.EngineMap + 1;
        }
        
        public override ACRRawData GetDataSample()
        {
            // Each struct is boxed into an object so it can be passed by ref to the helper and
            // unboxed by the casts below. ReadAt is left at its default.
            object physics = new Physics();
            SharedMemoryHelper.FillSharedMemory(ref physics);
            object graphics = new ACR.MMFModels.Graphics();
            SharedMemoryHelper.FillSharedMemory(ref graphics);
            object staticInfo = new StaticInfo();
            SharedMemoryHelper.FillSharedMemory(ref staticInfo);

            return new ACRRawData()
            {
                Graphics = (ACR.MMFModels.Graphics)graphics,
                Physics = (Physics)physics,
                StaticInfo = (StaticInfo)staticInfo,
            };
        }

        public override bool IsGameInRace()
        {
            // Always reports being in a race; the session type is not consulted here.
            return true;
        }

        protected override int GD_ABSActive()
        {
            return NewData.Raw.Physics.Abs > 0 ? 1 : 0;
        }

        [NotAvailable]
        protected override int GD_ABSLevel()
        {
            return (int)NewData.Raw.Graphics.ABS;
        }

        protected override double GD_AirTemperature()
        {
            // Temperatures arrive in Kelvin and every temperature override converts them to
            // Celsius through the same converter call.
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.AirTemp, true);
        }

        [NotAvailable]
        protected override TimeSpan? GD_AllTimeBest()
        {
            return default(TimeSpan?);
        }

        protected override TimeSpan GD_BestLapTime()
        {
            // Raw best times at or above 214748300 are treated as no lap and give a zero span;
            // 95432 ms gives 1:35.432.
            return TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.iBestTime >= 214748300 ? 0 : data.GameNewData.Raw.Graphics.iBestTime);
        }

        protected override double GD_Brake()
        {
            // Scales the raw pedal value by 100, so 0.35 becomes 35; throttle uses the same
            // scaling.
            return data.GameNewData.Raw.Physics.Brake * 100;
        }

        protected override double? GD_BrakeBias()
        {
            return NewData.Raw.Physics.BrakeBias * 100;
        }

        protected override double GD_BrakeTemperatureFrontLeft()
        {
            // Per-wheel arrays are indexed 0 front-left, 1 front-right, 2 rear-left, 3 rear-right
            // throughout this class.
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
            // No coordinates are supplied; the base receives null.
            return default(double[]);
        }

        protected override double GD_CarDamage1()
        {
            // The five damage overrides read indices 0 to 4 of the same array.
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

        protected override string GD_CarModel()
        {
            // Model and id are both StaticInfo.CarModel, so they always match.
            return GD_CarId();
        }

        protected override string GD_CarId()
        {
            return NewData.Raw.StaticInfo.CarModel;
        }

        protected override double GD_Clutch()
        {
            // Inverts the raw clutch: raw 1 gives 0, raw 0.25 gives 75, raw 0 gives 100.
            return (100-NewData.Raw.Physics.Clutch*100);
        }

        protected override int GD_CompletedLaps()
        {
            return data.GameNewData.Raw.Graphics.CompletedLaps;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            // Uses the same threshold as the best lap, so an out-of-range current time reads as
            // zero.
            return TimeSpanFromMilliseconds(data.GameNewData.Raw.Graphics.iCurrentTime >= 214748300 ? 0 : data.GameNewData.Raw.Graphics.iCurrentTime);
        }

        protected override int GD_CurrentSectorIndex()
        {
            // Shifts the zero-based sector index to one-based.
            return NewData.Raw.Graphics.CurrentSectorIndex+1;
        }

        protected override double GD_OrientationPitch()
        {
            // The two negations cancel, so pitch and yaw are plain radian-to-degree conversions,
            // while roll keeps one negation: 0.1 rad pitch gives about 5.73°, and 0.1 rad roll
            // gives about -5.73°.
            return -GeometryUtilities.RadianToDegree(-NewData.Raw.Physics.Pitch);
        }

        protected override double GD_OrientationRoll()
        {
            return GeometryUtilities.RadianToDegree(-NewData.Raw.Physics.Roll);
        }

        protected override double GD_OrientationYaw()
        {
            return -GeometryUtilities.RadianToDegree(-NewData.Raw.Physics.Heading);
        }

        protected override double? GD_DeltaToAllTimeBest()
        {
            return default(double?);
        }

        protected override double? GD_DeltaToSessionBest()
        {
            // Converts milliseconds to seconds, so -1250 becomes -1.25.
            return NewData.Raw.Graphics.iDeltaLapTime / 1000d;
        }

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
            return default(double);
        }

        [NotAvailable]
        protected override double GD_OilTemperature()
        {
            return default(double);
        }

        protected override double GD_WaterTemperature()
        {
            return TemperatureConverter.KelvinToCelsius(NewData.Raw.Physics.waterTemperature, true);
        }

        [NotAvailable]
        protected override double GD_EngineTorque()
        {
            return default(double);
        }

        /// <summary>
        /// Flags are not read from telemetry; every flag override returns 0.
        /// </summary>
        [NotAvailable]
        protected override int GD_Flag_Black()
        {
            return default(int);
        }

        [NotAvailable]
        protected override int GD_Flag_Blue()
        {
            return default(int);
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return default(int);
        }

        [NotAvailable]
        protected override int GD_Flag_Green()
        {
            return default(int);
        }

        [NotAvailable]
        protected override int GD_Flag_Checkered()
        {
            return default(int);
        }

        [NotAvailable]
        protected override int GD_Flag_White()
        {
            return default(int);
        }

        [NotAvailable]
        protected override int GD_Flag_Yellow()
        {
            return default(int);
        }

        protected override double GD_Fuel()
        {
            return data.GameNewData.Raw.Physics.Fuel;
        }

        protected override double GD_Throttle()
        {
            return data.GameNewData.Raw.Physics.Gas * 100d;
        }

        protected override string GD_Gear()
        {
            return GetGear(NewData.Raw.Physics.Gear);
        }

        [NotAvailable]
        protected override int GD_IsInPit()
        {
            return default(int);
        }

        [NotAvailable]
        protected override int GD_IsInPitLane()
        {
            return default(int);
        }

        [NotAvailable]
        protected override TimeSpan GD_LastLapTime()
        {
            return default(TimeSpan);
        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector1Time()
        {
            return default(TimeSpan?);
        }

        [NotAvailable]
        protected override TimeSpan? GD_Sector2Time()
        {
            return default(TimeSpan?);
        }

        [NotAvailable]
        protected override double GD_MaxFuel()
        {
            return default(double);
        }

        [NotAvailable]
        protected override double GD_MaxRpm()
        {
            int max;
            // Looks the current car model up in MaxRpms and returns 0 when it is absent. GD_Rpms
            // calls this and discards the result.
            if(MaxRpms.TryGetValue(NewData.Raw.StaticInfo.CarModel, out max))
            {
                return max;
            }
            return default(double);
        }

        protected override double GD_Rpms()
        {
            GD_MaxRpm();
            // Caps reported RPM at 10000.
            return Math.Min(data.GameNewData.Raw.Physics.Rpms, 10000);
        }

        [NotAvailable]
        protected override double GD_MaxTurbo()
        {
            return default(double);
        }

        [NotAvailable]
        public override int? GD_SectorsCount()
        {
            return default(int?);
        }

        private double GetTrackPositionPercent(RealtimeCarUpdate value)
        {
            // Clamps only the upper end so a spline position of 1 or more reads just below 1.
            return Math.Min(((double)value.SplinePosition), 0.999999999999999);
        }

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
            return default(TimeSpan);
        }

        [NotAvailable]
        protected override string GD_SessionTypeName()
        {
            return default(string);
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
            return (int)NewData.Raw.Graphics.TC;
        }

        protected override int GD_TotalLaps()
        {
            return data.GameNewData.Raw.Graphics.NumberOfLaps;
        }

        protected override string GD_TrackConfig()
        {
            // The literal "track config" is treated as no configuration and gives null.
            if(NewData.Raw.StaticInfo.TrackConfiguration != "track config")
                return NewData.Raw.StaticInfo.TrackConfiguration;
            return default(string);
        }

        protected override string GD_TrackName()
        {
            return NewData.Raw.StaticInfo.Track;
        }

        protected override string GD_TrackId()
        {
            return default(string);
        }

        protected override double GD_Turbo()
        {
            return data.GameNewData.Raw.Physics.Turbo;
        }

        protected override double GD_TyreTemperatureFrontLeft()
        {
            // The single per-tyre temperature uses the core temperature, not the three surface
            // zones.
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

        protected override double GD_TyreTemperatureFrontLeftInner()
        {
            // Zone arrays map differently by side: left wheels take inner from TyreTempO and outer
            // from TyreTempI, right wheels take inner from TyreTempI and outer from TyreTempO;
            // middle always uses TyreTempM.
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

        protected override double GD_TyreDirtFrontLeft()
        {
            // Dirt level is scaled by 100; pressure and wear below are passed through unscaled.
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

        protected override ACRRawData GetNewRawData()
        {
            // Returns the snapshot from the latest successful CheckGameRunning read.
            return LastData;
        }
        public override bool IsSpectating()
        {
            return SpectatorMode;
        }

        protected override bool IsGamePaused()
        {
            return NewData.Raw.Graphics.Status == ACR.MMFModels.AC_STATUS.AC_PAUSE;
        }

        public override int GD_TurnIndicatorLeft()
        {
            return NewData.Raw.Graphics.directionLightsLeft > 0 ? 1 : 0;
        }

        public override int GD_TurnIndicatorRight()
        {
            return NewData.Raw.Graphics.directionLightsRight > 0 ? 1 : 0;
        }

        /// <summary>
        /// Stays at DateTime.MinValue until a packet-id change is seen, so at least two reads with
        /// different ids are needed before the game counts as running.
        /// </summary>
        DateTime lastPacketIdChange;
        int? lastPacketId;

        protected override bool IsGameRunning()
        {
            // When not running, acceleration and the velocity queue are cleared and the stopwatch
            // restarted, so acceleration restarts at zero and ReadAt restarts from 0 when the game
            // resumes.
            var running = CheckGameRunning();
            if(!running)
            {
                localAcceleration = new double[3];
                VelocityQueue.Clear();
                sw.Restart();
                localAcceleration = new double[3];
            }

            return running;
        }

        protected override void PreParseData()
        {
            // A NaN kerb vibration is replaced with 0 before parsing so it does not propagate into
            // derived values.
            if (float.IsNaN(data.GameNewData.Raw.Physics.kerbVibration))
                data.GameNewData.Raw.Physics.kerbVibration = 0;

            int queueDepth = (int)4;

            // Smoothing leak: new = old × 0.85 + sample × 0.15, so old 10 and sample 20 give 11.5.
            double leakY = 0.15d;

            for (int i = 0; i < 3; i++)
                velocitySmoothed[i] = velocitySmoothed[i]*(1d-leakY) + data.GameNewData.Raw.Physics.LocalVelocity[i]*leakY;

            // ToArray stores a copy because velocitySmoothed is updated in place; sharing the
            // array would make every queued entry equal the current value and the difference zero.
            VelocityQueue.Enqueue((data.GameNewData.Raw.ReadAt, velocitySmoothed.ToArray()));

            // At four entries the baseline is three reads back; from the next read it is four
            // reads back, since trimming happens only above four entries. For example, a change of
            // 0.2 over 66.7 ms gives 3.0 per second squared.
            if (VelocityQueue.Count >= queueDepth)
            {
                var j = VelocityQueue.First();
                double time_delta = ((data.GameNewData.Raw.ReadAt) - j.Item1) / 1000d;
                // A zero or negative time gap leaves the previous acceleration values unchanged.
                if (time_delta > 0)
                {
                    localAcceleration[0] = (velocitySmoothed[0] -j.Item2[0])/ time_delta;
                    localAcceleration[1] = (velocitySmoothed[1] - j.Item2[1]) / time_delta;
                    localAcceleration[2] = (velocitySmoothed[2] - j.Item2[2]) / time_delta;
                }

                while (VelocityQueue.Count > queueDepth)
                    VelocityQueue.Dequeue();

            }
            else
                localAcceleration = new double[3];
        }

        private bool CheckGameRunning()
        {
            // The process check and the debounced open both short-circuit, so the reader is only
            // read once the process exists and the open succeeds.
            var running = GetGameProcess() != null;

            if (!running) 
                return false;

            running = running && datareader.TryOpenDebounced();

            if (!running)
                return false;

            // This local is the reader's result and shadows the inherited data member inside this
            // method.
            var data = datareader.ReadAll();

            LastData = new ACRRawData()
            {
                StaticInfo = data.StaticInfo,
                Graphics = data.Graphics,
                Physics = data.Physics,
                ReadAt = sw.Elapsed.TotalMilliseconds
            };

            // The change time is only recorded when an earlier id exists and differs, so the first
            // read never counts as a change.
            if (LastData.Physics.PacketId != lastPacketId && lastPacketId.HasValue)
                lastPacketIdChange = DateTime.UtcNow;
            lastPacketId = LastData.Physics.PacketId;


            // Without a packet-id change in the last two seconds, the game is reported as not
            // running.
            running = running && lastPacketIdChange > DateTime.UtcNow.AddSeconds(-2);
            // Roll, pitch and heading must each be non-zero; an exact zero in any one marks the
            // game not running.
            running = running && LastData.Physics.Roll != 0 && LastData.Physics.Pitch != 0 && LastData.Physics.Heading != 0;

            return running;
        }

        [NotAvailable]
        protected override double GD_Handbrake()
        {
            // Handbrake is not read from telemetry and is always 0.
            return 0;
        }
    }
}
