using System;
using System.Collections.Generic;

namespace SimHub.BitmapDisplay.Core
{
    /// <summary>
    /// A display service's answer to ConnectRequest; crosses the pipe, so it is serializable.
    /// </summary>
    [Serializable]
    public class ConnectionResult
    {
        public bool Connected { get; set; }

        public string DisplayId { get; set; }

        public int DisplayWidth { get; set; }

        public int DisplayHeight { get; set; }

        public string ModelName { get; set; }

        public string ExtraInfos { get; set; }

        public int AvailableLedCount { get; set; }

        /// <summary>
        /// Every screen id seen while connecting, connected or not.
        /// </summary>
        public List<string> DiscoveredIds { get; set; } = new List<string>();
    }
}
