using SimHub.Plugins.Devices;
using SimHub.Plugins.Devices.Regisry;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Collections.Generic;

namespace SimHub.Plugins.Devices.Registry
{
    /// <summary>
    /// Supplies the descriptors for the three Innato devices; each descriptor's Factory builds a
    /// fresh device instance when it is called.
    /// </summary>
    internal class InnatoDevicesRegistry : IDeviceDescriptorsRegistry
    {
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // MaximumInstances = 1 allows only one instance of each device type, and DeviceTypeID
            // is the fixed identifier for the type.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "86AE9014-6D14-4FEC-B3B0-59501B9FED1D",
                MaximumInstances = 1,
                Name = "Innato LMP2",
                Factory = () =>
                {
                    // The LMP2 combines a bitmap screen with a 16-LED module, and the LED settings
                    // persist to their own JSON file under PluginsData.
                    return new CompositeDeviceInstance(new CompositableDeviceInstance[]
                         {
                             new BitmapDisplayDevice<USBD480SettingsNoLeds>(new USBD480SettingsNoLedsNoTouch()),
                             new LedModuleDevice(new LedModuleSettings<Innato_LMP2_LedsManager>("PluginsData\\Common\\InnatoSteeringWheelsSettings.json", "Innato LMP2", 16)),
                         });
                },
                Brand = Brands.BrandInnato
            };
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "53C2B08B-23E0-495A-9F5D-A0B9DABBB0D7",
                MaximumInstances = 1,
                Name = "Innato DDU",
                Factory = () =>
                {
                    // The DDU pairs a DALRATRA screen with 16 LEDs, and ScreenDetectionDescriptor
                    // ties screen detection to the DalraTra USB request.
                    return new CompositeDeviceInstance(new CompositableDeviceInstance[]
                         {
                             new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null)),
                             new LedModuleDevice(new LedModuleSettings<Innato_DDU_LedsManager>("PluginsData\\Common\\InnatoDDUSettings.json", "Innato DDU", 16)),
                         });
                },
                Brand = Brands.BrandInnato,
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenHubUnclassified
            };
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "9B2E91AE-904C-4538-A9A6-1B480897F9BD",
                MaximumInstances = 1,
                Name = "Innato GT30 Panel",
                Factory = () =>
                {
                    // The GT30 panel is LED-only with 12 LEDs, so it is not wrapped in a composite
                    // instance.
                    return new LedModuleDevice(new LedModuleSettings<Innato_GT30Panel_LedsManager>("PluginsData\\Common\\InnatoGT30PanelSettings.json", "Innato GT30 Panel", 12));
                },
                Brand = Brands.BrandInnato
            };
        }
    }
}
