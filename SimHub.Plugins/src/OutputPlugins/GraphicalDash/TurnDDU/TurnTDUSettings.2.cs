/*
 * Settings for a TurnTDU bitmap display, whose RemoteTurnTDUManager is created with
 * UseExternalProcess set. The overrides force rendering, apply brightness virtually, report
 * hardware LEDs and allow attachment to a specific id. They report no touch support and no driver
 * requirement.
 */
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.TurnTDU;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.TurnDDU
{
    public class TurnTDUSettings : BitmapDisplaySettings<TurnTDUSettings>
    {
        [JsonIgnore]
        public override bool ForceRender { get; } = true;

        [JsonIgnore]
        public override bool UseVirtualBrightness { get; } = true;

        public TurnTDUSettings()
        {
            // Sets the LED count to 20. HardwareLEDsConfigurable below stays false.
            HardwareLEDs = 20;            
        }

        /// <summary>
        /// A getter-only auto-property with no initializer, so it is always false.
        /// </summary>
        public override bool HardwareLEDsConfigurable { get; }

        public override bool CanAttachToASpecificId
        {
            get { return true; }
        }

        [JsonIgnore]
        public override bool RequireDriver { get { return false; } }

        [JsonIgnore]
        public override bool SupportsTouch { get { return false; } }

        public override bool HasHardwareLEDs
        {
            get { return true; }
        }

        public override BitmapDisplayBase CreateManagerInstance()
        {
            return new RemoteTurnTDUManager(this) { UseExternalProcess = true};
        }
    }
}
