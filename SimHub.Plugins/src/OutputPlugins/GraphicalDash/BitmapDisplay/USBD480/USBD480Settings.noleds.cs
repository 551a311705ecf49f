/*
 * USBD480 settings with no LED file name and LEDs reported unsupported.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480
{
    public class USBD480SettingsNoLeds : USBD480Settings
    {
        public USBD480SettingsNoLeds()
            : base(null)
        {
        }

        public override bool IsLedsSupported => false;

    }
}
