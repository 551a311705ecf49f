/*
 * Settings for the Alpha LM wheel display. It has no hardware LEDs (count 0) and a fixed target
 * product id, and its manager runs in-process rather than in an external process.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.Simagic
{
    public class SimagicAlphaLmLCDSettings : SimagicLCDSettings
    {
        public SimagicAlphaLmLCDSettings() : base(null, 0) { }
        /// <summary>
        /// These overrides are marked JsonIgnore, so they are never saved or loaded.
        /// </summary>
        [JsonIgnore]
        public override bool HasHardwareLEDs => false;
        [JsonIgnore]
        public override int TargetProductId => 0x080C;
        public override BitmapDisplayBase CreateManagerInstance()
        {
            return new RemoteSimagicAlphaLmLCDManager(this) { UseExternalProcess = false };
        }
    }
}
