/*
 * Holds settings for a TSS bitmap display that has no touch, needs no driver and can attach to a
 * specific device id. It creates a RemoteTSSManager bound to these settings.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.DALRATRA;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class TSSSettings : BitmapDisplaySettings<TSSSettings>
    {
        public TSSSettings() : base(null)
        {
        }

        [JsonIgnore]
	    public override bool SupportsTouch => false;

        [JsonIgnore]
        public override bool RequireDriver => false;

        [JsonIgnore]
        public override bool CanAttachToASpecificId => true;

        public override BitmapDisplayBase CreateManagerInstance()
        {
	        return new BitmapDisplay.TSS.RemoteTSSManager(this);
        }
    }
}
