/*
 * Settings for Simagic LCD screens, with a subclass for AirLink. Each creates its own manager: the
 * base settings create a RemoteSimagicLCDManager with UseExternalProcess on, and the AirLink
 * subclass creates a RemoteSimagicAirLinkLCDManager with it off. USB IDs are stored here and raise
 * change notifications, and most capability flags are excluded from JSON.
 */
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.DALRATRA;
using SimHub.Plugins.OutputPlugins.GraphicalDash.MMF;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.Simagic
{
    public class SimagicAirLinkLCDSettings : SimagicLCDSettings
    {
        public override BitmapDisplayBase CreateManagerInstance()
        {
            // Only the manager choice is overridden; every other value is inherited, including the
            // 21 hardware LEDs.
            return new RemoteSimagicAirLinkLCDManager(this) { UseExternalProcess = false};
        }
    }

    public class SimagicLCDSettings :  BitmapDisplaySettings<SimagicLCDSettings>
    {
        [JsonIgnore]
        public override int MaximumSupportedFramerate { get; } = 60;

        int productId = 0x1005;
        int vendorId = 0xC873;
        
        public SimagicLCDSettings(string fn = null) : base(fn)
        {
            // Defaults set at construction: dithering is turned off and hidden, and 21 hardware
            // LEDs are assumed.
            EnableDithering = false;
            ShowDithering = false;
            HardwareLEDs = 21;
        }


        [JsonIgnore]
        public override int LedsUpdateDivisor => 2;

        [JsonIgnore]
        public override bool HasHardwareLEDs => true;
        
        [JsonIgnore]
        public override bool RequireDriver => true;

        [JsonIgnore]
        public override bool CanAttachToASpecificId => true;

        [JsonIgnore]
        public override bool CanDoPartialDraws => false;

        [JsonIgnore]
        public override bool SupportsTouch => true;

        public override bool ForceRender => true;
        [JsonIgnore]
        public override bool UseVirtualBrightness => true;

        public override BitmapDisplayBase CreateManagerInstance()
        {
            return new RemoteSimagicLCDManager(this) {UseExternalProcess = true};
        }

        public int ProductId
        {
            get { return productId; }
            // Only code in the same assembly can change the ID.
            internal set
            {
                // Assigning the same value returns early, so no property-change notice is raised.
                if (productId == value)
                    return;

                productId = value;
                TriggerPropertyChanged(nameof(ProductId));
            }
        }

        public int VendorId
        {
            get { return vendorId; }
            internal set
            {
                // Same rule as ProductId: an unchanged value raises no notice.
                if (vendorId == value)
                    return;

                vendorId = value;
                TriggerPropertyChanged(nameof(VendorId));
            }
        }
    }
}
