/*
 * Holds the property objects the tracker plugin publishes, along with the small amount of state
 * needed to compute live deltas. AttachProperties must run first: it creates the ten previous-lap
 * slots and the five ahead and five behind opponent slots, then registers every object under a
 * name such as "PreviousLap_03" or "DriverAhead_00_Name". Other code then only sets the Value of
 * these objects, for example FillRelative for the opponent slots. RelativeLap turns the positional
 * delta against a reference lap into smoothed live delta values and a progress trend.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    public class PersistantTrackerPluginAttachedData
    {
        public class PreviousLap
        {
            public AttachedProperty<TimeSpan> Time = new AttachedProperty<TimeSpan>();
            public AttachedProperty<double> DeltaToAlltimeBest = new AttachedProperty<double>();
            public AttachedProperty<int> IsCurrentSession = new AttachedProperty<int>();
            public AttachedProperty<double> DeltaToSessionBest = new AttachedProperty<double>();
        }
        public class RelativeOpponent
        {
            public AttachedProperty<string> Name = new AttachedProperty<string>();
            public AttachedProperty<string> Initials = new AttachedProperty<string>();
            public AttachedProperty<string> ShortName = new AttachedProperty<string>();
            public AttachedProperty<string> CarName = new AttachedProperty<string>();
            public AttachedProperty<string> CarNumber = new AttachedProperty<string>();
            public AttachedProperty<string> CarClass = new AttachedProperty<string>();
            public AttachedProperty<int> Position = new AttachedProperty<int>();
            public AttachedProperty<double> Gap = new AttachedProperty<double>();
            public AttachedProperty<double> GapToPlayer = new AttachedProperty<double>();
            public AttachedProperty<string> RaceGapToPlayer = new AttachedProperty<string>();
            public AttachedProperty<string> RaceGapToLeader = new AttachedProperty<string>();
            public AttachedProperty<double> Distance = new AttachedProperty<double>();
            public AttachedProperty<double> Irating = new AttachedProperty<double>();
            public AttachedProperty<int> CurrentLap = new AttachedProperty<int>();
            public AttachedProperty<TimeSpan> LastLapTime = new AttachedProperty<TimeSpan>();
            public AttachedProperty<TimeSpan> BestLapTime = new AttachedProperty<TimeSpan>();
            public AttachedProperty<int> LapsToPlayer = new AttachedProperty<int>();
            public AttachedProperty<int> LapsToLeader = new AttachedProperty<int>();
            public AttachedProperty<double> Speed = new AttachedProperty<double>();
        }

        /// <summary>
        /// Ten slots, left null until AttachProperties fills them. They are published as
        /// PreviousLap_00 to PreviousLap_09.
        /// </summary>
        public PreviousLap[] PreviousLaps = new PreviousLap[10];

        public void AttachProperties(PluginManager pluginManager)
        {
            var ptype = typeof(PersistantTrackerPlugin);
            for (int i = 0; i < 10; i++)
            {
                PreviousLaps[i] = new PreviousLap();
                pluginManager.AttachProperty("PreviousLap_" + i.ToString("00"), ptype, PreviousLaps[i].Time);
                pluginManager.AttachProperty("PreviousLap_" + i.ToString("00") + "_DeltaToAllTimeBest", ptype, PreviousLaps[i].DeltaToAlltimeBest);
                pluginManager.AttachProperty("PreviousLap_" + i.ToString("00") + "_DeltaToSessionBest", ptype, PreviousLaps[i].DeltaToSessionBest);
                pluginManager.AttachProperty("PreviousLap_" + i.ToString("00") + "_IsCurrentSession", ptype, PreviousLaps[i].IsCurrentSession);

                // Registers the same DeltaToAlltimeBest object a second time, under the name
                // "_DeltaToBest", so both names always show the same value.
                pluginManager.AttachProperty("PreviousLap_" + i.ToString("00") + "_DeltaToBest", ptype, PreviousLaps[i].DeltaToAlltimeBest, String.Empty, true);
            }

            // The loop count of five matches the sizes of Ahead and Behind. Registering a larger
            // index would overrun those arrays.
            for (int i = 0; i < 5; i++)
            {
                Ahead[i] = new PersistantTrackerPluginAttachedData.RelativeOpponent();
                Behind[i] = new PersistantTrackerPluginAttachedData.RelativeOpponent();

                RegisterRelativePosition(pluginManager, ptype, i, "DriverAhead_", Ahead[i]);
                RegisterRelativePosition(pluginManager, ptype, i, "DriverBehind_", Behind[i]);
      
            }

            // EstimatedLapTime and EstimatedLapTime_AllTimeBestBased are bound to the same object
            // and always show the same value.
            pluginManager.AttachProperty("EstimatedLapTime", ptype, this.EstimatedLapTime_AllTimeBest, String.Empty, true);
            pluginManager.AttachProperty("EstimatedLapTime_AllTimeBestBased", ptype, this.EstimatedLapTime_AllTimeBest, String.Empty, false);
            pluginManager.AttachProperty("EstimatedLapTime_SessionBestBased", ptype, this.EstimatedLapTime_SessionBest, String.Empty, false);
            pluginManager.AttachProperty("EstimatedLapTime_SessionBestBasedSimhub", ptype, this.EstimatedLapTime_SessionBestSimhub, String.Empty, false);
            pluginManager.AttachProperty("EstimatedLapTime_SessionBestBasedSimhub_EstimatedDelta", ptype, this.EstimatedLapTime_SessionBestSimhub_EstimatedDelta, null, false);
            pluginManager.AttachProperty("EstimatedLapTime_SessionBestBasedSimhub_ReferenceLapTime", ptype, this.EstimatedLapTime_SessionBestSimhub_ReferenceTime, null, false);

            AttachRelativeLap(pluginManager, ptype, "AllTimeBest", AllTimeBest);
            AttachRelativeLap(pluginManager, ptype, "SessionBest", SessionBest);
        }

        /// <summary>
        /// Produces names of the form root + two-digit index + suffix, such as
        /// "DriverBehind_04_Speed". Every property is registered with the same trailing arguments.
        /// </summary>
        private static void RegisterRelativePosition(PluginManager pluginManager, Type ptype, int i, string root, RelativeOpponent opponent)
        {
            pluginManager.AttachProperty(root + i.ToString("00") + "_Name", ptype, opponent.Name, null, true);
            pluginManager.AttachProperty(root + i.ToString("00") + "_ShortName", ptype, opponent.ShortName, null, true);
            pluginManager.AttachProperty(root + i.ToString("00") + "_Initials", ptype, opponent.Initials, null, true);
            pluginManager.AttachProperty(root + i.ToString("00") + "_Distance", ptype, opponent.Distance, null, true);
            pluginManager.AttachProperty(root + i.ToString("00") + "_Gap", ptype, opponent.Gap, null, true);
            pluginManager.AttachProperty(root + i.ToString("00") + "_GapToPlayer", ptype, opponent.GapToPlayer, null, true);
            pluginManager.AttachProperty(root + i.ToString("00") + "_RaceGapToPlayer", ptype, opponent.RaceGapToPlayer, null, true);
            pluginManager.AttachProperty(root + i.ToString("00") + "_RaceGapToLeader", ptype, opponent.RaceGapToLeader, null, true);
            pluginManager.AttachProperty(root + i.ToString("00") + "_Position", ptype, opponent.Position, null, true);
            pluginManager.AttachProperty(root + i.ToString("00") + "_CarName", ptype, opponent.CarName, null, true);
            pluginManager.AttachProperty(root + i.ToString("00") + "_CarNumber", ptype, opponent.CarNumber, null, true);
            pluginManager.AttachProperty(root + i.ToString("00") + "_CarClass", ptype, opponent.CarClass, null, true);
            pluginManager.AttachProperty(root + i.ToString("00") + "_IRating", ptype, opponent.Irating, null, true);
            pluginManager.AttachProperty(root + i.ToString("00") + "_CurrentLap", ptype, opponent.CurrentLap, null, true);
            pluginManager.AttachProperty(root + i.ToString("00") + "_LastLapTime", ptype, opponent.LastLapTime, null, true);
            pluginManager.AttachProperty(root + i.ToString("00") + "_BestLapTime", ptype, opponent.BestLapTime, null, true);
            pluginManager.AttachProperty(root + i.ToString("00") + "_LapsToPlayer", ptype, opponent.LapsToPlayer, null, true);
            pluginManager.AttachProperty(root + i.ToString("00") + "_LapsToLeader", ptype, opponent.LapsToLeader, null, true);
            pluginManager.AttachProperty(root + i.ToString("00") + "_Speed", ptype, opponent.Speed, null, true);
        }

        /// <summary>
        /// Publishes a lap under its bare name plus suffixes, such as "SessionBestLiveDelta".
        /// </summary>
        private static void AttachRelativeLap(PluginManager pluginManager, Type ptype, string name, RelativeLap lap)
        {
            pluginManager.AttachProperty(name, ptype, lap.Time);
            pluginManager.AttachProperty(name+"LastLapDelta", ptype, lap.LastLapDelta);
            pluginManager.AttachProperty(name+"LiveDelta", ptype, lap.LiveDelta, null, true);
            pluginManager.AttachProperty(name+"LiveDeltaProgressSeconds", ptype, lap.LiveDeltaProgressSeconds);
            pluginManager.AttachProperty(name+"LiveDeltaSeconds", ptype, lap.LiveDeltaSeconds);
        }
        public class RelativeLap
        {
            /// <summary>
            /// Its average of earlier deltas is subtracted from the current delta. The result shows
            /// whether the gap is growing or shrinking.
            /// </summary>
            AveragingValues progressTracker = new AveragingValues();

            public AttachedProperty<TimeSpan> Time = new AttachedProperty<TimeSpan>();
            public AttachedProperty<double> LastLapDelta = new AttachedProperty<double>();
            public AttachedProperty<TimeSpan> LiveDelta = new AttachedProperty<TimeSpan>();
            public AttachedProperty<double> LiveDeltaProgressSeconds = new AttachedProperty<double>();
            public AttachedProperty<double> LiveDeltaSeconds = new AttachedProperty<double>();
            /// <summary>
            /// Holds the last ten raw deltas, in seconds, for the moving average in ComputeDelta.
            /// </summary>
            private Queue<double> DeltaValues = new Queue<double>();

            /// <summary>
            /// Sets an externally computed delta with no ten-sample smoothing. Progress is rounded
            /// to 2 decimals and is taken against the average from before this value is added.
            /// </summary>
            public void SetCurrentDelta(TimeSpan SessionBestDelta)
            {
                this.LiveDelta.Value = SessionBestDelta;
                this.LiveDeltaSeconds.Value = SessionBestDelta.TotalMilliseconds / 1000;
                this.LiveDeltaProgressSeconds.Value = Math.Round((double)SessionBestDelta.TotalMilliseconds / 1000 - progressTracker.GetAverage(), 2);
                progressTracker.AddValue(SessionBestDelta.TotalMilliseconds / 1000);
            }

            public void ComputeDelta(double[] carCoordinates, TimeSpan currentLapTime, DataRecord record)
            {
                // Without a reference record, nothing changes. Time is set even when the
                // coordinates are missing.
                if (record != null) this.Time.Value = record.LapTime; else return;

                if (carCoordinates == null) return;

                // A car with no reference point within 50 units gets a zero delta, and that zero
                // still enters the average.
                var deltaT = PersistantTrackerHelpers.GetLapDelta(carCoordinates, currentLapTime, record).Delta;

                DeltaValues.Enqueue(deltaT.TotalSeconds);
                while (DeltaValues.Count > 10) DeltaValues.Dequeue();

                // Moving average of up to ten samples, rounded to hundredths. For example, the
                // samples 0.10, 0.20 and 0.30 give a LiveDelta of 0.20 s.
                deltaT = TimeSpan.FromSeconds(Math.Round(DeltaValues.Average(), 2));

                this.LiveDelta.Value = deltaT;
                this.LiveDeltaSeconds.Value = this.LiveDelta.Value.TotalMilliseconds / 1000;

                // During the first two seconds of a lap, progress is held at 0 and the tracker is
                // not fed. This keeps deltas from just after the line out of the trend.
                if (currentLapTime.TotalSeconds > 2)
                {
                    this.LiveDeltaProgressSeconds.Value = Math.Round((double)deltaT.TotalMilliseconds / 1000 - progressTracker.GetAverage(), 4);
                    progressTracker.AddValue(deltaT.TotalMilliseconds / 1000);
                }
                else
                {
                    this.LiveDeltaProgressSeconds.Value = 0;
                }
            }
            /// <summary>
            /// Clears both histories but leaves the published values as they are.
            /// </summary>
            public void ClearDeltaProgress()
            {
                progressTracker.Clear();
                DeltaValues.Clear();
            }
            /// <summary>
            /// Zeroes the published values and the smoothing queue. The progress tracker history is
            /// kept.
            /// </summary>
            public void Reset()
            {
                this.LiveDelta.Value = TimeSpan.Zero;
                this.LiveDeltaSeconds.Value = 0;
                this.LiveDeltaProgressSeconds.Value = 0;
                this.Time.Value = TimeSpan.Zero;
                DeltaValues.Clear();
            }
        }

        public RelativeLap AllTimeBest { get; } = new RelativeLap();
        public RelativeLap SessionBest { get; } = new RelativeLap();
        public RelativeLap SessionBestSimHub { get; } = new RelativeLap();


        /// <summary>
        /// Estimated lap times for each reference. The SimHub session-best variant also exposes its
        /// reference time and estimated delta.
        /// </summary>
        public AttachedProperty<TimeSpan> EstimatedLapTime_AllTimeBest = new AttachedProperty<TimeSpan>();
        public AttachedProperty<TimeSpan> EstimatedLapTime_SessionBest = new AttachedProperty<TimeSpan>();
        public AttachedProperty<TimeSpan> EstimatedLapTime_SessionBestSimhub = new AttachedProperty<TimeSpan>();
        public AttachedProperty<TimeSpan> EstimatedLapTime_SessionBestSimhub_ReferenceTime = new AttachedProperty<TimeSpan>();
        public AttachedProperty<double> EstimatedLapTime_SessionBestSimhub_EstimatedDelta = new AttachedProperty<double>();
        /// <summary>
        /// Five slots each, indexed nearest-first by the order ComputeRelative sorts in. They stay
        /// null until AttachProperties runs.
        /// </summary>
        public RelativeOpponent[] Ahead = new RelativeOpponent[5];
        public RelativeOpponent[] Behind = new RelativeOpponent[5];
    }
}
