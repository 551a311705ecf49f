using System.Linq;
using SimHub.Plugins.Devices;
using SimHub.Plugins.Devices.Descriptors;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.SerialComm;
using Xunit;

namespace SimHub.Tests.Devices
{
    public class DescriptorDeviceTests
    {
        /// <summary>
        /// A serial LED device with 3 physical LEDs. The cast needs the default hardware interface
        /// to be LedsStandardSerialProtocol, or it throws InvalidCastException.
        /// </summary>
        internal static DeviceDescriptorImplementation SerialLedDescriptor()
        {
            var content = new DescriptorContent { Directory = System.IO.Path.GetTempPath() };
            content.LedsFeature.IsEnabled = true;
            content.LedsFeature.PhysicalLedsMappings.PhysicalLedCount = 3;
            content.DataCommunicationFeature.IsEnabled = true;
            var serial = (LedsStandardSerialProtocol)content.HardwareInterface.HardwareInterface;
            serial.DeviceDetection.Vid = 0x2341;
            serial.DeviceDetection.Pid = 0x8036;

            return new DeviceDescriptorImplementation(content, false);
        }

        [Fact]
        public void ADescriptorMadeSerialDeviceIsBuiltWithItsLedModuleAndItsSerialMessagesPart()
        {
            var descriptor = SerialLedDescriptor();
            var device = (CompositeDeviceInstance)descriptor.BuildDevice();

            // Order counts: the LED module comes first, then the serial messages extension.
            Assert.Equal(new[] { typeof(LedModuleDevice), typeof(LedSerialDeviceExtension) }, device.Devices.Select(d => d.GetType()));
            // The detection descriptor carries the PID set on the serial protocol above.
            Assert.Equal(0x8036, descriptor.DetectionDescriptors.Single().iPID);
        }
    }
}
