/*
 * Describes a screen type whose device is a web dashboard rather than a USB or monitor display. It
 * builds no USB detection request, cannot be detected automatically, passes no LEDs through, and
 * allows several instances.
 */
namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens
{
    using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
    using SimHub.Plugins.OutputPlugins.GraphicalDash.DeviceDashWeb;
    using SimHub.Plugins.OutputPlugins.GraphicalDash.MonitorDevice;
    using SimHub.Plugins.OutputPlugins.GraphicalDash.MMF;
    using System.Windows.Controls;
    using TaltaZa.Extensions;

    /// <summary>
    /// Screen rendered as a web page; the device is keyed by the descriptor's unique id so several
    /// descriptors stay separate.
    /// </summary>
    public class RemoteHTMLScreen : ScreenDescriptorBase
    {
        [Newtonsoft.Json.JsonIgnore]
        public override ScreenModel ScreenModel => ScreenModel.RemoteHTML;

        internal override CompositableDeviceInstance Create(int screenLedsPassThrough)
        {
            // The LED count argument is unused here, which matches HasLedsPassThrough being false.
            return new DescriptorWebDashDevice()
            {
                ForceControlsOverride = true,
                SubId = Descriptor.DescriptorUniqueId.ToString(),
            };
        }

        [Newtonsoft.Json.JsonIgnore]
        public override bool HasLedsPassThrough => false;

        public override ScreenUSBRequest GetScreenDetection(bool standalone)
        {
            // Null means no USB detection request, whether or not standalone is set.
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
