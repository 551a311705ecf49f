/*
 * Settings for the KTM X-Bow GT2 wheel display. It has an LED count of 0 and HasHardwareLEDs set
 * to false, a fixed target product id, and an in-process manager.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.Simagic
{
    public class SimagicKtmXbowGT2LCDSettings : SimagicLCDSettings
    {
        public SimagicKtmXbowGT2LCDSettings() : base(null, 0) { }
        /// <summary>
        /// Being JsonIgnore, these values always come from code and never from a saved file.
        /// </summary>
        [JsonIgnore]
        public override bool HasHardwareLEDs => false;
        [JsonIgnore]
        public override int TargetProductId => 0x080B;
        public override BitmapDisplayBase CreateManagerInstance()
        {
            return new RemoteSimagicKtmXbowGT2LCDManager(this) { UseExternalProcess = false };
        }
    }
}
