/*
 * A USBD480NX settings variant that reports hardware LEDs present and starts with 120 of them.
 */
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.TSS;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480
{
    public class LedsUSBD480NXSettings : USBD480NXSettings
    {
        public LedsUSBD480NXSettings():base()
        {
            // Only the starting value. Configurability is not overridden here, so it follows the
            // base.
            HardwareLEDs = 120;
        }

        public override bool HasHardwareLEDs => true;
    }
}
