/*
 * Finds custom device definitions stored as device.json in each subfolder of
 * Documents\SimHub\CustomDevices and turns each one into a DescriptorBuilderDescriptor. The
 * registry's GetDevices reads every file, records the file's folder on its content and keeps only
 * the first descriptor for each type ID. Each descriptor takes its name, brand and icon from the
 * content's device description. Its Factory points to BuildDevice, which checks the screen and
 * leds features and returns a CompositeDeviceInstance.
 */
using GameReaderCommon;
using MahApps.Metro.Actions;
using NCalc;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Policy;
using TaltaZa;

namespace SimHub.Plugins.Devices
{
    public class DescriptorBuilderDescriptor : DeviceDescriptor
    {
        /// <summary>
        /// This content object is kept for the icon and for BuildDevice, which both read it after
        /// construction.
        /// </summary>
        private DescriptorContent DescriptorContent;
        private readonly bool isProject;
        public DescriptorBuilderDescriptor(DescriptorContent descriptorContent, bool isProject)
        {
            this.DescriptorContent = descriptorContent;
            this.isProject = isProject;

            this.Name = descriptorContent.DeviceDescription.Label;
            this.Brand = descriptorContent.DeviceDescription.BrandName;
            // The ID is the unique id's text, with "Project" added for project descriptors, so "X"
            // becomes "XProject". The registry compares this value to detect duplicates.
            this.DeviceTypeID = descriptorContent.DescriptorUniqueId.ToString() + (isProject ? "Project" : "");
            // Allows up to 99 instances of the same custom device type.
            this.MaximumInstances = 99;
        }

        public override System.Windows.Media.Imaging.BitmapImage Icon
        {
            get
            {
                try
                {
                    if (DescriptorContent.DeviceDescription.Thumbnail.Picture != null)
                    {
                        // The picture path is read from disk on every access. Any read or decode
                        // error is logged, and the getter then falls back to the base icon.
                        return Extensions.Images.ByteToImage(File.ReadAllBytes(DescriptorContent.DeviceDescription.Thumbnail.Picture));
                    }

                }
                catch (Exception e)
                {
                    Logging.Current.Error(e.ToString());
                }

                return base.Icon;
            }
        }

        public DeviceInstance BuildDevice()
        {
            List<CompositableDeviceInstance> devicesInstances = new List<CompositableDeviceInstance>();

            // A screen is only considered when the feature is on and a model other than Undefined
            // is chosen. NoScreen's Create throws.
            if (DescriptorContent.ScreenFeature.IsEnabled && DescriptorContent.ScreenFeature.ScreenModel != Registry.DescriptorBuilder.ScreenModel.Undefined)
            {
                var create =   DescriptorContent.ScreenFeature.ScreenDescriptor.Create();
            }

            // The leds feature also needs at least one physical led mapped.
            if (DescriptorContent.LedsFeature.IsEnabled && DescriptorContent.LedsFeature.PhysicalLedsMappings.PhysicalLedCount > 0)
            {
                OutputPlugins.GraphicalDash.LedModules.LedModuleOptions options = new LedModuleOptions();
                options.LedCount = DescriptorContent.LedsFeature.LogicalTelemetryLeds.LedCount;
                options.EncodersCount = DescriptorContent.LedsFeature.LogicalExtraSection.LedCount;
                options.DeviceName = this.Name;
                options.EnableSerialNumbers = true;
            }

            return new CompositeDeviceInstance(devicesInstances.ToArray());

        }

        /// <summary>
        /// A method group, so each call to the factory builds a new device instance.
        /// </summary>
        public override Func<DeviceInstance> Factory => BuildDevice;
    }
}

namespace SimHub.Plugins.Devices.Registry
{
    class DevicesDescriptorRegistry : IDeviceDescriptorsRegistry
    {
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            var results = new List<DeviceDescriptor>();

            try
            {
                // The trailing separator makes this the folder whose direct subfolders are
                // scanned. Each subfolder holds at most one device.json.
                string path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), @"SimHub\CustomDevices\");
                string[] DeviceSubdirectory = Directory.GetDirectories(path);

                foreach (string individualdevicepath in DeviceSubdirectory)
                {
                    string devicefilepath = Path.Combine(individualdevicepath, @"device.json");

                    if (File.Exists(devicefilepath))
                    {

                        DescriptorContent deviceContent = devicefilepath.FromJsonFile<DescriptorContent>();
                        // A file that deserializes to null is skipped without logging.
                        if (deviceContent != null)
                        {
                            DescriptorBuilderDescriptor projectDescriptor = new DescriptorBuilderDescriptor(deviceContent, true);

                            // The folder is stored after construction. The constructor reads only
                            // label, brand and unique id, so this order is fine.
                            deviceContent.Directory = individualdevicepath;

                            // The first descriptor found with an ID wins. Later ones are logged
                            // and skipped, and the debugger breaks here if one is attached.
                            if (results.Any((i) => i.DeviceTypeID == projectDescriptor.DeviceTypeID))
                            {
                                if (System.Diagnostics.Debugger.IsAttached)
                                {
                                    System.Diagnostics.Debugger.Break();
                                }
                                Logging.Current.Error("Duplicate device ID found : " + projectDescriptor.DeviceTypeID + " in " + individualdevicepath + ", please change it to a unique value");
                            }
                            else
                            {
                                results.Add(projectDescriptor);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            // Any exception, such as a missing CustomDevices folder, ends the scan. The
            // descriptors gathered before that point are still returned.
            return results;
        }
    }
}
