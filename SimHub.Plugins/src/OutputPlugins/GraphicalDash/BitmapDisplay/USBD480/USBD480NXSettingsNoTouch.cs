/*
 * USBD480NX settings identical to the base, except that touch is reported unsupported.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480
{
    public class USBD480NXSettingsNoTouch : USBD480NXSettings
    {
        public override bool SupportsTouch => false;
    }
}
