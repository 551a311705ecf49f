/*
 * Settings for the AirLink display. It keeps 21 hardware LEDs, runs its manager in-process and
 * leaves the dedicated wheel display product ids out of enumeration.
 */
using LanleLio;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.Simagic
{
    public class SimagicAirLinkLCDSettings : SimagicLCDSettings
    {
        [JsonIgnore]
        public override IReadOnlyCollection<int> ExcludedProductIds => SimagicUsbIds.DedicatedWheelDisplayProductIds;

        public override BitmapDisplayBase CreateManagerInstance()
        {
            return new RemoteSimagicAirLinkLCDManager(this) { UseExternalProcess = false };
        }

        /// <summary>
        /// No file name is passed; 21 is the LED count given to the base.
        /// </summary>
        public SimagicAirLinkLCDSettings() : base(null, 21) { }
    }
}
