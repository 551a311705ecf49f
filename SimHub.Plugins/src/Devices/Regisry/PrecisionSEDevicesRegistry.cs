/*
 * Declares, for the Precision Sim Engineering brand, the device types the host can detect and
 * create: each descriptor pairs a stable type ID and instance cap with the USB requests that
 * recognise the hardware and a factory lambda that builds the runtime device. GetDevices is an
 * iterator, so descriptors are built only as a caller enumerates, and each enumeration yields
 * fresh objects. Devices with a screen and LEDs are built as a CompositeDeviceInstance holding a
 * bitmap display part and an LED module part.
 */
using LanleLio.Mapper;
using LanleLio.Reports;
using System.Collections.Generic;
using LanleLio;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.Devices.Regisry
{
    /// <summary>
    /// Implements IDeviceDescriptorsRegistry, so its only duty is to hand out descriptors; it holds
    /// no state of its own.
    /// </summary>
    public class PrecisionSEDevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// Yields seven descriptors in a fixed order. Because of yield return, a caller that stops
        /// early never builds the later ones.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // Lists two detection requests, so either of the two hardware variants maps to this
            // one type, with up to four panels at once.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "EFC24A31-5AB7-48A9-ACCA-E93585B3A09D",
                MaximumInstances = 4,
                Name = "Precision Sim Engineering Pro Switch Panel",
                Factory = () => new RGBPSPDevice(),
                Brand = Brands.BrandPrecisionSimEngineering,
                DetectionDescriptors = new List<USBRequest>
                {
                    new USBRequest(22368, 3190),
                    new USBRequest(22368, 3222)
                }
            };

            // The factory runs only when an instance is created, and each call builds a new
            // display part and LED part. The LED part gets a JSON settings path, a display label
            // and 16 LEDs.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "9431945F-D0C8-4939-9012-E8478036CEBF",
                MaximumInstances = 1,
                Name = "Precision Sim Engineering LMX",
                Factory = () => new CompositeDeviceInstance(new CompositableDeviceInstance[] {
                    new BitmapDisplayDevice<USBD480SettingsNoLedsNoTouch>(new USBD480SettingsNoLedsNoTouch()),
                    new LedModuleDevice(new LedModuleSettings<PSELMXLedsManager>("PluginsData\\Common\\PSELMXBackplateRGBLedsSettings.json",
                        "PRECISION SIM ENGENEERING LMX", 16)) }),
                Brand = Brands.BrandPrecisionSimEngineering,
                DetectionDescriptors = new List<USBRequest>
                {
                    new USBRequest(1240, 61899),
                    new USBRequest(1240, 12975)
                }
            };

            // Uses a single DetectionDescriptor rather than a list, so only one request identifies
            // this unit.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "73B5E4D1-B93E-4518-9384-64C5B7A7A955",
                MaximumInstances = 1,
                Name = "Precision Sim Engineering DDU",
                Factory = () => new CompositeDeviceInstance(new CompositableDeviceInstance[] {
                    new BitmapDisplayDevice<USBD480SettingsNoLeds>(new USBD480SettingsNoLedsNoTouch()),
                    new LedModuleDevice(new LedModuleSettings<PSELedsManager>(
                    "PluginsData\\Common\\PSEBackplateRGBLedsSettings.json", "PRECISION SIM ENGENEERING DDU", 16)) }),
                Brand = Brands.BrandPrecisionSimEngineering,
                DetectionDescriptor = new USBRequest(1240, 19380)
            };

            // The LED split must add up to the LED count: 5 + 15 + 5 = 25. EnableSerialNumbers is
            // set on the LED settings, and the cap of 99 allows many units. The screen is matched
            // by a separate ScreenDetectionDescriptor.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "A73904D3-2D94-4206-BBBB-318EAA444008",
                MaximumInstances = 99,
                Name = "Precision Sim Engineering DD-X",
                Factory = () => new CompositeDeviceInstance(new CompositableDeviceInstance[] { new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null)), new LedModuleDevice(new LedModuleSettings<PSEDDXLedsManager>("-", "Precision Sim Engineering DD-X", 25).EnableSerialNumbers()).SetLedSplit(new LedSplit(new[] { 5, 15, 5 })) }),
                DetectionDescriptor = new USBRequest(1240, 44234),
                Brand = Brands.BrandPrecisionSimEngineering,
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenNoParentHub
            };
            
            // Same layout as the previous wheel, but with 23 LEDs, split 5 + 13 + 5 = 23, and its
            // own detection request and LED manager.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "18B3C2B3-FCF6-43F4-B71A-EE46795B0174",
                MaximumInstances = 99,
                Name = "Precision Sim Engineering DD-R",
                Factory = () => new CompositeDeviceInstance(new CompositableDeviceInstance[] { new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null)), new LedModuleDevice(new LedModuleSettings<PSEDDRLedsManager>("-", "Precision Sim Engineering DD-R", 23).EnableSerialNumbers()).SetLedSplit(new LedSplit(new[] { 5, 13, 5 })) }),
                DetectionDescriptor = new USBRequest(1240, 40431),
                Brand = Brands.BrandPrecisionSimEngineering,
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenNoParentHub
            };

            // Has 21 LEDs split 3 + 15 + 3 = 21. It does not call EnableSerialNumbers and caps
            // instances at 1. It uses a different screen detection request from the two entries
            // above.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "2A81D94A-279D-4DFC-8892-C3E058949E5C",
                MaximumInstances = 1,
                Name = "Precision Sim Engineering GPX+",
                Factory = () => new CompositeDeviceInstance(new CompositableDeviceInstance[] {
                    new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null)),
                    new LedModuleDevice(new LedModuleSettings<PSEGPXLedsManager>(
                                            "-",
                                            "Precision Sim Engineering GPX+",
                                            21
                                        )).SetLedSplit(new LedSplit(new[] { 3, 15, 3 }))
                    }),

                DetectionDescriptor = new USBRequest(1240, 61898),
                Brand = Brands.BrandPrecisionSimEngineering,
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenHubUnclassified
            };
            
            // Builds only an LED module with no display part, and declares NoScreen for screen
            // detection. The LED driver is given the same number pair as the detection request,
            // plus a 47-LED neutral mapper, so the LED count and mapper size agree. IsDeprecated
            // is set on this descriptor.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "C39B3862-083E-4998-9C4D-716F98A96DD8",
                MaximumInstances = 4,
                Name = "Precision Sim Engineering ES-Pro",
                Factory = () => new LedModuleDevice(new LedModuleSettings<StandardHIDLedManager>(new LedModuleOptions {
                        LedCount = 47,
                        LedDriver = new StandardHIDLedManager(5840, 5096,
                            new NeutralLedsMapper(47), 64, 104)
                        })),
                IsDeprecated = true,
                Brand = Brands.BrandPrecisionSimEngineering,
                DetectionDescriptor = new USBRequest(5840, 5096),
                ScreenDetectionDescriptor = ScreenUSBRequest.NoScreen
            };
        }
    }
}
