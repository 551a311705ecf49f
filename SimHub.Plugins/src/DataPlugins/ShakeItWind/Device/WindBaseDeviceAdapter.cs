/*
 * Adapts an IWindDeviceOutput to WindBase, so each send passes the computed output status and
 * optional serial number to the output. End and CloseDevices both close the output, and End does
 * so before base cleanup.
 */
using Newtonsoft.Json;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Device
{
    public class WindBaseDeviceAdapter : WindBase
    {
        public override void End(PluginManager pluginManager)
        {
            Output.Close();
            base.End(pluginManager);
        }

        public IWindDeviceOutput Output { get; }

        [JsonIgnore]
        public WindDevice WindDevice { get; }

        public WindDeviceControls ControlSettings { get; }

        public DeviceWindOutputSettings OutputSettings { get; } = new DeviceWindOutputSettings();
        /// <summary>
        /// Holds the serial number used on the previous send, so the next send can detect a change.
        /// </summary>
        private string? lastSerialNumber;

        public WindBaseDeviceAdapter(IWindDeviceOutput output, WindDevice windDevice)
        {
            ControlSettings = new WindDeviceControls(this);
            Output = output;
            WindDevice = windDevice;
        }

        protected override void CloseDevices()
        {
            Output.Close();
        }

        protected override void SendToDevices()
        {
            // This applies only to outputs that support serial numbers. lastSerialNumber starts
            // null, so the first send with a serial set closes once. Later sends close again only
            // when the selection changes, so the output does not stay on the old device.
            if (Output.HasSerialNumber && lastSerialNumber != OutputSettings.GetSerialNumber())
            {
                CloseDevices();
            }
            Output.Send(Settings.OutputStatus, OutputSettings.GetSerialNumber());
            lastSerialNumber = OutputSettings.GetSerialNumber();
        }

        public override bool ShowEnableToggle => false;
    }
}
