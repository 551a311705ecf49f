/*
 * Screen kind for a monitor display. Create returns a DashMonitorDevice with ForceControlsOverride
 * set and ignores the pass-through count. The kind has no LED pass-through, returns no USB
 * detection request, is never auto-detected, and allows multiple instances.
 */
namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens
{
    using OutputPlugins.GraphicalDash.MonitorDevice;

    public class HDMIScreen : ScreenDescriptorBase
    {
        [Newtonsoft.Json.JsonIgnore]
        public override ScreenModel ScreenModel => ScreenModel.HDMI;

        internal override CompositableDeviceInstance Create(int screenLedsPassThrough)
        {
            return new DashMonitorDevice()
            {
                ForceControlsOverride = true
            };
        }

        [Newtonsoft.Json.JsonIgnore]
        public override bool HasLedsPassThrough => false;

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
            return true;
        }
    }
}
