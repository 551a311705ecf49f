using System.Collections.Generic;
using System.Linq;
using SimHub.Plugins.OutputPlugins.Dash;
using Xunit;

namespace SimHub.Tests.Dash
{
    public class SerialScanWhiteListTests
    {
        // The scan settings' "forget": the port leaves the white list, and the shown list is built again from it.
        [Fact]
        public void ForgottenPortLeavesTheRebuiltWhiteList()
        {
            var settings = new SerialDashPluginSettings { WhiteList = new List<string> { "COM250", "COM251" } };
            Assert.Equal(new[] { "COM250", "COM251" }, settings.WhiteListCollection.SerialPortsDisconnected.Select(i => i.Name));

            settings.WhiteList.Remove("COM250");
            settings.WhiteListCollection = null;

            Assert.Equal(new[] { "COM251" }, settings.WhiteListCollection.SerialPorts.Select(i => i.Name));
        }
    }
}
