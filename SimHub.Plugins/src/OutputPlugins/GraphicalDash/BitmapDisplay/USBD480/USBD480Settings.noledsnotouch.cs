/*
 * The no-LED USBD480 variant with touch also reported unsupported.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480
{
    public class USBD480SettingsNoLedsNoTouch : USBD480SettingsNoLeds
    {
        public override bool SupportsTouch => false;
    }
}
