// Written for the Nextion plugin: an LED driver that computes its LEDs only while its
// owner says it is in use (NextionPlugin: the screen is enabled and has LEDs).
using System;

namespace SimHub.Plugins.DataPlugins.RGBDriver
{
    public partial class RGBLedsDriver
    {
        private Func<bool> enabledCallback;

        public void SetEnabledCallback(Func<bool> callback)
        {
            enabledCallback = callback;
        }
    }
}
