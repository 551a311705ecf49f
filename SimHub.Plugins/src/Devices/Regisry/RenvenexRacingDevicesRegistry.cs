using LanleLio.Mapper;
using SimHub.Plugins.OutputPlugins.RenvenexRacing;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Collections.Generic;


namespace SimHub.Plugins.Devices.Regisry
{
    /// <summary>
    /// Publishes the Renvenex Racing dashboards and Artura wheel boards. The Artura SPORT and PRO
    /// each appear twice: as a primary USB variant and as a non-primary wireless variant in the
    /// same VariantGroup.
    /// </summary>
    public class RenvenexRacingDevicesRegistry : IDeviceDescriptorsRegistry
    {

        /// <summary>
        /// Entries are yielded lazily, and each factory lambda runs only when an instance is
        /// created.
        /// </summary>
        [DeviceDescriptorsProvider]
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            //The Device Plugin architecture is such that devices are somewhat standalone
            //Devices can have primary variants, variant group, and variant description
            //Two devices that have the same variant group but are both flagged primary variants are generally exclusive (both use the same USB driver in the case of some Renvenex dashes)
            //When two or more variants exist in a group, UI editor has the option to select them in a toolbar, and help guide the user to enable the one appropriate

            //device can be {n} quantity of monitors or displays attached to the USB port, and alongside a LED strip for that dash
            //where the variants are bitmap display, or led modules up to {n} of them

            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "3799FBB8-51F3-4329-A759-13C3976D6612",//type id of the device
                Name = "Renvenex Racing 4\"/5\" Dashboard", //Name of the device.

                MaximumInstances = 1,//Maximum amount of devices that can be instanciated at once
                Factory = () => // Factory to automatically instanciate respective device
                    new CompositeDeviceInstance(//composite device that allows to plug multiple logical devices to a USB/BT/Serial
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings { IsFixedOrientationLegacy = true }),
                        new LedModuleDevice(new LedModuleSettings<Renvenex45DashboardManager>("-", "Renvenex Racing 4\"/5\" Dashboard", 21).SetLedSplit(
                        new LedSplit(new[] {
                            3, 15, 3
                        })))),
                Brand = Brands.BrandRenvenexRacing, //this will pickup the logo

