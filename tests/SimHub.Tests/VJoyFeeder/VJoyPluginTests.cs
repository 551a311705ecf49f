using System;
using System.IO;
using System.Threading;
using SimHub.Plugins;
using SimHub.Plugins.VJoyFeeder;
using vJoyInterfaceWrap;
using Xunit;

namespace SimHub.Tests.VJoyFeeder
{
    /// <summary>
    /// Stands in for the data core plugin only by its name, under which the
    /// feeder reads "DataCorePlugin.ExternalScript.VJoyZ".
    /// </summary>
    public class DataCorePlugin
    {
    }

    public class VJoyPluginTests : IDisposable
    {
        /// <summary>
        /// A fresh root per test instance, deleted in Dispose.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "VJoyPluginTests" + Guid.NewGuid().ToString("N"));
        private readonly PluginManager manager;

        public VJoyPluginTests()
        {
            manager = new PluginManager(root);
        }

        public void Dispose()
        {
            // Ends the plugin before the acquired table is cleared, so no feed runs on against a
            // cleared table.
            manager.GetPlugin<VJoyPlugin>()?.End(manager);
            // vJoy.Acquired is static and shared by every test, so a device held here must not
            // carry over into the next test.
            lock (vJoy.Acquired) vJoy.Acquired.Clear();
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        private static int? AxisZ()
        {
            lock (vJoy.Acquired)
            {
                // Null while device 1 isn't acquired or its Z axis was never set.
                return vJoy.Acquired.TryGetValue(1, out var axes) && axes.TryGetValue(HID_USAGES.HID_USAGE_Z, out var v) ? v : null;
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls up to 200 × 10 ms = 2 s and never fails by itself; the caller asserts
            // afterwards.
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(10);
        }

        [Fact]
        public void AxisZFollowsTheMappedProperty()
        {
            // 1200.4 is expected on the axis as 1200: the fraction is dropped.
            manager.AddProperty("ExternalScript.VJoyZ", typeof(DataCorePlugin), 1200.4);
            manager.EnablePlugin(typeof(VJoyPlugin));
            var core = manager.GetPlugin<VJoyPlugin>().Core;
            Assert.True(core.Status.Connected);
            // 20000, fed below, lies within the 32767 maximum.
            Assert.Equal(32767, core.Status.MaxAxisValue);

            WaitFor(() => AxisZ() == 1200);
            Assert.Equal(1200, AxisZ());

            manager.SetPropertyValue("ExternalScript.VJoyZ", typeof(DataCorePlugin), 20000.0);
            WaitFor(() => AxisZ() == 20000);
            Assert.Equal(20000, AxisZ());
        }

        [Fact]
        public void NonNumericPropertyIsSkippedAndFeedingGoesOn()
        {
            manager.AddProperty("ExternalScript.VJoyZ", typeof(DataCorePlugin), "abc");
            manager.EnablePlugin(typeof(VJoyPlugin));
            // Lets the feeder meet the non-numeric value before the property turns numeric.
            Thread.Sleep(50);

            manager.SetPropertyValue("ExternalScript.VJoyZ", typeof(DataCorePlugin), 1500.0);
            WaitFor(() => AxisZ() == 1500);
            Assert.Equal(1500, AxisZ());
        }

        [Fact]
        public void DeviceHeldByAnotherFeederIsNotFed()
        {
            // Device 1 is marked as held before the plugin is enabled, so the plugin finds it
            // taken.
            lock (vJoy.Acquired) vJoy.Acquired[1] = new System.Collections.Generic.Dictionary<HID_USAGES, int>();
            manager.EnablePlugin(typeof(VJoyPlugin));
            var core = manager.GetPlugin<VJoyPlugin>().Core;
            Assert.False(core.Status.Connected);
            // With no device, the feeding thread never runs or has already stopped.
            Assert.False(core.Thread.IsAlive);
        }
    }
}
