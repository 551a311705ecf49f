// Written for the device registry: the LED manager of the devices that speak the standard ("SIMHUB_1.0") serial LED
// protocol; no file declared it. Built over LanleLio's OEMProtocolDriver from the registry's entries, which give each
// device's LED count and, for the branded ones, its USB ids (LedModuleSettings VID/PID).
using System;
using LanleLio;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class OEMManager : LedsGenericManager<OEMProtocolDriver>
    {
        /// <summary>
        /// Found on the serial port with the settings' ids (LEDs, then buttons, unreordered); the generic
        /// "Standard Led device" entries give no ids, so none is opened for them.
        /// </summary>
        public override OEMProtocolDriver GetDriver()
        {
            var settings = LedModuleSettings;
            if (settings?.VID == null || settings.PID == null)
                return null;
            return (OEMProtocolDriver)OEMProtocolDriver.GetDevice(Math.Max(0, settings.Ledcount), Math.Max(0, settings.ButtonsCount), null, null,
                new SerialPortRequest(settings.VID.Value, settings.PID.Value));
        }
    }
}
