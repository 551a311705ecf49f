/*
 * Builds device descriptors from every project that DeviceProjects.EnumerateProjects yields,
 * keeping the first descriptor for each DeviceTypeID and logging the later duplicates as errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeviceProjects = DeviceDefinitions.Helpers;

namespace SimHub.Plugins.Devices.Registry.Projects
{
    internal class ProjectDevicesRegistry : SimHub.Plugins.Devices.IDeviceDescriptorsRegistry
    {
        public IEnumerable<SimHub.Plugins.Devices.DeviceDescriptor> GetDevices()
        {
            List<SimHub.Plugins.Devices.DeviceDescriptor> devices = new List<SimHub.Plugins.Devices.DeviceDescriptor>();
            try
            {
                // The enumeration runs inside the try, so an exception from the enumerator or from
                // a descriptor constructor stops the loop, but descriptors added before it are
                // still returned.
                foreach (SimHub.Plugins.Devices.Registry.DescriptorBuilder.DescriptorContent descriptorContent in DeviceProjects.EnumerateProjects(true, true, true, true))
                {
                    SimHub.Plugins.Devices.Descriptors.DeviceDescriptorImplementation descriptorBuilder = new SimHub.Plugins.Devices.Descriptors.DeviceDescriptorImplementation(descriptorContent, false);
                    // Each new descriptor is checked by a linear scan of the list, so with IDs A,
                    // B, A the third is logged and skipped and the earlier directory wins.
                    if (devices.Any((SimHub.Plugins.Devices.DeviceDescriptor i) => i.DeviceTypeID == descriptorBuilder.DeviceTypeID))
                    {
                        SimHub.Logging.Current.Error("Duplicate device ID: " + descriptorBuilder.DeviceTypeID + " in " + descriptorContent.Directory);
                    }
                    else
                    {
                        devices.Add(descriptorBuilder);
                    }
                }
            }
            catch (Exception ex)
            {
                SimHub.Logging.Current.Error("Error while loading devices registry: " + ex?.ToString());
            }
            // The result is never null; it is empty when nothing is enumerated or the first item
            // fails.
            return devices;
        }
    }
}
