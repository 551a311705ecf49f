/*
 * Supplies the catalogue of device types the plugin can create, as a lazily produced sequence of
 * DeviceDescriptor records. Each record pairs a type ID, a display name, a brand and an instance
 * cap with a Factory delegate. No device is built until a caller invokes that delegate, and each
 * call builds a fresh device with a new settings object. Entries either wrap one bitmap display or
 * LED module, or combine several into a CompositeDeviceInstance. Descriptors come out in the order
 * written, and each new enumeration yields new descriptor objects.
 */
using System.Collections.Generic;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.MonitorDevice;
using SimHub.Plugins.OutputPlugins.GraphicalDash.DeviceDashWeb;
using SimHub.Plugins.OutputPlugins.GraphicalDash.AX206;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.MMF;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.CorsairNexus;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.Devices.Regisry
{
    /// <summary>
    /// Holds no state of its own, so every call to GetDevices rebuilds the list from literals. Each
    /// entry here uses a DeviceTypeID different from every other entry's, and a new device means
    /// another yield block.
    /// </summary>
    public class DevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// An iterator, so the body runs only as far as the caller enumerates. A consumer that
        /// stops early never creates the later descriptors.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // An LED-only entry capped at one instance. Its settings are tied to the given JSON
            // path under PluginsData, and the ProRaceLedsManager type argument picks the manager
            // class. Its ParentDeviceTypeID matches no DeviceTypeID in this list.
            yield return new DeviceDescriptor
            {
                ParentDeviceTypeID = "B315309B-CA7E-40B4-BC3E-CB69847DBDDA",
                DeviceTypeID = "4843FD73-CF53-461C-BE02-D04501C5D292",
                MaximumInstances = 1,
                Name = "SRH G-Force RGB LED",
                Factory = () => new LedModuleDevice(
                    new LedModuleSettings<ProRaceLedsManager>(
                        "PluginsData\\Common\\ProRaceRGBLedsSettings.json",
                        "SRH G-Force RGB LED",
                        -1
                    )
                ),
                Brand = Brands.BrandSRH
            };

            // The monitor and web slots allow up to 99 instances. They are the only entries that
            // set HasPowerSettings to false; every other entry keeps the DeviceDescriptor default.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "153CC152-03BF-432B-A1C3-B7496DC6799E",
                MaximumInstances = 99,
                Name = "Generic Monitor (HDMI, DP ...)",
                Factory = () => new DashMonitorDevice(),
                Brand = Brands.BrandGeneric,
                HasPowerSettings = false
            };

            yield return new DeviceDescriptor
            {
                DeviceTypeID = "13409C5B-5B24-4E12-8D87-CA044BFED300",
                MaximumInstances = 99,
                Name = "Web device slot (Phone, tablet, app ...)",
                Factory = () => new WebDashDevice(),
                Brand = Brands.BrandGeneric,
                HasPowerSettings = false
            };

            // This standalone screen keeps default DALRATRASettings. The composite entry further
            // down turns on fixed orientation for the same settings type.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "E5D2A652-A53F-414C-88FE-BB92B59F3666",
                MaximumInstances = 99,
                Name = "Generic Dalratra Screen (4\",4.3\",5\",6.8\")",
                Factory = () => new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings()),
                Brand = Brands.BrandDalratra,
            };

            // Both USBD480 entries share this ParentDeviceTypeID. Here it equals the entry's own
            // DeviceTypeID, so the with-touch entry's ID is the parent for both.
            yield return new DeviceDescriptor
            {
                ParentDeviceTypeID = "ED9400F0-6765-4C49-9386-A5D6B7E42CD0",
                DeviceTypeID = "ED9400F0-6765-4C49-9386-A5D6B7E42CD0",
                MaximumInstances = 99,
                Name = "Generic USBD480 Screen with touch",
                Factory = () => new BitmapDisplayDevice<USBD480SettingsNoLeds>(new USBD480SettingsNoLeds()),
                Brand = Brands.BrandLcdinfo
            };
            // Differs from the entry above only in its ID, its name and the settings type it
            // constructs.
            yield return new DeviceDescriptor
            {
                ParentDeviceTypeID = "ED9400F0-6765-4C49-9386-A5D6B7E42CD0",
                DeviceTypeID = "97B367A2-925D-457D-BBED-DF667E3A3918",
                MaximumInstances = 99,
                Name = "Generic USBD480 Screen without touch",
                Factory = () => new BitmapDisplayDevice<USBD480SettingsNoLedsNoTouch>(new USBD480SettingsNoLedsNoTouch()),
                Brand = Brands.BrandLcdinfo
            };

            // Uses default AX206Settings and allows up to 99 instances.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "41F367AE-011D-40A2-9B6F-233A56D7C4B4",
                MaximumInstances = 99,
                Name = "AX206 screen (3.5\")",
                Factory = () => new BitmapDisplayDevice<AX206Settings>(new AX206Settings()),
                Brand = Brands.BrandAX206,
            };

            // Marked IsDeprecated but still yielded like the rest. The object initializer sets
            // IsFixedOrientation before the settings are handed to the display device.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "298E3DE7-C46A-4B2B-8A83-E10CDB0E62CE",
                MaximumInstances = 99,
                Name = "Generic MMF rendering",
                IsDeprecated = true,
                Factory = () => new BitmapDisplayDevice<GenericMMFSettings>(new GenericMMFSettings
                {
                    IsFixedOrientation = true
                }),
                Brand = Brands.BrandUnbranded
            };

            // Capped at 4 instances, where the next entry allows 5 and the generic screens allow
            // 99.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "F8F5C8CE-440D-47CD-9FF8-03ED633EDA70",
                MaximumInstances = 4,
                Name = "Turing Smart Screen (3.5\")",
                Factory = () => new BitmapDisplayDevice<TSSSettings>(new TSSSettings()),
                Brand = Brands.BrandTuringSmartScreen,
            };

            yield return new DeviceDescriptor
            {
                DeviceTypeID = "51D59E53-E4D5-4834-B686-7D49735FDAF7",
                MaximumInstances = 5,
                Name = "Corsair Nexus",
                Factory = () => new BitmapDisplayDevice<CorsairNexusSettings>(new CorsairNexusSettings()),
                Brand = Brands.BrandCorsair
            };


            // The composite's array holds one display and one LED module, both built anew on each
            // Factory call. The LED settings take two JSON paths plus a name string. With
            // MaximumInstances at 1, at most one such composite exists.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "81F803F3-5BE9-43BF-AFCD-0457C7E1B19D",
                MaximumInstances = 1,
                Name = "Bravitia Wheel (GT/Formula)",
                Factory = () => new CompositeDeviceInstance(new CompositableDeviceInstance[]
                {
                        new BitmapDisplayDevice<USBD480SettingsNoLedsNoTouch>(new USBD480SettingsNoLedsNoTouch()),
                        new LedModuleDevice(new BravitiaLedModuleSettings(
                            "PluginsData\\Common\\REXINGRGBLedsSettings.json",
                            "PluginsData\\Common\\BRAVITIAButtonLedsSettings2.json",
                            "BRAVITIA"
                        ))
                }),
                Brand = Brands.BrandBravitia,
            };

            // The DALRATRA screen in this composite has a fixed orientation, unlike the standalone
            // Dalratra entry, and its LED settings come from a shared factory in LedModules.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "7FC7B5E8-EE3B-43F9-AA1F-1CC02CCD2818",
                MaximumInstances = 1,
                Name = "Cube Controls CSX3",
                Factory = () => new CompositeDeviceInstance(new CompositableDeviceInstance[]
                {
                    new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings { IsFixedOrientation = true }),
                    new LedModuleDevice(LedModules.CubeControlsCSX3Factory())
                }),
                Brand = Brands.BrandCubeControls
            };

            // The LedModules factory method runs inside the lambda, so each created device gets
            // the result of a new call rather than a shared settings object.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "CFBC3693-4A0B-4F52-BCEE-E79F26E14B5C",
                MaximumInstances = 1,
                Name = "Cube Controls F-PRO",
                Factory = () => new LedModuleDevice(LedModules.CubeControlsFProFactory()),
                Brand = Brands.BrandCubeControls
            };

            // The generic argument is USBD480Settings, but the object passed is a
            // USBD480SettingsNoTouch, so that type must be assignable to USBD480Settings. Unlike
            // the parameterless USBD480 settings above, its constructor takes an LED settings JSON
            // path.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "83BBEC0B-BED2-4086-844C-8E1E49B52930",
                MaximumInstances = 4,
                Name = "SRH G-Force LCD Pro",
                Factory = () => new BitmapDisplayDevice<USBD480Settings>(new USBD480SettingsNoTouch("PluginsData\\Common\\GforceProRGBLedsSettings.json")),
                Brand = Brands.BrandSRH
            };

        }
    }
}
