using System;
using System.IO;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.ShakeItWind.Device;
using SimHub.Plugins.DataPlugins.ShakeItWind.Outputs.Devices;
using Xunit;

namespace SimHub.Tests.ShakeIt
{
    public class StandardWindDeviceTests
    {
        [Fact]
        public void SavedBoxIdentityIsRestoredWithItsChannels()
        {
            var root = Path.Combine(Path.GetTempPath(), "StandardWindDeviceTests" + Guid.NewGuid().ToString("N"));
            // Only the manager's construction matters here; the instance itself is not kept.
            new PluginManager(root);
            try
            {
                var saved = new StandardWindDevice(new GenericWindBoxManager());
                saved.LoadDefaultSettings();
                // FanCombo.Two gives a left and a right channel with no center, as the last
                // assertion checks.
                saved.SetInfos(0x8810, 0x8887, FanCombo.Two);

                var restored = new StandardWindDevice(new GenericWindBoxManager());
                // The restored device gets its identity and channels from the saved settings
                // alone.
                restored.SetSettings(saved.GetSettings(false, false), false);

                Assert.Equal(0x8810, restored.Output.Pid);
                Assert.Equal(0x8887, restored.Output.Vid);
                var settings = restored.WindBaseAdapter.Settings;
                Assert.True(settings.ShowLeft && settings.ShowRight && !settings.ShowCenter);
            }
            finally
            {
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }
    }
}
