/*
 * Persisted settings for timespan behaviors, with change notification added by the attribute. The
 * ShouldSerialize methods follow the Json.NET convention. SectorIndex and
 * IncludePreviousSectorTime are written only when they differ from their defaults of 1 and true.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TimespanText
{
    [AddINotifyPropertyChangedInterface]
    public class TimespanBehaviorBehaviorSettings : INotifyPropertyChanged, Dashstudio.Behaviors.Core.Interfaces.ISettingsBase
    {
        public bool AlwaysAppendSign { get; set; } = false;
        /// <summary>
        /// Seconds decimals are offered only for the ShortTime and Seconds formats.
        /// </summary>
        public bool AllowSecondsDecimals =>  TimeFormat == TimeFormat.ShortTime || TimeFormat == TimeFormat.Seconds;
        public int SecondsDecimals { get; set; } = 2;
        public bool ForceMinutes { get; set; } = true;
        public TimeFormat TimeFormat { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        [JsonIgnore]
        public DashControlBehaviorBase LinkedBehavior { get; set; }

        public int SectorIndex { get; set; } = 1;

        /// <summary>
        /// For example, SectorIndex 1 is omitted from the JSON, while 2 is written.
        /// </summary>
        public bool ShouldSerializeSectorIndex()
        {
            return SectorIndex != 1;
        }

        /// <summary>
        /// LinkedBehavior must be a TimespanBehavior before this is read, or the call throws.
        /// </summary>
        public bool IsSectorBehavior => (LinkedBehavior as TimespanBehavior).IsSectorBehavior();

        public bool IncludePreviousSectorTime { get; set; } = true;

        /// <summary>
        /// Only false is written, since true is the default.
        /// </summary>
        public bool ShouldSerializeIncludePreviousSectorTime()
        {
            return !IncludePreviousSectorTime;
        }
    }
}
