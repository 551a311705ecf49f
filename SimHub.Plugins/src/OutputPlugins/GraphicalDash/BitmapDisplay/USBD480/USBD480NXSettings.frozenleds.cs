/*
 * Two USBD480NX settings variants whose LED count is fixed by the caller at construction and
 * cannot be configured by the user. The second variant also reports touch as unsupported.
 */
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.TSS;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480
{
    public class FrozenLEDsUSBD480NXSettings : USBD480NXSettings
    {
        public FrozenLEDsUSBD480NXSettings(int hardwareLEds) : base()
        {
            // Assigned after the base constructor, overriding any base default.
            HardwareLEDs = hardwareLEds;
        }

        public override bool HardwareLEDsConfigurable => false;

        public override bool HasHardwareLEDs => true;
    }

    public class FrozenLEDsUSBD480NXSettingsNoTouch : FrozenLEDsUSBD480NXSettings
    {
        public FrozenLEDsUSBD480NXSettingsNoTouch(int hardwareLEds) : base(hardwareLEds)
        {
        }

        public override bool SupportsTouch => false;
    }
}
