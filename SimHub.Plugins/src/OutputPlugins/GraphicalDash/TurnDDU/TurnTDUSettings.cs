/*
 * Holds settings for a TurnTDU bitmap display with 20 hardware LEDs, forced rendering and virtual
 * brightness. Its RemoteTurnTDUManager is created with UseExternalProcess set to true, unlike the
 * MMF displays.
 */
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.TurnTDU;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.TurnDDU
{
    public class TurnTDUSettings : BitmapDisplaySettings<TurnTDUSettings>
    {
        [JsonIgnore]
        public override bool ForceRender
        {
            get;
        } = true;

        [JsonIgnore]
        public override bool UseVirtualBrightness
        {
            get;
        } = true;

        public TurnTDUSettings() => HardwareLEDs = 20;

        /// <summary>
        /// With no setter and no initializer this always returns false, so the 20 LEDs set in the
        /// constructor are not configurable.
        /// </summary>
        public override bool HardwareLEDsConfigurable
        {
            get;
        }

        public override bool CanAttachToASpecificId => true;

        [JsonIgnore]
        public override bool RequireDriver => false;

        [JsonIgnore]
        public override bool SupportsTouch => false;

        public override bool HasHardwareLEDs => true;

        /// <summary>
        /// The manager receives this settings object.
        /// </summary>
        public override BitmapDisplayBase CreateManagerInstance() => new RemoteTurnTDUManager(this)
        {
            UseExternalProcess = true
        };
    }
}
