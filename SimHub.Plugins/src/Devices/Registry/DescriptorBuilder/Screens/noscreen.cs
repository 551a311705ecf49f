/*
 * Placeholder screen kind with an Undefined model. It is never detected and allows only one
 * instance. Create throws NotSupportedException, so no device may be built from it.
 */
namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens
{
    using System;

    public class NoScreen : ScreenDescriptorBase
    {
        [Newtonsoft.Json.JsonIgnore]
        public override ScreenModel ScreenModel => ScreenModel.Undefined;

        internal override CompositableDeviceInstance Create(int screenLedsPassThrough)
        {
            throw new NotSupportedException();
        }

        public override ScreenUSBRequest GetScreenDetection(bool standalone)
        {
            return null;
        }

        public override bool CanBeDetectedAutomatically()
        {
            return false;
        }

        public override bool CanHaveMultipleInstances()
        {
            return false;
        }
    }
}
