/*
 * Describes a USB screen that is never detected automatically and ignores the LED pass-through
 * count. Create picks a touch or no-touch NoLeds settings type from DisableTouch and carries over
 * the rotation and lock flag. GetScreenDetection returns one of two fixed requests.
 */
using Newtonsoft.Json.Converters;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens
{
    public class USBD480Screen : USBScreenDescriptorBase
    {
        [Newtonsoft.Json.JsonIgnore]
        public override ScreenModel ScreenModel => ScreenModel.USBD480;

        internal override CompositableDeviceInstance Create(int screenLedsPassThrough)
        {
            // The orientation lock goes to IsFixedOrientationLegacy here, and ForceDefaults is not
            // set, unlike the other screens.
            if (!DisableTouch)
                return new BitmapDisplayDevice<USBD480SettingsNoLeds>(new USBD480SettingsNoLeds
                {
                    ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation) DefaultScreenRotation,
                    IsFixedOrientationLegacy = LockRotation,
                });

            return new BitmapDisplayDevice<USBD480SettingsNoLedsNoTouch>(
                new USBD480SettingsNoLedsNoTouch
                {
                    ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation) DefaultScreenRotation,
                    IsFixedOrientationLegacy = LockRotation,
                }
            );
        }

        public override bool CanBeDetectedAutomatically() => false;

        public override ScreenUSBRequest GetScreenDetection(bool standalone)
        {
            // standalone is ignored; only TiedWithUSBHub chooses between the hub and no-hub
            // requests.
            return TiedWithUSBHub
                ? ScreenUSBRequest.USBD480ScreenWithParentHub
                : ScreenUSBRequest.USBD480ScreenNoParentHub;
        }

        public override bool CanHaveMultipleInstances() => true;
    }
}
