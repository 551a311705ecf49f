/*
 * Drives a two-fan serial box with fixed USB ids. Only left and right channels exist, so the
 * center channel is hidden. Send stores the requested serial number and passes the scaled
 * left/right pair to the inherited Display. DisplayCore then forwards it to the driver's SetOutput
 * with the force flag. GetDriver and GetSerialNumbers use the same vendor/product pair.
 */
using LanleLio;
using LanleLio.Mapper;
using SimHub.Plugins.DataPlugins.ShakeItWind.Device;
using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Collections.Generic;
using TaltaZa.Extensions;
using TaltaZa.Serial;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs.Devices
{
    public class NitroConceptsImmersionWindBoxManager : USBGenericManager<StandardSerialFanDriver, double[]>, IWindDeviceOutput
    {
        public bool HasSerialNumber => true;

        public bool ShowLeftChannel => true;

        public bool ShowCenterChannel => false;

        public bool ShowRightChannel => true;

        public string? RequestedSerialNumber { get; private set; }
        bool IWindDeviceOutput.IsConnected => IsConnected();

        public override StandardSerialFanDriver GetDriver()
        {
            return StandardSerialFanDriver.GetDevice(0x3367, 0x5081, RequestedSerialNumber);
        }

        public IEnumerable<string> GetSerialNumbers()
        {
            return SerialNumbersStore.GetKnownSerialNumbers(new SerialPortRequest(0x3367, 0x5081));
        }

        public void Send(OutputStatus outputStatus, string? serialNumber)
        {
            RequestedSerialNumber = serialNumber;
            // Percentages become 0..1, so a left of 40 gives 0.4. Results are clamped, so 130
            // gives 1.
            Display(new[] { (outputStatus.Left / 100d).Clamp(0, 1), (outputStatus.Right / 100d).Clamp(0, 1) });
        }

        protected override bool DisplayCore(StandardSerialFanDriver device, double[] data, bool force)
        {
            return device.SetOutput(data, force);
        }
    }
}
