/*
 * Adapts telemetry from an RBR.RBRReader to the SimpleGameManagerBase property set. Each poll,
 * IsGameRunning reads a fresh sample into lastData, GetNewRawData hands it to the base class, and
 * the GD_ overrides turn NewData.Raw fields into units such as percentages, TimeSpans and sectors.
 * PreParseData keeps last and best times per car and track pair in two dictionaries, which the lap
 * time getters read. A restart action replays key presses into the game's menu, and Exit disposes
 * the reader.
 */
using GameReaderCommon.Feedback;
using InputManagerCS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LFSReader
{
    /// <summary>
    /// The game manager handles the creation of values for various game specific properties
    /// that normally are read from the apis.
    /// Values you do not provide an instance of will be fetched from the api, in the end you
    /// can provide an instance of every single data with property and all property usages
    /// will be replaced with your values.
    /// At this point it is recommended to either use the complete SimpleGameManagerBase or the
    /// complete SimpleGameManager
    /// </summary>
    public class RBRManager : GameReaderCommon.SimpleGameManagerBase<RBR.RBRData, RBR.RBRReader>
    {
        /// <summary>
        /// Latest sample, replaced on every IsGameRunning call and read by both GetNewRawData and
        /// the restart action; it is null until the first read.
        /// </summary>
        protected RBR.RBRData lastData = null;

        /// <summary>
        /// These three acceleration properties are marked as not available and always return null.
        /// </summary>
        [GameReaderCommon.NotAvailable]
        protected override double? GD_AccelerationSway() => null;


        [GameReaderCommon.NotAvailable]
        protected override double? GD_AccelerationHeave() => null;


        [GameReaderCommon.NotAvailable]
        protected override double? GD_AccelerationSurge() => null;


        /// <summary>
        /// Clamps a negative upshift RPM to 0.
        /// </summary>
        protected override double GD_Redline() => Math.Max(NewData.Raw.CurrentGearUpshiftRpm, 0);
        
        protected override bool IsGameInMenus() => false;

        /// <summary>
        /// Two is subtracted from the car's gear count and the result clamped at 0, e.g. 7 gives 5.
        /// </summary>
        protected override int GD_MaxGears() => Math.Max(NewData.Raw.CarPhysic.NumberOfGears-2,0);

        /// <summary>
        /// Scales a 0 to 1 input to a percentage, e.g. 0.5 gives 50; throttle, brake and clutch
        /// below use the same scaling.
        /// </summary>
        protected override double GD_Handbrake() => NewData.Raw.Handbrake * 100;

        public override IEnumerable<global::System.Collections.Generic.KeyValuePair<string, Action>> GetGameActions()
        {
            // The action acts only while lastData reports IsRendering, and picks its key sequence
            // from GameStateId.
            yield return new global::System.Collections.Generic.KeyValuePair<string, Action>("RBR_RestartSession", () =>
            {
                if (lastData.IsRendering)
                {
                    if (lastData.GameStateId == 2)
                    {
                        //press escape to pause
                        VirtualKeyboard.KeyPress(Keys.Escape, 10);
                        // The wait gives the game time to react before the next state check and
                        // keys.
                        Task.Delay(200).Wait();
                    }
                    if (lastData.GameStateId == 1)
                    {
                        //press escape to open the menu
                        VirtualKeyboard.KeyPress(Keys.Escape, 10);
                        Task.Delay(100).Wait();
                        //go to reset mode
                        for (int i = 0; i < 3; i++)
                        {
                            VirtualKeyboard.KeyPress(Keys.Up, 10);
                            Task.Delay(100).Wait();
                        }
                        //press it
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

        /// <summary>
        /// Invokes the SessionRestart Event, if game has just been restarted
        /// </summary>
        protected override void CheckSessionRestart()
        {
            // Since && binds tighter than ||, each side checks GameOldData for null on its own; a
            // restart is raised when the car model or the track name changes between samples.
            if (data.GameOldData != null &&
                data.GameOldData.CarModel != data.GameNewData.CarModel || (data.GameOldData != null && data.GameOldData.TrackName != data.GameNewData.TrackName))
            {
                SecureDo(this.RaiseRestart);
            }
        }
        /// <summary>
        /// Keyed by datastoragekey; TimeSpan.Zero means no time has been recorded yet for that car
        /// and track.
        /// </summary>
        Dictionary<string, TimeSpan> lastlap = new Dictionary<string, TimeSpan>();
        Dictionary<string, TimeSpan> bestlap = new Dictionary<string, TimeSpan>();
        private string datastoragekey;

        /// <summary>
        /// State 3 is in both lists, so it counts as paused and also as not in race.
        /// </summary>
        List<int> GamePausedIds = new List<int>() { 0, 2, 3 };
        List<int> GameNotInraceIds = new List<int>() { 3, 5, 6 };

        public RBRManager()
        {
            datareader = new RBR.RBRReader();
        }
        public override RBR.RBRData GetDataSample()
        {
            return new RBR.RBRData();
        }

        public override bool IsGameInRace()
        {
            return !GameNotInraceIds.Contains(NewData.Raw.GameStateId);
        }

        protected override RBR.RBRData GetNewRawData() => lastData;

        protected override bool IsGamePaused() => GamePausedIds.Contains(NewData.Raw.GameStateId);

        protected override bool IsGameRunning()
        {
            // The read happens here, so every later getter in the same poll sees this sample
            // through GetNewRawData.
            lastData = datareader.Read();
            return lastData.IsRunning;
        }

        protected override TimeSpan GD_CurrentLapTime()
        {
            // The timer reads zero once the race has ended; the finished time is then kept by
            // PreParseData.
            if (!NewData.Raw.RaceEnded)
            {
                return TimeSpan.FromSeconds(NewData.Raw.RaceTime);
            }
            else
            {
                return TimeSpan.Zero;
            }
        }

        protected override double GD_SpeedKmh() => NewData.Raw.SpeedKMH;

        protected override string GD_TrackName() => NewData.Raw.Track;

        protected override double GD_TrackPositionPercent()
        {
            // Returns a fraction, e.g. 2500 m from start on a 10000 m stage gives 0.25; a track
            // length of zero or less gives 0 instead of dividing.
            var length = GD_TrackLength();
            if (length > 0)
                return NewData.Raw.DistanceFromStart / length;
            else
                return 0;
        }

        protected override double GD_TrackLength() => Math.Round(NewData.Raw.TrackLength, 2);

        protected override double GD_Turbo() => NewData.Raw.TurboPressureBar;
        protected override string GD_CarModel() => NewData.Raw.CarModel;

        protected override double GD_WaterTemperature() => NewData.Raw.WaterTemperatureCelsius;

        protected override double GD_Rpms() => NewData.Raw.EngineRPM;
        protected override double GD_MaxTurbo() => 0;
        protected override double GD_MaxRpm() => Math.Max(NewData.Raw.CarPhysic.RPMLimit, 0);

        protected override int GD_CurrentSectorIndex()
        {
            // Counts the recorded splits plus one, e.g. Split1Time > 0 and Split2Time = 0 gives
            // sector 2.
            return (NewData.Raw.Split1Time > 0 ? 1 : 0) + (NewData.Raw.Split2Time > 0 ? 1 : 0) + 1;
        }
        protected override TimeSpan? GD_Sector1Time()
        {
            if (NewData.Raw.Split1Time > 0)
                return TimeSpan.FromSeconds(NewData.Raw.Split1Time);
            return null;
        }

        protected override TimeSpan? GD_Sector2Time()
        {
            if (NewData.Raw.Split2Time > 0)
                return TimeSpan.FromSeconds(NewData.Raw.Split2Time);
            return null;
        }

        protected override int GD_CompletedLaps()
        {
            // A stage counts as one lap: 0 until RaceEnded, then 1.
            if (!NewData.Raw.RaceEnded)
                return 0;
            else
                return 1;
        }


        /// <summary>
        /// The indexer throws KeyNotFoundException unless PreParseData has already added the
        /// current key.
        /// </summary>
        protected override TimeSpan GD_LastLapTime() => lastlap[datastoragekey];


        protected override TimeSpan GD_BestLapTime() => bestlap[datastoragekey];


        protected override double GD_Throttle() => NewData.Raw.Throttle * 100;

        protected override double GD_Brake() => NewData.Raw.Brake * 100;
        protected override double GD_Clutch() => NewData.Raw.Clutch * 100;
        protected override string GD_Gear() => NewData.Raw.Gear;
        
        protected override double[] GD_CarCoordinates()
        {
            // An all-zero position is reported as no coordinates; otherwise the axes are reordered
            // to X, Z and negated Y.
            if (NewData.Raw.X == 0 && NewData.Raw.Z == 0 && NewData.Raw.Y == 0)
                return null;
            return new double[] { NewData.Raw.X, NewData.Raw.Z, -NewData.Raw.Y};
        }


        protected override bool GD_MapAllowed() => true;


        protected override void PreParseData()
        {
            // Joins the car and track ids as strings, e.g. car 5 and track 71 give "571".
            datastoragekey = NewData.Raw.CarModelId.ToString() + NewData.Raw.TrackId.ToString();

            if (!bestlap.ContainsKey(datastoragekey))
                bestlap[datastoragekey] = TimeSpan.Zero;
            if(!lastlap.ContainsKey(datastoragekey))
                lastlap[datastoragekey] = TimeSpan.Zero;

            // While RaceEnded stays true, each poll rewrites the same finished time, which leaves
            // best unchanged after the first time.
            if (NewData.Raw.RaceEnded)
            {
                var cur_laptime = TimeSpan.FromSeconds(NewData.Raw.RaceTime);
                lastlap[datastoragekey] = cur_laptime;
                // A zero best counts as unset, e.g. best 0 and finish 95 s gives 95 s, a later 92
                // s gives 92 s, and then 100 s keeps 92 s.
                bestlap[datastoragekey] = (cur_laptime < bestlap[datastoragekey]) || bestlap[datastoragekey] == TimeSpan.Zero ? cur_laptime : bestlap[datastoragekey];
            }
        }

        protected override double GD_OrientationPitch() => data.GameNewData.Raw.Pitch;


        /// <summary>
        /// Roll and yaw are negated here, while pitch is passed through unchanged.
        /// </summary>
        protected override double GD_OrientationRoll() => -data.GameNewData.Raw.Roll;


        protected override double GD_OrientationYaw() => -data.GameNewData.Raw.Yaw;

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            // Declares only speed, brake, gear, orientation and RPM as available for feedback.
            FeedbackCapabilities fbc = new FeedbackCapabilities();

            fbc.Speed = true;
            fbc.Brake = true;
            fbc.Gear = true;
            fbc.YawPitchRoll = true;
            fbc.RPM = true;


            return fbc;
        }

        protected override FeedbackData GD_FeedbackData()
        {
            double gspeedkmh = 0;

            // Ground speed is reported only once both an old and a new sample exist, otherwise 0.
            if (this.data.OldData != null && this.data.NewData != null)
            {
                // Multiplying by 3.6 converts metres per second to km/h, e.g. 25 m/s gives 90.
                gspeedkmh = NewData.Raw.GroundSpeed * 3.6;
                
            }
            FeedbackData fbdata = new FeedbackData
            {
                DefaultMaxSpeed = 90,
                GroundSpeed = gspeedkmh,
            };
            return fbdata;
        }

        public override void Exit()
        {
            // Releases the reader made in the constructor; no further reads should follow.
            datareader.Dispose();
        }

        private void RaiseRestart()
        {
            RaiseSessionRestart();
        }
    }
}
