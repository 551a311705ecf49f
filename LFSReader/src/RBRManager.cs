/*
 * Turns samples read by an RBRReader into the generic telemetry fields of SimpleGameManagerBase.
 * Each poll, IsGameRunning reads a fresh sample into lastData and GetNewRawData hands that same
 * object to the base class, so the second depends on the first having run. PreParseData then keys
 * last and best stage times by car and track, and estimates acceleration from a short queue of
 * recent samples. The GD_ overrides map raw fields to base values, converting units, axes and
 * signs along the way. The restart action navigates the game's menus by sending simulated key
 * presses.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using InputManagerCS;
using RBR;
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LFSReader
{
    public class RBRManager : SimpleGameManagerBase<RBRData, RBRReader>
    {
        /// <summary>
        /// Latest sample from the reader. Only IsGameRunning assigns it; the restart action reads
        /// it as well.
        /// </summary>
        protected RBRData lastData;

        /// <summary>
        /// The car model id followed by the track id as text, so car 3 on track 12 gives "312". It
        /// is recomputed in PreParseData and indexes both time dictionaries.
        /// </summary>
        private string datastoragekey;
        /// <summary>
        /// Per-key stage times. TimeSpan.Zero means no time has been recorded yet.
        /// </summary>
        private Dictionary<string, TimeSpan> lastlap = new Dictionary<string, TimeSpan>();
        private Dictionary<string, TimeSpan> bestlap = new Dictionary<string, TimeSpan>();
        /// <summary>
        /// State 3 appears in both lists, so it counts as paused and also as not in race.
        /// </summary>
        private List<int> GamePausedIds = new List<int>() { 0, 2, 3 };
        private List<int> GameNotInraceIds = new List<int>() { 3, 5, 6 };
        private Vector3 acceleration;
        /// <summary>
        /// Holds at most four recent samples. Its oldest entry is the reference point for the
        /// acceleration estimate.
        /// </summary>
        private Queue<StatusData<RBRData>> dataQueue = new Queue<StatusData<RBRData>>();

        public RBRManager()
        {
            datareader = new RBRReader();
        }

        public override RBRData GetDataSample()
        {
            return new RBRData();
        }

        public override bool IsGameInRace()
        {
            return !GameNotInraceIds.Contains(NewData.Raw.GameStateId);
        }

        public override IEnumerable<KeyValuePair<string, Action>> GetGameActions()
        {
            yield return new KeyValuePair<string, Action>("RBR_RestartSession", () =>
            {
                // Both checks read the same lastData snapshot, which this action does not refresh,
                // so at most one branch runs per call. Task.Delay(...).Wait() blocks the calling
                // thread for the whole sequence.
                if (lastData.IsRendering)
                {
                    if (lastData.GameStateId == 2)
                    {
                        VirtualKeyboard.KeyPress(Keys.Escape, 10);
                        Task.Delay(200).Wait();
                    }
                    if (lastData.GameStateId == 1)
                    {
                        VirtualKeyboard.KeyPress(Keys.Escape, 10);
                        Task.Delay(100).Wait();
                        for (int i = 0; i < 3; i++)
                        {
                            VirtualKeyboard.KeyPress(Keys.Up, 10);
                            Task.Delay(100).Wait();
                        }
                        VirtualKeyboard.KeyPress(Keys.Return, 10);
                        Task.Delay(100).Wait();
                        VirtualKeyboard.KeyPress(Keys.Up, 10);
                        Task.Delay(100).Wait();
                        VirtualKeyboard.KeyPress(Keys.Return, 10);
                        Task.Delay(100).Wait();
                    }
                }
            });
        }

        protected override bool CheckSessionRestart()
        {
            // && binds tighter than ||, so each clause has its own null check. A change of car
            // model or track between the previous and current sample is reported as a session
            // restart.
            if (data.GameOldData != null && data.GameOldData.CarModel != data.GameNewData.CarModel
                || data.GameOldData != null && data.GameOldData.TrackName != data.GameNewData.TrackName)
            {
                SecureDo(() => RaiseSessionRestart());
                return true;
            }
            return false;
        }

        protected override int GD_EngineIgnitionOn()
        {
            return NewData.Raw.EngineOn ? 1 : 0;
        }

        protected override double? GD_AccelerationSway() => NewData.Raw.EstimatedAcceleration.X;

        protected override double? GD_AccelerationHeave() => NewData.Raw.EstimatedAcceleration.Y;

        protected override double? GD_AccelerationSurge() => NewData.Raw.EstimatedAcceleration.Z;

        protected override double GD_Redline()
        {
            // A negative upshift rpm is clamped to 0.
            return Math.Max(NewData.Raw.CurrentGearUpshiftRpm, 0);
        }

        protected override RBRData GetNewRawData()
        {
            return lastData;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            return GamePausedIds.Contains(NewData.Raw.GameStateId);
        }

        protected override bool IsGameRunning()
        {
            lastData = datareader.Read();
            return lastData.IsRunning;
        }

        protected override double GD_OilPressure()
        {
            return NewData.Raw.OilPressure;
        }

        protected override int GD_MaxGears()
        {
            // Two is subtracted from NumberOfGears, so 7 gives 5, and the result is clamped at 0.
            return Math.Max(NewData.Raw.CarPhysic.NumberOfGears - 2, 0);
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            // Once the race has ended this reports zero. The finished time has already been moved
            // into lastlap by PreParseData.
            if (!NewData.Raw.RaceEnded)
                return TimeSpan.FromSeconds(NewData.Raw.RaceTime);
            else
                return TimeSpan.Zero;
        }

        protected override double GD_SpeedKmh()
        {
            return NewData.Raw.SpeedKMH;
        }

        protected override double GD_Handbrake()
        {
            return NewData.Raw.Handbrake * 100;
        }

        protected override string GD_TrackName()
        {
            return NewData.Raw.Track;
        }

        protected override double GD_TrackPositionPercent()
        {
            double tracklen = GD_TrackLength();
            // Distance divided by length, so 2500 of 10000 gives 0.25. A zero length returns 0
            // instead of dividing by zero.
            return tracklen > 0 ? NewData.Raw.DistanceFromStart / tracklen : 0;
        }

        protected override double GD_TrackLength()
        {
            return Math.Round(NewData.Raw.TrackLength, 2);
        }

        protected override double GD_Turbo()
        {
            return NewData.Raw.TurboPressureBar;
        }

        protected override string GD_CarModel()
        {
            return NewData.Raw.CarModel;
        }

        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.WaterTemperatureCelsius;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.EngineRPM;
        }

        protected override double GD_MaxTurbo()
        {
            return 0;
        }

        protected override double GD_MaxRpm()
        {
            return Math.Max(NewData.Raw.CarPhysic.RPMLimit, 0);
        }

        protected override int GD_CurrentSectorIndex()
        {
            // Counts the splits already set, plus one. No splits gives 1, split 1 alone gives 2,
            // and both splits give 3.
            return (NewData.Raw.Split1Time > 0f ? 1 : 0) + (NewData.Raw.Split2Time > 0f ? 1 : 0) + 1;
        }

        protected override TimeSpan? GD_Sector1Time()
        {
            if (NewData.Raw.Split1Time > 0f)
                return TimeSpan.FromSeconds(NewData.Raw.Split1Time);
            return default(TimeSpan?);
        }

        protected override TimeSpan? GD_Sector2Time()
        {
            if (NewData.Raw.Split2Time > 0f)
                return TimeSpan.FromSeconds(NewData.Raw.Split2Time);
            return default(TimeSpan?);
        }

        protected override int GD_CompletedLaps()
        {
            // A stage counts as a single lap that is complete only after the race has ended.
            return NewData.Raw.RaceEnded ? 1 : 0;
        }

        protected override TimeSpan GD_LastLapTime()
        {
            // Depends on PreParseData having set datastoragekey and seeded the entry. Otherwise
            // the dictionary lookup throws.
            return lastlap[datastoragekey];
        }

        protected override TimeSpan GD_BestLapTime()
        {
            return bestlap[datastoragekey];
        }

        protected override double GD_Throttle()
        {
            return NewData.Raw.Throttle * 100f;
        }

        protected override double GD_Brake()
        {
            return NewData.Raw.Brake * 100f;
        }

        protected override double GD_Clutch()
        {
            return NewData.Raw.Clutch * 100f;
        }
        protected override string GD_Gear()
        {
            // A null gear is shown as "N".
            return NewData.Raw.Gear ?? "N";
        }

        protected override double[] GD_CarCoordinates()
        {
            // An all-zero position is treated as having no coordinates. Otherwise the axes are
            // reordered to X, Z, -Y.
            if (NewData.Raw.X == 0 && NewData.Raw.Z == 0 && NewData.Raw.Y == 0)
            {
                return null;
            }
            else
            {
                return new double[] { NewData.Raw.X, NewData.Raw.Z, -NewData.Raw.Y };
            }
        }

        protected override bool GD_MapAllowed()
        {
            return true;
        }

        protected override void PreParseData()
        {
            // Both dictionaries are seeded with zero for a new key, so the lap getters never miss
            // it.
            datastoragekey = NewData.Raw.CarModelId.ToString() + NewData.Raw.TrackId.ToString();
            if (!bestlap.ContainsKey(datastoragekey))
            {
                bestlap[datastoragekey] = TimeSpan.Zero;
            }
            if (!lastlap.ContainsKey(datastoragekey))
            {
                lastlap[datastoragekey] = TimeSpan.Zero;
            }
            acceleration = Vector3.Zero;
            if (NewData.Raw.RaceEnded)
            {
                TimeSpan laptime = TimeSpan.FromSeconds(NewData.Raw.RaceTime);
                lastlap[datastoragekey] = laptime;
                // Keeps the smaller time, or takes the new one when none is recorded. With best 0
                // and a finish of 300 s the best becomes 300 s; 290 s then replaces it and 310 s
                // does not. This runs on every sample while RaceEnded holds, rewriting the same
                // value each time.
                bestlap[datastoragekey] = (laptime < bestlap[datastoragekey]) || bestlap[datastoragekey]== TimeSpan.Zero ? laptime : bestlap[datastoragekey];
            }
            else
            {
                //limit the lenght of the queue
                dataQueue.Enqueue(NewData);
                // Peek returns the oldest of up to four samples, so the difference spans as many
                // as three sample intervals. On the first sample the queue holds only NewData,
                // which makes deltaTime zero.
                while(dataQueue.Count>4)
                    dataQueue.Dequeue();
                var prevData = dataQueue.Peek();

                //since there is not acceleration data in the real world acceleration, it is calculated based on the current and previous local velocity vectors
                var velocityCurrent = GetLocalVelocity(NewData);
                var velocityPrev = GetLocalVelocity(prevData);
                // Both velocities go through GetLocalVelocity, which takes only the world velocity
                // from its argument. Orientation always comes from the current sample.
                float deltaTime = (float)(NewData.Raw.AquisitionTimeStamp.TotalSeconds - prevData.Raw.AquisitionTimeStamp.TotalSeconds);
                // Accepts only gaps between 1 ms and 200 ms. A zero gap or a long stall, such as
                // after a pause, leaves acceleration at zero.
                if ((deltaTime > 0.001) && (deltaTime < 0.2))
                {
                    // Finite difference of local velocity: a change of 1 unit/s over 0.05 s gives
                    // 20 units/s².
                    acceleration = (velocityCurrent - velocityPrev) / deltaTime;
                }
            }
            // Written back into the raw sample, where GD_AccelerationSway, Heave and Surge read
            // it. It stays zero after the race ends or when the time guard fails.
            NewData.Raw.EstimatedAcceleration = acceleration;
        }

        protected override double GD_OrientationPitch()
        {
            return data.GameNewData.Raw.Pitch;
        }

        protected override double GD_OrientationRoll()
        {
            // Roll and yaw change sign here, and GetLocalVelocity uses these signed values.
            return -data.GameNewData.Raw.Roll;
        }

        protected override double GD_OrientationYaw()
        {
            return -data.GameNewData.Raw.Yaw;
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities
            {
                Speed = true,
                Brake = true,
                Gear = true,
                Yaw = true,
                Pitch = true,
                Roll = true,
                RPM = true,
                GroundSpeed = true,
                WheelsSpeed = true,
                LocalVelocity = true,
                Heave = true,
                Surge = true,
                Sway = true,
            };
        }

        protected override double? GD_GroundSpeedKmH()
        {
            // Multiplying by 3.6 is the m/s to km/h factor. The wheel speeds below use the same
            // factor.
            return NewData.Raw.GroundSpeed * 3.6;
        }

        protected override FeedbackData GD_FeedbackData()
        {
            var feedbackData = new FeedbackData { DefaultMaxSpeed = 90 };
            // Wheel speeds and velocity are filled only when both a previous and a current sample
            // exist. Otherwise only DefaultMaxSpeed is set.
            if (OldData != null && NewData != null)
            {
                feedbackData.FrontLeftWheelSpeed = NewData.Raw.WheelSpeedFL * 3.6;
                feedbackData.FrontRightWheelSpeed = NewData.Raw.WheelSpeedFR * 3.6;
                feedbackData.RearLeftWheelSpeed = NewData.Raw.WheelSpeedRL * 3.6;
                feedbackData.RearRightWheelSpeed = NewData.Raw.WheelSpeedRR * 3.6;

                var localVelocity = GetLocalVelocity(NewData);

                // Maps the car-frame vector to the LocalVelocity arguments as -Z, -X, Y.
                feedbackData.LocalVelocity = new LocalVelocity(-localVelocity.Z, -localVelocity.X, localVelocity.Y);
            }

            return feedbackData;
        }

        private Vector3 GetLocalVelocity(StatusData<RBRData> data)
        {
            // World velocity is built from the X, Z, Y components, matching the axis order used
            // for coordinates.
            var worldVelocity = new Vector3(data.Raw.XSpeed, data.Raw.ZSpeed, data.Raw.YSpeed);
            // Yaw is shifted by 90 degrees before conversion. Pitch and roll are converted as they
            // are.
            var yaw = (float)GeometryUtilities.DegreeToRadian((float)GD_OrientationYaw() - 90);
            var pitch = (float)GeometryUtilities.DegreeToRadian((float)GD_OrientationPitch());
            var roll = (float)GeometryUtilities.DegreeToRadian((float)GD_OrientationRoll());
            var localVelocity = WorldToLocalVelocity(worldVelocity, yaw, pitch, roll);
            return localVelocity;
        }

        private static System.Numerics.Vector3 WorldToLocalVelocity(System.Numerics.Vector3 worldVelocity, float yaw, float pitch, float roll)
        {
            // System.Numerics multiplies row vectors, so this composite applies roll first, then
            // pitch, then yaw. A rotation matrix is orthonormal, so its transpose is its inverse,
            // and transforming by that inverse carries world velocity into the car's frame.
            var rotationMatrix = System.Numerics.Matrix4x4.CreateRotationZ(roll) * System.Numerics.Matrix4x4.CreateRotationX(pitch) * System.Numerics.Matrix4x4.CreateRotationY(yaw);
            var invRotationMatrix = System.Numerics.Matrix4x4.Transpose(rotationMatrix);
            System.Numerics.Vector3 relativeVelocity = System.Numerics.Vector3.Transform(worldVelocity, invRotationMatrix);
            return relativeVelocity;
        }

        public override void Exit()
        {
            // Disposes the reader when one exists.
            datareader?.Dispose();
        }
    }
}
