using System;
using SerialDash;

namespace SimHub.Plugins
{
    public partial class PluginManager
    {
        /// <summary>
        /// Raised with each debug message that an Arduino device sends.
        /// </summary>
        public event Action<DeviceDetails, string> ArduinoMessageArrived;

        public void RaiseArduinoMessage(DeviceDetails details, string message)
        {
            ArduinoMessageArrived?.Invoke(details, message);
        }
    }
}
