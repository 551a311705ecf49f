/*
 * Registers one device type: a display built as a composite of a bitmap screen and an LED module.
 * GetDevices yields its descriptor lazily, so every enumeration creates a fresh descriptor. The
 * Factory lambda runs only when invoked, and each call builds new screen and LED objects.
 */
using LanleLio.Mapper;
using SimHub.Plugins.Devices.Regisry;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.SerialComm;
using System.Collections.Generic;


namespace SimHub.Plugins.Devices.Registry
{
    internal class ApexSimracingDevicesRegistry : IDeviceDescriptorsRegistry
    {
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "AB26666F-9F4C-4D76-82DB-EB234C3D0D08",
                MaximumInstances = 1,
                Name = "Apex Sim Racing GT3R V2 Sim Racing Display",
                Factory = () =>
                {
                    BitmapDisplayDevice<DALRATRASettings> bitmapDevice = new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null)
                    {
                        FlipDisplay = false
                    });

                    // The LED split 9+3+10+3+9 sums to 34, matching the third constructor
                    // argument. VID 1155 and PID 42096 are the same pair given to the USBRequest
                    // detection descriptor below, so keep the two in step when editing either.
                    LedModuleDevice ledDevice = new LedModuleDevice(new LedModuleSettings<ApexSimRacingHIDManager>("-", "Apex Sim Racing GT3R V2 Sim Racing Display", 34)
                    {
                        ShowEncodersBrightness = true,
                        VID = 1155,
                        PID = 42096,
                        EncodersColorLabel = "Side Leds"
                    }
                        .SetLedSplit(new LedSplit(9, 3, 10, 3, 9)));

                    return new CompositeDeviceInstance(bitmapDevice, ledDevice);
                },

                Brand = Brands.BrandApexSimRacing,
                DetectionDescriptor = new USBRequest(1155, 42096),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };
        }
    }
}