                DetectionDescriptors = new List<USBRequest>() {
                    new USBRequest(vid: 0x1DD2,pid: 0x1028,false),
                    new USBRequest(vid: 0x1DD2,pid: 0x1029,false),
                    new USBRequest(vid: 0x35EE,pid: 0x1028,false),
                    new USBRequest(vid: 0x35EE,pid: 0x1029,false),
                },

                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub


            };


            // Unlike the other dashboards, this one allows up to 99 instances. It is found through
            // its branded DalraTra screen, revision 0x78a, rather than through a separate USB id.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "4F1DB151-6FC8-4726-A12F-BB6044BB1EB0",//type id of the device
                Name = "Renvenex Racing 8\" Dashboard", //Name of the device.

                MaximumInstances = 99,//Maximum amount of devices that can be instanciated at once
                Factory = () => { // Factory to automatically instanciate respective device

                    // The total of 8 + 18 is passed to FrozenLEDsDALRATRASettings as a single value
                    // of 26. The revision id must match the 0x78a used in both detection
                    // descriptors below.
                    var display = new BitmapDisplayDevice<DALRATRASettings>(
                           new FrozenLEDsDALRATRASettings(8 + 18) { RevisionIds = new List<int> { 0x78a } }
                           );

                    // The LEDs are driven through the display, because BitmapDisplayLedsManager
                    // wraps it. For that reason the display has to be built first. The split 5 +
                    // 16 + 5 adds up to 26, which matches LedCount.
                    var ledsmodulebehind = new LedModuleDevice(
                           new GenericScreenThroughLedModuleSettings(
                           new LedModuleOptions
                           {
                               DeviceName = "Renvenex Racing 8\" Dashboard",
                               LedCount = 26,
                               LedDriver = new BitmapDisplayLedsManager(display),
                               LedSplit = new LedSplit(new[] {
                                        5, 16, 5
                                        })

                           }))
                                .DisablePrimary();

                    // The LED module shares the display instance built above. Creating a second
                    // display here would separate the LEDs from the screen that drives them.
                    return new CompositeDeviceInstance(//composite device that allows to plug multiple logical devices to a USB/BT/Serial
                        display,
                        ledsmodulebehind);
                },
                Brand = Brands.BrandRenvenexRacing, //this will pickup the logo

                ScreenDetectionDescriptor = ScreenUSBRequest.BrandedDalratra(0x78a, false, true),
                DetectionDescriptors = new List<USBRequest>() { ScreenUSBRequest.BrandedDalratra(0x78a, false, true) },
                CanExportAsPreset = false


            };


            // This is the wireless variant, with PID 0x1050. Because it is not primary, the USB
            // variant at 0x1051 in the same group remains the default.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "4656149B-1A08-407E-BFB5-5AF9EEA46193",//type id of the device
                MaximumInstances = 1,//Maximum amount of devices that can be instanciated at once
                Name = "Renvenex Racing Artura SPORT", //Name of the device.
                Factory = () => new RenvenexMcLarenArturaSPORTSCDevice(), // Factory to automatically instanciate respective device
                Brand = Brands.BrandRenvenexRacing, //this will pickup the logo
                DetectionDescriptor = new USBRequest(vid: 0x35EE, pid: 0x1050, false),
                PrimaryVariant = false, //In a group, this variant should not be set as primary variant ! So can be inherited as a secondary device of another device instance
                VariantGroup = "Renvenex Racing Artura SPORT",
                VariantDescription = "Wireless Valravo",
            };

            // This is the wireless PRO variant, with PID 0x1052. It pairs with the primary USB
            // entry at 0x1053 through the shared VariantGroup string, so the two strings must stay
            // identical.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "688A9A7B-C10B-4A69-B6E3-D4A717235F7F",//type id of the device
                MaximumInstances = 1,//Maximum amount of devices that can be instanciated at once
                Name = "Renvenex Racing Artura PRO", //Name of the device.
                Factory = () => new RenvenexMcLarenArturaPROSCDevice(), // Factory to automatically instanciate respective device
                Brand = Brands.BrandRenvenexRacing, //this will pickup the logo
                DetectionDescriptor = new USBRequest(vid: 0x35EE, pid: 0x1052, false),
                PrimaryVariant = false, //In a group, this variant should not be set as primary variant ! So can be inherited as a secondary device of another device instance
                VariantGroup = "Renvenex Racing Artura PRO",
                VariantDescription = "Wireless Valravo",
            };

            // This board has a screen plus 21 LEDs, split 3 + 15 + 3. The 0x1054 passed to the
            // manager has to equal the detection PID. The mapper's final RepeatGroup also assigns
            // 21 LED slots.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "FB95779F-C045-42C0-9D04-C1B3861796EB",
                Name = "Renvenex Racing Artura ULTIMATE",
                MaximumInstances = 1,
                Factory = () =>
                   new CompositeDeviceInstance(new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings { IsFixedOrientationLegacy = true }),
                       new LedModuleDevice(new LedModuleSettings<RenvenexRacingArturaManager>("Renvenex Racing Artura ULTIMATE",
                                   LedCount: 21,
                                   FADECSpeedLimit: 14,
                                   FADECLowFuelLimit: 0,
                                   Colors_Endurance_Generic_Effects: new[] { System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White,
                                   System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White},
                                    null,
                                    new RenvenexRacingArturaManager(0x1054, GetRenvenexRacingMcLarenArturaUltimateMapper()))
                       .SetLedSplit(
                           new LedSplit(new[] {
                            3, 15, 3
                           }))
                   .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorRenvenexRacingMcLarenArturaUltimate)))),

                Brand = Brands.BrandRenvenexRacing, //this will pickup the logo
                DetectionDescriptor = new USBRequest(vid: 0x35EE, pid: 0x1054, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub

            };

            // LedCount is 0 because this board has no LED strip. It reuses the ULTIMATE mapper, so
            // its input layout is assumed to be the same. Manager id 0x1053 equals the detection
            // PID.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "7995FA95-1A85-4C4A-B4A0-C4ED49E2FB96",
                MaximumInstances = 1,
                AllowParentDeviceSettingsInheritence = false, //parent device won't be Artura pro board, but *can* be a SimHub shift light device (like USBRPM Controller V2, Avr USB RPM Controller by Sparks, etc.) 
                Name = "Renvenex Racing Artura PRO",
                Factory = () =>
                   new LedModuleDevice(new LedModuleSettings<RenvenexRacingArturaManager>("Renvenex Racing Artura PRO",
                               LedCount: 0,
                               FADECSpeedLimit: 14,
                               FADECLowFuelLimit: 0,
                               Colors_Endurance_Generic_Effects: new[] { System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White,
                                   System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White},
                                    null,
                                    new RenvenexRacingArturaManager(0x1053, GetRenvenexRacingMcLarenArturaUltimateMapper()))
                   .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorRenvenexRacingMcLarenArturaPro))),

                Brand = Brands.BrandRenvenexRacing, //this will pickup the logo
                DetectionDescriptor = new USBRequest(vid: 0x35EE, pid: 0x1053, false),
                PrimaryVariant = true,
                VariantGroup = "Renvenex Racing Artura PRO",
                VariantDescription = "USB",


            };

            // This is the primary USB SPORT variant. Manager id 0x1051 matches the detection PID,
            // and it also reuses the ULTIMATE mapper.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "A864282D-A05B-44A3-A006-A5BE1A69CBC1",
                MaximumInstances = 1,
                AllowParentDeviceSettingsInheritence = false, //parent device won't be Artura pro board, but *can* be a SimHub shift light device (like USBRPM Controller V2, Avr USB RPM Controller by Sparks, etc.) 
                Name = "Renvenex Racing Artura SPORT",
                PrimaryVariant = true,
                VariantGroup = "Renvenex Racing Artura SPORT",
                VariantDescription = "USB",
                Factory = () =>
                   new LedModuleDevice(new LedModuleSettings<RenvenexRacingArturaManager>("Renvenex Racing Artura SPORT",
                               LedCount: 0,
                               FADECSpeedLimit: 14,
                               FADECLowFuelLimit: 0,
                               Colors_Endurance_Generic_Effects: new[] { System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White,
                                   System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White},
                                    null,
                                    new RenvenexRacingArturaManager(0x1051, GetRenvenexRacingMcLarenArturaUltimateMapper()))
                   .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorRenvenexRacingMcLarenArturaSport))),
                Brand = Brands.BrandRenvenexRacing, //this will pickup the logo
                DetectionDescriptor = new USBRequest(vid: 0x35EE, pid: 0x1051, false)
            };

            // GT4 has its own mapper and a lower FADECSpeedLimit of 12, compared with 14 on the
            // other boards. Manager id 0x1049 equals the detection PID.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "BB8A5358-5AC4-4941-9410-23CA28635F4A",
                MaximumInstances = 1,
                AllowParentDeviceSettingsInheritence = false, //parent device won't be Artura pro board, but *can* be a SimHub shift light device (like USBRPM Controller V2, Avr USB RPM Controller by Sparks, etc.) 
                Name = "Renvenex Racing Artura GT4",
                Factory = () =>
                   new LedModuleDevice(new LedModuleSettings<RenvenexRacingArturaManager>("Renvenex Racing Artura GT4",
                               LedCount: 0,
                               FADECSpeedLimit: 12,
                               FADECLowFuelLimit: 0,
                               Colors_Endurance_Generic_Effects: new[] { System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White,
                                   System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White, System.Drawing.Color.White},
                                    null,
                                    new RenvenexRacingArturaManager(0x1049, GetRenvenexRacingMcLarenArturaGT4Mapper()))
                   .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorRenvenexRacingMcLarenArturaGT4))),

                Brand = Brands.BrandRenvenexRacing, //this will pickup the logo
                DetectionDescriptor = new USBRequest(vid: 0x35EE, pid: 0x1049, false),
            };

        }
        /// <summary>
        /// Mapper entries are read in order, so adding or removing one shifts every entry after it.
        /// The layout is: buttons 0 to 6, then 14 ignored slots, then buttons 7 to 13, then 14 more
        /// ignored slots, then 21 LED slots.
        /// </summary>
        private IPhysicalMapper GetRenvenexRacingMcLarenArturaUltimateMapper()
        {
            return new PhysicalMapper(
                new ButtonMap(0), //Button
                new ButtonMap(1),
                new ButtonMap(2),
                new ButtonMap(3),
                new ButtonMap(4),
                new ButtonMap(5),
                new ButtonMap(6),
                new RepeatGroup(new IgnoreMap(), 14), //Joystick axis
                new ButtonMap(7),
                new ButtonMap(8),
                new ButtonMap(9),
                new ButtonMap(10),
                new ButtonMap(11),
                new ButtonMap(12),
                new ButtonMap(13),
                new RepeatGroup(new IgnoreMap(), 14), //Steering axis
                new RepeatGroup(new LedMap(0), 21) //Leds behind
                );
        }

        /// <summary>
        /// Buttons 0 to 4 come first, then 16 ignored slots, then buttons 7 to 11. Indexes 5 and 6
        /// are never produced, so buttons 7 to 11 keep the same numbers they have in the ULTIMATE
        /// mapper.
        /// </summary>
        private IPhysicalMapper GetRenvenexRacingMcLarenArturaGT4Mapper()
        {
            return new PhysicalMapper(
                new ButtonMap(0), //Button
                new ButtonMap(1),
                new ButtonMap(2),
                new ButtonMap(3),
                new ButtonMap(4),
                new RepeatGroup(new IgnoreMap(), 16), //Joystick axis
                new ButtonMap(7),
                new ButtonMap(8),
                new ButtonMap(9),
                new ButtonMap(10),
                new ButtonMap(11)
                );
        }

    }
}
