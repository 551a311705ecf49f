/*
 * Lap-group time element that ignores the status data it is given. It shows the all-time best lap
 * published as a plugin property by the persistent tracker.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using GameReaderCommon;
using System;
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class PersonalBestLapTime : TimeTextBase
    {
        public override TimeSpan GetTime(StatusDataBase newdata)
        {
            var personalBestValue = PluginManager.Instance.GetPropertyValue(@"PersistantTrackerPlugin.AllTimeBest");
            // Any value that is not a boxed TimeSpan, null included, becomes TimeSpan.Zero.
            return personalBestValue is TimeSpan value ? value : TimeSpan.Zero;
        }

        [Browsable(false)]
        public override string ComponentTypeName => "Personal Best Lap Time";

        [Browsable(false), Newtonsoft.Json.JsonIgnore]
        public override string Category
        {
            get => "Lap";
        }
    }
}
