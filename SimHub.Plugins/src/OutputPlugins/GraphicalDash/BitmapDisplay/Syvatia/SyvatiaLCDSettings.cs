/*
 * Settings for Syvatia screens that store USB vendor and product IDs with change notification and
 * create a RemoteSyvatiaLCDManager. Capability flags are computed properties marked JsonIgnore, so
 * they are not serialized.
 */
using Newtonsoft.Json;
using SimHub.BitmapDisplay.Syvatia;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.Simagic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.Syvatia;

/// <summary>
/// Settings for Syvatia screens: no touch, and the manager runs in an external process.
/// </summary>
public class SyvatiaLCDSettings :  BitmapDisplaySettings<SyvatiaLCDSettings>
{
    [JsonIgnore]
    public override int MaximumSupportedFramerate { get; } = 60;

    int productId = 0x1005;
    int vendorId = 0xC873;
    
    /// <summary>
    /// The file name goes to the base; it is null by default.
    /// </summary>
    public SyvatiaLCDSettings(string fn = null) : base(fn)
    {
    }

    /// <summary>
    /// Settings made by a device definition: its touch choice and the LED count passed through the screen.
    /// </summary>
    public SyvatiaLCDSettings(bool enableTouch, int hardwareLeds) : base(null)
    {
        // Both values are set after the base constructor has run with no file name.
        EnableTouch = enableTouch;
        HardwareLEDs = hardwareLeds;
    }

    [JsonIgnore]
    public override bool RequireDriver => true;

    [JsonIgnore]
    public override bool CanAttachToASpecificId => true;

    [JsonIgnore]
    public override bool CanDoPartialDraws => false;

    [JsonIgnore]
    public override bool SupportsTouch => false;

    [JsonIgnore]
    public override bool UseVirtualBrightness => true;

    public override BitmapDisplayBase CreateManagerInstance()
    {
        // UseExternalProcess is set through an initializer on the new manager before it is
        // returned.
        return new RemoteSyvatiaLCDManager(this) {UseExternalProcess = true};
    }

    public int ProductId
    {
        get { return productId; }
        internal set
        {
            // An equal value returns early, so listeners get a notice only when the ID actually
            // changes.
            if (productId == value)
                return;

            productId = value;
            TriggerPropertyChanged(nameof(ProductId));
        }
    }

    public int VendorId
    {
        get { return vendorId; }
        // Only code in the same assembly can set the vendor ID; an unchanged value raises no
        // notice.
        internal set
        {
            if (vendorId == value)
                return;

            vendorId = value;
            TriggerPropertyChanged(nameof(VendorId));
        }
    }
}
