using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using SimHub.Plugins.Devices.Registry;
using Xunit;

namespace SimHub.Tests.Devices
{
    [Collection("DevicesPluginFiles")]
    public class DeviceTemplatesRegistryTests : WorkingFolderTests
    {
        /// <summary>
        /// The file name carries id and version, and device.json repeats them. The JSON is built by
        /// concatenation, so id must need no escaping.
        /// </summary>
        private static void Install(string id, int version)
        {
            Directory.CreateDirectory(StandardDevicesRegistryThirdParty.UserTemplatesDir);
            using var zip = ZipFile.Open(Path.Combine(StandardDevicesRegistryThirdParty.UserTemplatesDir, id + "_" + version + ".shdevicetemplate"), ZipArchiveMode.Create);
            using var writer = new StreamWriter(zip.CreateEntry("device.json").Open());
            writer.Write("{\"StandardDeviceId\":\"" + id + "\",\"Brand\":\"Acme\",\"Name\":\"Wheel v" + version + "\",\"TemplateVersion\":" + version + "}");
        }

        [Fact]
        public void TheInstalledTemplatesAreListedOncePerDeviceNewestVersionFirst()
        {
            Install("T1", 1);
            Install("T1", 2);
            Install("T2", 1);
            // A file that is not a zip must be skipped without stopping the listing.
            File.WriteAllText(Path.Combine(StandardDevicesRegistryThirdParty.UserTemplatesDir, "broken.shdevicetemplate"), "not a zip");

            var devices = new StandardDevicesRegistryThirdParty().GetAllUserDevices().OrderBy(d => d.DeviceTypeID).ToList();

            // T1 appears once, as v2; its v1 is dropped. The second name belongs to T2.
            Assert.Equal(new[] { "Acme Wheel v2", "Acme Wheel v1" }, devices.Select(d => d.Name));
        }
    }
}
