/*
 * Holds per-game calibration thresholds and preloaded calibration data, loaded from three JSON
 * files under ShakeIt\ShakeItPrecalibration and written back split by GameCodes prefix. FromFile
 * merges the base, custom and external files into one Games list, and Get resolves a game code
 * against that list by wildcard pattern, caching the result per code and creating and saving a new
 * entry when nothing matches. CalibratedFeedbackData bundles feedback data with its calibration
 * provider and capabilities. CalibrationData accumulates a sum, a count and a value histogram, and
 * memoizes its average and percentiles in string-keyed dictionaries.
 */
using GameReaderCommon.Feedback;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Calibration
{
    public class GameCalibration
    {
        /// <summary>
        /// One or more patterns separated by ';'; a leading Custom_ or External_ decides which file
        /// Save writes the entry to.
        /// </summary>
        [JsonProperty(Order = 1)]
        public string GameCodes { get; set; }

        /// <summary>
        /// When a JSON entry omits these bounds, or Get creates an entry, they keep the defaults
        /// 0.02, 0.2 and 0.1.
        /// </summary>
        public double WheelSpeedDeltaLowbound { get; set; } = 0.02;

        public double WheelSpeedDeltaHighbound { get; set; } = 0.2;

        public double WheelSpeedDeltaLowLockbound { get; set; } = 0.1;

        /// <summary>
        /// A public field, written after GameCodes because of its Order value.
        /// </summary>
        [JsonProperty(Order = 2)]
        public Dictionary<string, PreloadedCalibrationData> PrecalibrationData = new Dictionary<string, PreloadedCalibrationData>();
    }

    public class GamesCalibration
    {
        public GameCalibration Get(string gameCode)
        {
            // Only the first lookup of a given code string scans Games; later calls return the
            // cached entry even if Games has changed since. Cache keys are exact strings, so codes
            // differing only in case are scanned separately.
            return cache.GetOrAdd(gameCode, () =>
            {
                foreach (var item in Games)
                {
                    var games = item.GameCodes.Split(';');
                    foreach (var c in games)
                    {
                        // VB Like matching on lowercased text, so "game*" matches "Game2": both
                        // sides become "game2" and "*" covers "2". Entries are tried in list order
                        // and the first match wins.
                        if (LikeOperator.LikeString(gameCode.ToLower(), c.ToLower(), CompareMethod.Text))
                        {
                            return item;
                        }
                    }
                }

                // With no match, the code itself becomes the pattern, and the new entry is
                // persisted immediately through Save.
                var result = new GameCalibration { GameCodes = gameCode };
                Games.Add(result);
                Save();
                return result;
            });
        }

        public static GamesCalibration FromFile()
        {
            // A null result from FromJsonFile is replaced by an empty set, so the merge below
            // continues with the other files.
            var refBaseData = "ShakeIt\\ShakeItPrecalibration\\GameData.json".FromJsonFile<GamesCalibration>() ?? new GamesCalibration();
            var refCustomData = "ShakeIt\\ShakeItPrecalibration\\GameData_Custom.json".FromJsonFile<GamesCalibration>() ?? new GamesCalibration();
            var refExternalData = "ShakeIt\\ShakeItPrecalibration\\GameData_External.json".FromJsonFile<GamesCalibration>() ?? new GamesCalibration();
            // Base entries come first, then custom, then external, so base patterns take
            // precedence in Get when patterns overlap.
            refBaseData.Games.AddRange(refCustomData.Games);
            refBaseData.Games.AddRange(refExternalData.Games);
            return refBaseData;
        }


        public void Save()
        {
            // Each output file starts from its own JsonCloneSimple result. Entries prefixed
            // Custom_ go to the custom file, those prefixed External_ go to the external file, and
            // all others go to the base file.
            var refBaseData   = this.JsonCloneSimple();
            refBaseData.Games.RemoveAll(i => i.GameCodes.StartsWith("Custom_") || i.GameCodes.StartsWith("External_"));
            var refCustomData  = this.JsonCloneSimple();
            refCustomData.Games.RemoveAll(i => !i.GameCodes.StartsWith("Custom_"  ));
            var refExternalData = this.JsonCloneSimple();
            refExternalData.Games.RemoveAll(i => !i.GameCodes.StartsWith("External_"));
            refBaseData   .ToJsonFile("ShakeIt\\ShakeItPrecalibration\\GameData.json"        );
            refCustomData  .ToJsonFile("ShakeIt\\ShakeItPrecalibration\\GameData_Custom.json" );
            refExternalData .ToJsonFile("ShakeIt\\ShakeItPrecalibration\\GameData_External.json");

        }
        

        public List<GameCalibration> Games { get; set; } = new List<GameCalibration>();
        /// <summary>
        /// Private, so Json.NET does not serialize it by default, and matches are recomputed after
        /// every load.
        /// </summary>
        Dictionary<string, GameCalibration> cache = new Dictionary<string, GameCalibration>();
    }

    public class CalibratedFeedbackData
    {
        public CalibratedFeedbackData(FeedbackData data, CalibrationDataProvider calibrationDataProvider, FeedbackCapabilities caps)
        {
            Data = data;
            CalibrationDataProvider = calibrationDataProvider;
            FeedbackCapabilities = caps;
        }

        public FeedbackData Data { get; set; }

        public CalibrationDataProvider CalibrationDataProvider { get; }

        public FeedbackCapabilities FeedbackCapabilities { get; }
    }

    public partial class CalibrationData : ICalibrationData
    {
        public double Max = 0;

        public bool IsPreset() => false;
        public ICalibrationData GetUnderlyingAutocalibration()
        {
            return this;
        }

        public double Sum { get; set; }
        public int Count { get; set; }
        public double? GetAverage()
        {
            return GetAverageInternal();
        }

        public Dictionary<string, double?> Percentiles { get; } = new Dictionary<string, double?>();

        public Dictionary<string, double?> Average { get; } = new Dictionary<string, double?>();

        /// <summary>
        /// 7000 samples mark the calibration as ready. Completion is Count / 7000 * 100, so 3500
        /// samples give 50, and it keeps rising past 100 above 7000.
        /// </summary>
        public bool IsReady =>
            Count >= 7000;
        public double Completion =>
            Count / 7000d * 100d;

        private double? GetPercentileInternal(double percentile, bool includeZero)
        {
            // The cache key joins the flag and the percentile, for example "False,95", so each
            // combination is computed once.
            return Percentiles.GetOrAdd(includeZero + "," + percentile, () => this.GetPercentileValue(percentile, includeZero: includeZero));
        }

        private double? GetAverageInternal()
        {
            if (Count == 0) return null;
            // Null when no samples exist. Otherwise Sum / Count is stored under "Average" and
            // returned unchanged until that dictionary is cleared.
            return Average.GetOrAdd("Average", () => Sum / Count);
        }

        [JsonIgnore]
        public double CalibrationPointsAdded { get; set; } = 1;

        public Dictionary<double, int> Values { get; } = new Dictionary<double, int>();


        /// <summary>
        /// Adds up counts until the running total reaches index, then returns the key at the
        /// position reached, or the last key if the walk ran off the end. With [(1,3),(2,2)] and
        /// index 4, the sum goes 3 then 5, pos ends at 2, and the result is 2. Index 0 returns the
        /// first key. Items must not be empty.
        /// </summary>
        double GetSequence(int index, List<KeyValuePair<double, int>> items)
        {
            var sum = 0;
            var pos = 0;
            while (index > sum)
            {
                sum += items[pos].Value;
                pos++;
            }

            if (items.Count <= pos)
                return items.Last().Key;
            return items[pos].Key;
        }
    }
}
