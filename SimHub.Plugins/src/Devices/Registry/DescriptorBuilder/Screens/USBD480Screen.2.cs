/*
 * Describes the plain USBD480 screen, which has no LED pass-through and cannot be detected
 * automatically. Detection relies on one of two fixed USB requests, chosen by the hub setting.
 */
using Newtonsoft.Json;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens
{
    public class USBD480Screen : USBScreenDescriptorBase
    {
        [JsonIgnore]
        public override ScreenModel ScreenModel => ScreenModel.USBD480;

        /// <summary>
        /// The LED count is ignored: both branches build no-LED settings chosen by DisableTouch.
        /// The rotation lock goes to IsFixedOrientationLegacy, and no revision ids are set.
        /// </summary>
        internal override CompositableDeviceInstance Create(int screenLedsPassThrough)
        {
            if (!DisableTouch)
            {
                return new OutputPlugins.GraphicalDash.BitmapDisplay.BitmapDisplayDevice<OutputPlugins.GraphicalDash.BitmapDisplay.USBD480.USBD480SettingsNoLeds>(
                    new OutputPlugins.GraphicalDash.BitmapDisplay.USBD480.USBD480SettingsNoLeds
                    {
                        ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation,
                        IsFixedOrientationLegacy = LockRotation
                    });
            }
            return new OutputPlugins.GraphicalDash.BitmapDisplay.BitmapDisplayDevice<OutputPlugins.GraphicalDash.BitmapDisplay.USBD480.USBD480SettingsNoLedsNoTouch>(
                new OutputPlugins.GraphicalDash.BitmapDisplay.USBD480.USBD480SettingsNoLedsNoTouch
                {
                    ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation,
                    IsFixedOrientationLegacy = LockRotation
                });
        }

        public override bool CanBeDetectedAutomatically()
        {
            return false;
        }

        public override ScreenUSBRequest GetScreenDetection(bool standalone)
        {   
            // The standalone argument is unused; only TiedWithUSBHub picks between the two
            // requests.
            if (!TiedWithUSBHub) return ScreenUSBRequest.USBD480ScreenNoParentHub;
            return ScreenUSBRequest.USBD480ScreenWithParentHub;
        }

        public override bool CanHaveMultipleInstances()
        {
            return true;
        }
    }
}
