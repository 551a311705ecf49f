using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using LanleLio.Mapper;
using SimHub.Plugins;
using SimHub.Plugins.Devices;
using SimHub.Plugins.Devices.Regisry;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS;
using Xunit;

namespace SimHub.Tests.Devices
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another. These share the devices plugin's
    /// files in the working folder.
    /// </summary>
    [Collection("DevicesPluginFiles")]
    public class DeviceRegistryTests
    {
        [Fact]
        public void TheDevicesPluginFindsAMakersDeviceByItsUsbIds()
        {
            var root = Path.Combine(Path.GetTempPath(), "DeviceRegistryTests" + Guid.NewGuid().ToString("N"));
            var manager = new PluginManager(root);
            manager.EnablePlugin(typeof(DevicesPlugin));
            var settings = manager.GetPlugin<DevicesPlugin>().DevicesPluginSettings;
            // PluginFinder finds no DLL on Linux (AssemblyHelper.GetDlls lowercases the paths): the registry's devices
            // are added as GetDeviceDescriptors adds those of each registry it finds.
            settings.DeviceDescriptors = settings.DeviceDescriptors.Concat(new CPSRegistry().GetDevices()).ToList();

            // CP-S Formula of the CPS registry: VID 9045 (0x2355), PID 32913.
            var found = settings.GetConnectedDescriptors(new[] { new USBRequest(9045, 32913) }).Single();

            Assert.Equal("CP-S Formula", found.Name);
            // The same VID with another PID finds nothing: both ids must match.
            Assert.Empty(settings.GetConnectedDescriptors(new[] { new USBRequest(9045, 1) }));
            Directory.Delete(root, true);
        }

        [Fact]
        public void TheRegistriesInTheBuildGiveEachDeviceTypeIdOnce()
        {
            // GetDeviceDescriptors stops the plugin's Init on a repeated id or a MaximumInstances under 1; it reads
            // every registry of the assembly, as here.
            Type[] types;
            try { types = typeof(DevicesPlugin).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); } // WPF types don't load under Mono
            // Only concrete types with a parameterless constructor can be created by Activator
            // here. The namespace and name filters narrow the scan to the device registries.
            var devices = types.Where(t => t.Namespace?.StartsWith("SimHub.Plugins.Devices") == true && t.Name.EndsWith("Registry") && typeof(IDeviceDescriptorsRegistry).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .SelectMany(t => ((IDeviceDescriptorsRegistry)Activator.CreateInstance(t)).GetDevices()).ToList();

            // This checks that the scan found registries at all; on an empty list the two checks
            // below would pass with nothing tested.
            Assert.Contains(devices, d => d.Name == "Base Performance Simulators FW1");
            // Lists the repeated ids themselves, so a failure names them.
            Assert.Empty(devices.GroupBy(d => d.DeviceTypeID).Where(g => g.Count() > 1).Select(g => g.Key));
            Assert.DoesNotContain(devices, d => d.MaximumInstances <= 0);
        }

        [Fact]
        public void ARepeatedLedTakesItsSourceFromTheFirstLedOfItsRun()
        {
            var leds = new DescriptorContent().LedsFeature;
            leds.PhysicalLedsMappings.PhysicalLedCount = 3;
            var first = leds.PhysicalLedsMappings.Items[0];
            // LED 0 reads source 5 and, stepping down, covers the next LED too (RepeatCount 2).
            // LED 1 therefore gets source 4, not its own SourceIndex 0.
            first.SourceIndex = 5;
            first.RepeatMode = RepeatMode.DecrementSource;
            first.RepeatCount = 2;
            leds.PhysicalLedsMappings.Items[1].SourceIndex = 0;
            leds.PhysicalLedsMappings.Items[2].SourceRole = SourceRole.Ignore;

            // The red channel equals the source index, so R read back names the source used:
            // source 5 gives R 5.
            var colors = Enumerable.Range(0, 6).Select(i => Color.FromArgb(i, 0, 0)).ToArray();
            var state = new LedDeviceState(colors, new Color[0], new Color[0], new Color[0], new Color[0]);
            var mapper = leds.GetPhysicalMapper();

            Assert.Equal(5, mapper.GetColor(0, state).R);
            Assert.Equal(4, mapper.GetColor(1, state).R);
            // An ignored LED is black.
            Assert.Equal(Color.Black.ToArgb(), mapper.GetColor(2, state).ToArgb());
        }
    }
}
