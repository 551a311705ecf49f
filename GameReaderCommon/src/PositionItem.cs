using System;
using System.Linq;
using Newtonsoft.Json;

namespace GameReaderCommon
{
    public class PositionItem : ICloneable
    {
        /// <summary>
        ///   The key to this record, generally an incremental timespan
        /// </summary>
        public TimeSpan Key;

        /// <summary>
        ///   3d coordinates
        /// </summary>
        public double[] Value;

        /// <summary>
        /// The sector number of this point, returned by GetSectorId.
        /// </summary>
        public int CurrentSector;

        /// <summary>
        ///   True if we came from SimplifyCoordinates
        /// </summary>
        [JsonProperty("g")]
        public bool Generated { get; set; }

        /// <summary>
        /// Json.NET calls this by convention, so "g" is written only when Generated is true.
        /// </summary>
        public bool ShouldSerializeGenerated()
        {
            return Generated;
        }

        /// <summary>
        /// The percent of the track this is coded as
        /// </summary>
        [JsonProperty("p")]
        public double TrackPositionPercent;


        public object Clone()
        {
            // Generated is not copied, so a clone always reports false.
            return new PositionItem { Key = Key, Value = Value?.ToArray(), CurrentSector = CurrentSector,TrackPositionPercent = TrackPositionPercent };
        }
    }
}
