/*
 * USBD480 settings with an LED file but touch reported unsupported.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480
{
    public class USBD480SettingsNoTouch : USBD480Settings
    {
        public USBD480SettingsNoTouch(string ledFileName) : base(ledFileName)
        {
        }

        public override bool SupportsTouch =>  false;
    }
}
