/*
 * Records a stream of values. SetValue stores the latest value, appends it to a plot history
 * trimmed to its newest 50 points, and updates two absolute peaks: one over that window and one
 * over all calls.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using OxyPlot;
using SimHub.Plugins.DataPlugins.ShakeItV3.Utilities;

using PropertyChanged;

namespace SimHub.Plugins.OutputPlugins.BeltTensionner
{
    [AddINotifyPropertyChangedInterface]
    public class ValueStore : INotifyPropertyChanged
    {
        [JsonIgnore]
        public BulkObservableCollection<DataPoint> OutputHistory { get; }
            = new BulkObservableCollection<DataPoint>();

        public double Peak { get; private set; }

        public double SlidingPeak { get; private set; }

        public double Value { get; private set; }

        public event PropertyChangedEventHandler? PropertyChanged;

        public void SetValue(double value)
        {
            Value = value;

            OutputHistory.DoBulk(() =>
            {
                // Each point's X is 10 more than the last point's X, so the first point lands at X
                // = 0.
                var startY = OutputHistory.Count > 0 ? OutputHistory.LastOrDefault().X : -10;
                OutputHistory.Add(new DataPoint(startY + 10, value));

                while (OutputHistory.Count > 50)
                {
                    OutputHistory.RemoveAt(0);
                }
            });

            // The maximum of |Y| over the at most 50 kept points, so a value of -3 counts as 3.
            SlidingPeak = OutputHistory.Max(i => Math.Abs(i.Y));
            Peak = Math.Max(Peak, Math.Abs(value));
        }
    }
}
