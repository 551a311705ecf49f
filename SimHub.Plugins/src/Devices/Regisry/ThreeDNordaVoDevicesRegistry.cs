/*
 * Lists the two devices of this brand as descriptors that the host enumerates. Each descriptor
 * ties a USB vendor/product pair to a factory lambda, so no device object is built until that
 * factory is invoked. Because GetDevices is an iterator, every enumeration creates fresh
 * descriptor and options objects.
 */
using System.Collections.Generic;

using SimHub.Plugins.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.Devices.Regisry
{
    /// <summary>
    /// Device catalogue for the 3D-Nordavo brand; each descriptor pairs a USB VID/PID detection
    /// request with a factory that builds the device.
    /// </summary>
    public class ThreeDNordaVoDevicesRegistry : IDeviceDescriptorsRegistry
    {
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // LED-only flag with an RGB matrix. The VID/PID in LedModuleOptions repeat those in
            // DetectionDescriptor, so a change to one pair must be made to the other.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "15F05E93-A359-46EC-AD2E-326B79D044AB",
                MaximumInstances = 1,
                Name = "3D-Nordavo LED-Flag",
                Factory = () => new LedModuleDevice(
                    new LedModuleSettings<StandardProtocolManager>(
                        new LedModuleOptions
                        {
                            DeviceName = "3D-Nordavo LED-Flag",
                            RGBMatrix = true,
                            LedDriver = new StandardProtocolManager(),
                            VID = 0x8755,
                            PID = 0x1245,
                        }).EnableSerialNumbers()),
                Brand = Brands.Brand3DNordaVo,
                DetectionDescriptor = new USBRequest(0x8755, 0x1245, false),
            };

            // Racedash combines a bitmap display with an LED module in one composite instance. It
            // shares vendor 0x8755 with the flag, and product 0x1255 versus 0x1245 keeps their
            // detection apart. The 21 LEDs match the split 4 + 13 + 4 = 21. The screen has its own
            // ScreenDetectionDescriptor, separate from the USB request used for the LED part.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "BD8C3CBD-684A-4B8D-AA73-165BCFAC714D",
                MaximumInstances = 1,
                Name = "3D-Nordavo Racedash",
                Factory = () => new CompositeDeviceInstance(new CompositableDeviceInstance[]
                {
                    new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null)),
                    new LedModuleDevice(
                        new LedModuleSettings<StandardProtocolManager>(
                            new LedModuleOptions
                            {
                                DeviceName = "3D-Nordavo Racedash",
                                LedCount = 21,
                                LedSplit = new LedSplit(new[] { 4, 13, 4 }),
                                LedDriver = new StandardProtocolManager(),
                                VID = 0x8755,
                                PID = 0x1255,
                            }).EnableSerialNumbers())
                }),
                Brand = Brands.Brand3DNordaVo,
                DetectionDescriptor = new USBRequest(0x8755, 0x1255, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenHubUnclassified,
            };
        }
    }
}
