/*
 * Settings for a bitmap LCD display that always needs a driver, has a frame rate cap of 30, draws
 * whole frames only and has no touch input. Its manager runs in an external process, and the
 * product and vendor ids it exposes can be changed only from inside this assembly, each change
 * raising a property notification.
 */
using ArduinoDriver.SerialDevice;
using PropertyChanged;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.DALRATRA;
using System.Net.Http;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class AlnoNorLCDSettings : BitmapDisplaySettings<AlnoNorLCDSettings>
    {
        /// <summary>
        /// JsonIgnore keeps the fixed capabilities in this class out of the saved settings.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore] public override int MaximumSupportedFramerate { get; } = 30;

        /// <summary>
        /// Default ids used until an internal caller assigns others through ProductId and VendorId.
        /// </summary>
        int productId = 0x1005;
        int vendorId =  0xC873;

        public AlnoNorLCDSettings(string fn = null) : base(fn)
        {
            // The display renders with a pixel ratio other than 1, so the renderer passes a ratio
            // to the page when loading a dashboard.
            RenderPixelRatio = 1.06D;
        }

        [Newtonsoft.Json.JsonIgnore] public override bool RequireDriver { get { return true; } }

        [Newtonsoft.Json.JsonIgnore] public override bool CanAttachToASpecificId { get { return true; } }

        [Newtonsoft.Json.JsonIgnore] public override bool CanDoPartialDraws { get { return false; } }

        [Newtonsoft.Json.JsonIgnore] public override bool SupportsTouch { get { return false; } }

        public override BitmapDisplayBase CreateManagerInstance()
        {
            return new RemoteAlnoNorLCDManager(this) { UseExternalProcess = true };
        }

        public int ProductId { get => productId; internal set =>this.RaiseAndSetIfChanged(ref productId, value, CachedPropertiesNames.Instance.ProductId); }
        public int VendorId { get => vendorId;  internal  set => this.RaiseAndSetIfChanged(ref vendorId, value, CachedPropertiesNames.Instance.VendorId); }
    }
}
