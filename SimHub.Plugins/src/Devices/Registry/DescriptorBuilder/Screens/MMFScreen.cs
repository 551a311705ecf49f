/*
 * Screen kind that creates a BitmapDisplayDevice with GenericMMFSettingsV3. It is never detected
 * automatically or through a USB request, it allows several instances, and it reports LED
 * pass-through.
 */
namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens
{
    using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
    using SimHub.Plugins.OutputPlugins.GraphicalDash.MMF;

    public class MMFScreen : USBScreenDescriptorBase
    {
        public override bool CanBeDetectedAutomatically()
        {
            return false;
        }

        [Newtonsoft.Json.JsonIgnore]
        public override bool HasLedsPassThrough => true;

        [Newtonsoft.Json.JsonIgnore]
        public override ScreenModel ScreenModel => ScreenModel.MMF;

        internal override CompositableDeviceInstance Create(int screenLedsPassThrough)
        {
            // The settings get DisableTouch inverted, the descriptor's unique id as text, and the
            // pass-through count. Rotation comes from DefaultScreenRotation, cast to
            // ScreenRotation, and LockRotation sets the fixed orientation.
            return new BitmapDisplayDevice<GenericMMFSettingsV3>(new GenericMMFSettingsV3(!DisableTouch, Descriptor.DescriptorUniqueId.ToString(), screenLedsPassThrough)
            {
                ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation,
                IsFixedOrientation = LockRotation,
                ForceDefaults = true,
            }
            );
        }

        /// <summary>
        /// This is the same text as the id passed to the settings in Create.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string IndexMMFName => Descriptor.DescriptorUniqueId.ToString();

        public override ScreenUSBRequest GetScreenDetection(bool standalone)
        {
            return null;
        }

        public override bool CanHaveMultipleInstances()
        {
            return true;
        }
    }
}
