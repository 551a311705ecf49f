/*
 * Device managers that turn wind OutputStatus percentages into fan speed values and push them
 * through the USB manager base class. Each Send stores the requested serial number, scales the
 * relevant channels from 0–100 to 0–1 with clamping, and calls Display, which reaches the driver
 * through DisplayCore. GetDriver opens the device using the stored serial number. The Show*Channel
 * properties report which channels each device uses, and GetSerialNumbers lists the known serials
 * for the device's USB identifiers.
 */
using LanleLio;
using LanleLio.Mapper;
using System.Collections.Generic;
using TaltaZa;
using TaltaZa.Extensions;
using TaltaZa.Serial;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs.Devices
{
    public class GenericWindBoxManager : OutputPlugins.GraphicalDash.PSE.USBGenericManager<LanleLio.StandardProtocolDriver, double[]>, Device.IWindDeviceOutput
    {
        /// <summary>
        /// USB identifiers and fan layout, set from outside this class and read by GetDriver,
        /// GetSerialNumbers and Send.
        /// </summary>
        internal int Pid;
        internal int Vid;
        internal FanCombo FanCombo;

        public override StandardProtocolDriver GetDriver()
        {
            var physicalMapper = new NeutralLedsMapper();
            return StandardProtocolDriver.GetDevice(physicalMapper, RequestedSerialNumber, new SerialPortRequest(Vid, Pid));
        }

        public bool HasSerialNumber => true;

        public IEnumerable<string> GetSerialNumbers() => SerialNumbersStore.GetKnownSerialNumbers(new SerialPortRequest(Vid, Pid));

        public void Send(Settings.OutputStatus outputStatus, string serialNumber)
        {
            // Stored before Display so that a driver opened afterwards by GetDriver targets this
            // serial number.
            RequestedSerialNumber = serialNumber;

            switch (FanCombo)
            {
                case FanCombo.One:
                    // Each channel is a percentage mapped to 0..1 and clamped: Center 45 gives
                    // 0.45, 130 gives 1.0, and -10 gives 0.0.
                    Display(new[] {
                        (outputStatus.Center / 100.0).Clamp( 0.0, 1.0),
                    });
                    return;
                case FanCombo.Two:
                    Display(new[] {
                        (outputStatus.Left  / 100.0).Clamp( 0.0, 1.0),
                        (outputStatus.Right  / 100.0).Clamp( 0.0, 1.0)
                    });
                    return;
                case FanCombo.Three:
                    // The three-fan order is Left, Right, Center, while the single-fan case sends
                    // only Center.
                    Display(new[] {
                        (outputStatus.Left / 100.0).Clamp( 0.0, 1.0),
                        (outputStatus.Right / 100.0).Clamp( 0.0, 1.0),
                        (outputStatus.Center / 100.0).Clamp( 0.0, 1.0)
                    });

                    return;
                // Any other FanCombo value sends nothing.
                default:
                    return;
            }

        }

        public bool ShowLeftChannel => FanCombo == FanCombo.Two || FanCombo == FanCombo.Three;
        public bool ShowCenterChannel => FanCombo == FanCombo.One || FanCombo == FanCombo.Three;
        public bool ShowRightChannel => FanCombo == FanCombo.Two || FanCombo == FanCombo.Three;
        public string RequestedSerialNumber { get; private set; }
        bool Device.IWindDeviceOutput.IsConnected => IsConnected();

        /// <summary>
        /// Wraps the array in FansState and returns the driver's result as the display outcome.
        /// </summary>
        protected override bool DisplayCore(StandardProtocolDriver device, double[] data, bool force)
        {
            return device.SendFans(new FansState(data), force);
        }
    }

    public class NitroConceptsImmersionWindBoxManager : OutputPlugins.GraphicalDash.PSE.USBGenericManager<StandardSerialFanDriver, double[]>, Device.IWindDeviceOutput
    {
        public override StandardSerialFanDriver GetDriver()
        {
            // Fixed USB identifiers, the same pair used in GetSerialNumbers.
            return StandardSerialFanDriver.GetDevice(0x3367, 0x5081, RequestedSerialNumber);
        }
        public bool HasSerialNumber => true;

        public IEnumerable<string> GetSerialNumbers() => SerialNumbersStore.GetKnownSerialNumbers(new SerialPortRequest(0x3367, 0x5081));

        public void Send(Settings.OutputStatus outputStatus, string serialNumber)
        {
            RequestedSerialNumber = serialNumber;
            // Only Left and Right are sent, scaled and clamped as in the generic manager; Center
            // is ignored, matching ShowCenterChannel.
            Display(new[] {
                (outputStatus.Left  / 100.0).Clamp( 0.0, 1.0),
                (outputStatus.Right  / 100.0).Clamp( 0.0, 1.0)
            });
        }

        public bool ShowLeftChannel => true;
        public bool ShowCenterChannel => false;
        public bool ShowRightChannel => true;
        public string RequestedSerialNumber { get; private set; }
        bool Device.IWindDeviceOutput.IsConnected => IsConnected();

        protected override bool DisplayCore(StandardSerialFanDriver device, double[] data, bool force)
        {
            return device.SetOutput(data, force);
        }
    }

    /// <summary>
    /// Takes a single double rather than an array and does not implement IWindDeviceOutput;
    /// SymProjectsFanOutput drives it directly.
    /// </summary>
    public class SymProjectsFanControllerV2Manager : OutputPlugins.GraphicalDash.PSE.USBGenericManager<SymProjectsFanControllerV2, double>
    {
        public override SymProjectsFanControllerV2 GetDriver()
        {
            return SymProjectsFanControllerV2.GetDevice(512);
        }

        protected override bool DisplayCore(SymProjectsFanControllerV2 device, double data, bool force)
        {
            return device.SetOutput(data, force);
        }
    }
}
