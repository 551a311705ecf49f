/*
 * Wraps one lap record together with the list of laps it is compared against. It exposes flags
 * saying whether the lap's sector times, lap time, speeds and end position are the best or worst
 * in that list, and whether a telemetry file exists for it. Each flag is recomputed on every read
 * through six comparison helpers, and nothing is cached, so results follow the current contents of
 * Laps. Laps with no value for a field are skipped, and a lap with no value of its own gets false.
 * Ties count, so several laps can share a flag, and a lone lap is both best and worst.
 */
using GameReaderCommon;

using PropertyChanged;

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    public class LapWrapper : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties

        public bool HasTelemetryRecord
        {
            get
            {
                // The relative path resolves against the process's current directory, so lap id 42
                // is checked as telemetry\42.json.
                return System.IO.File.Exists($@"telemetry\{this.Lap.LapId}.json");
            }
        }

        #region S1
        
        public bool IsBestS1
        {
            get
            {
                return IsBest(i => i.S1Time);
            }
        }

        #endregion

        #region S2

        public bool IsBestS2
        {
            get
            {
                return IsBest(i => i.S2Time);
            }
        }

        #endregion

        #region S3

        public bool IsBestS3
        {
            get
            {
                return IsBest(i => i.S3Time);
            }
        }

        #endregion

        #region Lap

        public bool IsBestLap
        {
            get
            {
                return IsBest(i => i.LapTime);
            }
        }

        #endregion

        #region MinSpeed

        /// <summary>
        /// For speeds higher is better, so the max-based helper is used here. The lap with the
        /// largest minimum speed is best.
        /// </summary>
        public bool IsBestMinSpeed
        {
            get
            {
                return IsBestMax(i => i.MinSpeed);
            }
        }

        #endregion

        #region MaxSpeed

        public bool IsBestMaxSpeed
        {
            get
            {
                return IsBestMax(i => i.MaxSpeed);
            }
        }

        #endregion

        #region AvgSpeed

        public bool IsBestAvgSpeed
        {
            get
            {
                return IsBestMax(i => i.AvgSpeed);
            }
        }

        #endregion

        #region EndPosition

        /// <summary>
        /// A lower position number is better, so the lap with the smallest end position is flagged.
        /// </summary>
        public bool IsBestEndPosition
        {
            get
            {
                return IsBestMin(i => i.EndPosition);
            }
        }

        #endregion

        #region S1

        public bool IsWorstS1
        {
            get
            {
                return IsWorst(i => i.S1Time);
            }
        }

        #endregion

        #region S2

        public bool IsWorstS2
        {
            get
            {
                return IsWorst(i => i.S2Time);
            }
        }

        #endregion

        #region S3

        public bool IsWorstS3
        {
            get
            {
                return IsWorst(i => i.S3Time);
            }
        }

        #endregion

        #region Lap

        public bool IsWorstLap
        {
            get
            {
                return IsWorst(i => i.LapTime);
            }
        }

        #endregion

        #region MinSpeed

        /// <summary>
        /// The worst minimum speed is the lowest one in the list.
        /// </summary>
        public bool IsWorstMinSpeed
        {
            get
            {
                return IsWorstMax(i => i.MinSpeed);
            }
        }

        #endregion

        #region MaxSpeed

        public bool IsWorstMaxSpeed
        {
            get
            {
                return IsWorstMax(i => i.MaxSpeed);
            }
        }

        #endregion

        #region AvgSpeed

        public bool IsWorstAvgSpeed
        {
            get
            {
                return IsWorstMax(i => i.AvgSpeed);
            }
        }

        #endregion

        #region EndPosition

        /// <summary>
        /// The worst end position is the largest position number in the list.
        /// </summary>
        public bool IsWorstEndPosition
        {
            get
            {
                return IsWorstMin(i => i.EndPosition);
            }
        }

        #endregion

        /// <summary>
        /// For times the worst is the slowest, meaning the lap's value is at least the maximum of
        /// all non-null values. Lap is expected to be one of Laps. The filtered sequence then holds
        /// at least Lap, whereas an empty sequence would make Max throw InvalidOperationException.
        /// </summary>
        private bool IsWorst(System.Func<DataRecordBase, System.TimeSpan?> accessor)
        {
            if (accessor(Lap) is not null)
            {
                return accessor(Lap) >= Laps.Where(i => accessor(i) is not null).Max(i => accessor(i).Value);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This helper is for values where smaller is better. Worst is the largest value, as with
        /// end positions.
        /// </summary>
        private bool IsWorstMin(System.Func<DataRecordBase, double?> accessor)
        {
            if (accessor(Lap) is not null)
            {
                return accessor(Lap) >= Laps.Where(i => accessor(i) is not null).Max(i => accessor(i).Value);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This helper is for values where larger is better. Worst is the smallest value, as with
        /// the speeds.
        /// </summary>
        private bool IsWorstMax(System.Func<DataRecordBase, double?> accessor)
        {
            if (accessor(Lap) is not null)
            {
                return accessor(Lap) <= Laps.Where(i => accessor(i) is not null).Min(i => accessor(i).Value);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Best time is the fastest. Example with S1 values of 30.1, 29.8 and null: the null lap is
        /// skipped and the minimum is 29.8. Only the 29.8 lap returns true, and the null lap
        /// returns false before any comparison.
        /// </summary>
        private bool IsBest(System.Func<DataRecordBase, System.TimeSpan?> accessor)
        {
            if (accessor(Lap) is not null)
            {
                return accessor(Lap) <= Laps.Where(i => accessor(i) is not null).Min(i => accessor(i).Value);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This helper is for values where smaller is better. Best is the smallest value, so
        /// positions 3, 1 and 1 flag both laps at position 1.
        /// </summary>
        private bool IsBestMin(System.Func<DataRecordBase, double?> accessor)
        {
            if (accessor(Lap) is not null)
            {
                return accessor(Lap) <= Laps.Where(i => accessor(i) is not null).Min(i => accessor(i).Value);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This helper is for values where larger is better. Best is the largest value, so average
        /// speeds of 150 and 152 flag only the 152 lap.
        /// </summary>
        private bool IsBestMax(System.Func<DataRecordBase, double?> accessor)
        {
            if (accessor(Lap) is not null)
            {
                return accessor(Lap) >= Laps.Where(i => accessor(i) is not null).Max(i => accessor(i).Value);
            }
            else
            {
                return false;
            }
        }



        #endregion

        #region Constructors
        /// <summary>
        /// The list is kept by reference and not copied, so later changes to it change every flag.
        /// </summary>
        public LapWrapper(List<DataRecordBase> laps, DataRecordBase lap)
        {
            Laps = laps;
            Lap = lap;
        }

        #endregion

        #region Other members

        public List<DataRecordBase> Laps { get; }
        public DataRecordBase Lap { get; }

        #endregion
    }
}
