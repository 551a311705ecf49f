using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SimHub.Plugins.Devices.Registry
{
    /// <summary>
    /// Lists the device templates (.shdevicetemplate) the user installed, from the folder where the device header's
    /// template export installs them, so a refresh of the descriptors offers them as devices.
    /// </summary>
    internal class StandardDevicesRegistryThirdParty : IDeviceDescriptorsRegistry
    {
        internal static readonly string UserTemplatesDir = Path.Combine("DevicesDefaults", "StandardDevicesTemplatesUser");

        public IEnumerable<DeviceDescriptor> GetDevices() => GetAllUserDevices();

        public IEnumerable<DeviceDescriptor> GetAllUserDevices()
        {
            var devices = new List<StandardDeviceDescriptor>();
            if (!Directory.Exists(UserTemplatesDir)) return devices;
            foreach (var file in Directory.GetFiles(UserTemplatesDir, "*.shdevicetemplate"))
            {
                // An unreadable template is logged and skipped, so it does not hide the others.
                try
                {
                    devices.Add(new StandardDeviceDescriptor(file, isUserInstalled: true));
                }
                catch (Exception ex)
                {
                    Logging.Current.Error("Error while loading device template " + file + ": " + ex);
                }
            }
            // Each installed version of a template is a file of its own (GeneratedFileNameWithoutExtension); only the
            // newest is listed, as a repeated DeviceTypeID would stop the devices plugin's Init.
            return devices.OrderByDescending(d => d.StandardDevicePreset.TemplateVersion).GroupBy(d => d.DeviceTypeID).Select(g => g.First()).ToList();
        }
    }
}
