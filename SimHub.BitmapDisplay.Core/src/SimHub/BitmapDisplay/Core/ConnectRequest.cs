using System;
using System.Collections.Generic;

namespace SimHub.BitmapDisplay.Core
{
    /// <summary>
    /// What the host asks a display service to connect to; crosses the pipe, so it is serializable.
    /// </summary>
    [Serializable]
    public class ConnectRequest
    {
        /// <summary>
        /// The screen to open; null takes the first one found.
        /// </summary>
        public string screenId { get; set; }

        /// <summary>
        /// Per-device options (pid, vid, LEDsCount, ...).
        /// </summary>
        public Dictionary<string, object> ExtraParamameters { get; set; } = new Dictionary<string, object>();

        public string HardwareFamilyId { get; set; }

        public string targetMatchingID { get; set; }

        public bool EnableTouch { get; set; }
    }
}
