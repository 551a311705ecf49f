using System;

namespace SimHub.BitmapDisplay.Core
{
    /// <summary>
    /// Asks a display service to send the frame that the host has put in the shared memory named MMFName.
    /// </summary>
    [Serializable]
    public class DrawRequest
    {
        public string MMFName { get; set; }

        public bool FlipDisplay { get; set; }

        public bool ShowDirtyRects { get; set; }
    }
}
