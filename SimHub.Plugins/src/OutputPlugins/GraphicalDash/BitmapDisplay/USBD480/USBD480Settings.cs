/*
 * Settings for plain USBD480 displays that support LEDs, are attachable to a specific id and need
 * a driver. They create a manager that runs in an external process.
 */
using Newtonsoft.Json;
using SimHub.BitmapDisplay.USBD480;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480
{
    public class USBD480Settings : BitmapDisplaySettings<USBD480Settings>
    {
        /// <summary>
        /// The LED file name is passed straight to the base settings.
        /// </summary>
        public USBD480Settings(string ledFileName) : base(ledFileName)
        {
        }

        [JsonIgnore]
        public override bool IsLedsSupported => true;

        [JsonIgnore]
        public override bool CanAttachToASpecificId => true;

        [JsonIgnore]
        public override bool RequireDriver => true;

        public override BitmapDisplayBase CreateManagerInstance()
        {
            // The manager is always run out of process.
            return new RemoteUSBD480Manager(this) { UseExternalProcess = true };
        }
    }
}
