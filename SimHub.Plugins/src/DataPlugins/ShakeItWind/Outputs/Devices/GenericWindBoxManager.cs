/*
 * Drives a USB standard-protocol fan box found by Vid/Pid. Send stores the requested serial
 * number, turns the output percentages into a 0..1 array sized by FanCombo, and passes it to the
 * inherited Display. The generic manager hands the array to DisplayCore, which sends it as a
 * FansState. GetDriver opens the device with the stored serial number and the Vid/Pid request.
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
    public class GenericWindBoxManager : USBGenericManager<StandardProtocolDriver, double[]>, IWindDeviceOutput
    {
        public bool HasSerialNumber => true;

        /// <summary>
        /// Left and right show for two or three fans, and center shows for one or three, matching
        /// the arrays Send builds.
        /// </summary>
        public bool ShowLeftChannel => FanCombo is FanCombo.Two or FanCombo.Three;

        public bool ShowCenterChannel => FanCombo is FanCombo.One or FanCombo.Three;

        public bool ShowRightChannel => FanCombo is FanCombo.Two or FanCombo.Three;

        public string? RequestedSerialNumber { get; private set; }
        bool IWindDeviceOutput.IsConnected => IsConnected();

        public override StandardProtocolDriver GetDriver()
        {
            var pm = new NeutralLedsMapper(null);
            return StandardProtocolDriver.GetDevice(pm, RequestedSerialNumber, new[] { new SerialPortRequest(Vid, Pid) }) as StandardProtocolDriver;
        }

        public IEnumerable<string> GetSerialNumbers()
        {
            return SerialNumbersStore.GetKnownSerialNumbers(new SerialPortRequest(Vid, Pid));
        }

        /// <summary>
        /// Pid, Vid and FanCombo have no defaults here and are set from inside the assembly.
        /// GetDriver and GetSerialNumbers use Pid and Vid, and Send uses FanCombo.
        /// </summary>
        internal int Pid;
        internal int Vid;
        internal FanCombo FanCombo;

        public void Send(OutputStatus outputStatus, string? serialNumber)
        {
            RequestedSerialNumber = serialNumber;
            // Any other FanCombo value matches no case, so nothing is displayed.
            switch (FanCombo)
            {
                case FanCombo.One:
                    // A center of 75 gives 0.75. Values above 100 clamp to 1 and negative values
                    // clamp to 0.
                    Display(new[] { (outputStatus.Center / 100d).Clamp(0, 1) });
                    break;
                case FanCombo.Two:
                    Display(new[] { (outputStatus.Left / 100d).Clamp(0, 1), (outputStatus.Right / 100d).Clamp(0, 1) });
                    break;
                case FanCombo.Three:
                    // With three fans the order is left, right, then center.
                    Display(new[]
                    {
                        (outputStatus.Left / 100d).Clamp(0, 1), (outputStatus.Right / 100d).Clamp(0, 1),
                        (outputStatus.Center / 100d).Clamp(0, 1),
                    });
                    break;
            }
        }

        protected override bool DisplayCore(StandardProtocolDriver device, double[] data, bool force)
        {
            return device.SendFans(new FansState(data), force);
        }
    }
}
