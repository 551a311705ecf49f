using System;

namespace TaltaZa.Serial
{
    /// <summary>
    /// Holds the callback SerialPortDescriptionHelper registers to hear of a serial port created
    /// internally (it drops its cached port names). No code in the repo creates such a port, so
    /// nothing invokes it yet.
    /// </summary>
    public static class ModesHelper
    {
        private static EventHandler portInternalCreator;

        public static void SetPortInternalCreator(EventHandler creator)
        {
            portInternalCreator = creator;
        }
    }
}
