using System;
using System.Linq;
using Newtonsoft.Json;
using PropertyChanged;
using TaltaZa.MonitorExtendedInfos;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// A monitor picked in the settings, kept as the snapshot the picker gave (saved with the settings), and
    /// found again among the attached monitors: same device, serial and location first, else the
    /// approximate match that survives a change of output.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class MonitorChoice
    {
        [JsonProperty]
        public Monitor Monitor { get; private set; }

        [JsonIgnore]
        public bool IsSet => Monitor != null;

        [JsonIgnore]
        public bool MonitorAvailable => FindAttached() != null;

        [JsonIgnore]
        public string Description => Monitor == null ? null : $"{Monitor.DisplayName} ({Monitor.Bounds.Width}x{Monitor.Bounds.Height})";

        public event EventHandler MonitorChanged;

        public bool IsValid() => MonitorAvailable;

        public void SetMonitor(Monitor monitor)
        {
            Monitor = monitor;
            MonitorChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Clear() => SetMonitor(null);

        private Monitor FindAttached()
        {
            if (Monitor == null)
                return null;
            var attached = MonitorHelper.AttachedMonitors;
            return attached.FirstOrDefault(m => m.IsSameMonitor(Monitor)) ?? attached.FirstOrDefault(m => m.IsSameMonitorApproximate(Monitor));
        }
    }
}
