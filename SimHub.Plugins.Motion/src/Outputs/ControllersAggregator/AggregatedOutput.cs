using System;
using System.ComponentModel;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Outputs.ControllersAggregator
{
    /// <summary>
    /// One controller of the aggregator: the output, whether it is enabled, and the worker that
    /// feeds it while motion runs.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AggregatedOutput : INotifyPropertyChanged
    {
        private bool isEnabled;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler OnIsEnabledChanged;

        [JsonProperty]
        public IMotionOutput Output { get; set; }

        [JsonProperty]
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
                OnIsEnabledChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [JsonIgnore]
        public OutputWorker Worker { get; set; }
    }
}
