/*
 * Supplies the list of GSI hardware definitions. GetDevices lazily yields one DeviceDescriptor per
 * model or model variant, each carrying an ID, detection requests and a Factory lambda that builds
 * the device instance. Models with a screen are built as a CompositeDeviceInstance that pairs a
 * Dalratra or USBD480 bitmap display with an LedModuleDevice; the rest return a bare
 * LedModuleDevice. Variants of one model share a VariantGroup and the same detection requests,
 * with one entry marked primary, and the secondary entries point back to it through
 * ParentDeviceTypeID. Most entries let the serial-number setting raise MaximumInstances from 1 to
 * 99.
 */
using SimHub.Plugins.DataPlugins.RGBMatrixDriver;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SimHub.Plugins.Devices.Regisry
{
    /// <summary>
    /// Keeps no state of its own, so every enumeration of GetDevices builds new descriptor objects.
    /// Callers reach it through IDeviceDescriptorsRegistry.
    /// </summary>
    public class GSIDevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// Because this is an iterator, nothing runs until the sequence is enumerated.
        /// ShowGSISerialNumbers() is read as each descriptor is reached, so MaximumInstances
        /// reflects the setting at enumeration time, not when the registry was created. Descriptors
        /// come out in the order of the yields, and each parent entry is yielded before any entry
        /// that names it in ParentDeviceTypeID.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // Standalone model with no VariantGroup and a single request whose second argument is
            // 4104. Its 17 buttons each default to white, so the colour array length equals
            // ButtonsCount. LedSplit(3, 14, 3) adds up to 3 + 14 + 3 = 20, which is the LedCount,
            // while RawLedCount is given separately as 66. EncodersCount is -1 here, not 0 as on
            // the Interlock.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "EFC17674-559A-44DB-8D24-C6CFD203384D",
                MaximumInstances = LedModuleSettings_Extensions.ShowGSISerialNumbers() ? 99 : 1,
                Name = "GSI Formula Pro Elite V2",
                Brand = Brands.BrandGomezSimIndustries,
                Factory = () =>
                {
                    // Combines a Dalratra screen, kept in fixed legacy orientation, with the LED and
                    // button module. The factory builds fresh instances on every call.
                    return new CompositeDeviceInstance(new CompositableDeviceInstance[]
                    {
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings()
                        {
                            IsFixedOrientationLegacy = true
                        }),
                        new LedModuleDevice(
                            new LedModuleSettings<GSIGSIFormulaProEliteV2Manager>(
                            new LedModuleOptions
                            {
                                DeviceName = "GSI Formula Pro Elite V2",
                                ButtonsCount = 17,
                                LedCount = 20,
                                EncodersCount = -1,
                                DefaultButtonsColor = Enumerable.Repeat(Color.White, 17).ToArray(),
                                DefaultEncodersColor = null,
                                RawLedCount = 66,
                                LedSplit = new LedSplit(3, 14, 3)
                            }).SetDefaultButtonsColorEditorType<LedModuleSettings<GSIGSIFormulaProEliteV2Manager>>(typeof(DefaultColorsEditorGSIFormulaProEliteV2))
                            .EnableGSISerialNumbers<LedModuleSettings<GSIGSIFormulaProEliteV2Manager>>())
                    });
                },                
                DetectionDescriptor = new USBRequest(13817, 4104),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };

            // Primary and recommended entry of the GSIGT-MAX32 group. Its LED settings come
            // prebuilt from LedModules.GSIGTMaxFactory() and only gain serial-number support here.
            // It shares USBRequest(13817, 4100) with the Advanced entry below, so VariantGroup,
            // PrimaryVariant and IsRecommendedVariant are what tell the two apart. That entry
            // names this DeviceTypeID as its ParentDeviceTypeID, so the two strings must stay
            // equal.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "F3D8503D-9234-4A44-B842-802C9A8552ED",
                MaximumInstances = LedModuleSettings_Extensions.ShowGSISerialNumbers() ? 99 : 1,
                IsDeprecated = false,
                Name = "GSI GT-MAX32",
                Brand = Brands.BrandGomezSimIndustries,
                Factory = () => new CompositeDeviceInstance(new CompositableDeviceInstance[]
                {
                    new BitmapDisplayDevice<DALRATRASettings>(
                        new DALRATRASettings()
                        {
                            IsFixedOrientationLegacy = true
                        }
                    ),
                    new LedModuleDevice(
                        LedModules.GSIGTMaxFactory()
                        .EnableGSISerialNumbers<LedModuleSettings<GSIGTMax32LabManager>>()
                    )
                }),
                VariantGroup = "GSIGT-MAX32",
                PrimaryVariant = true,
                VariantDescription = Brands.SimpleVariant,
                IsRecommendedVariant = true,
                DetectionDescriptor = new USBRequest(13817, 4100),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };
            
            // Deprecated variant of the GT-MAX32 that uses the _Raw manager. Its settings come
            // from the three-argument constructor ("-", the device name, 76) instead of an
            // options-based layout. AllowParentDeviceSettingsInheritence is false, so it does not
            // take over the simple variant's settings. The screen half is built the same way as in
            // its parent.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "3805B7BC-0587-4458-9AB9-0B9BDCD25377",
                ParentDeviceTypeID = "F3D8503D-9234-4A44-B842-802C9A8552ED",
                MaximumInstances = LedModuleSettings_Extensions.ShowGSISerialNumbers() ? 99 : 1,
                AllowParentDeviceSettingsInheritence = false,
                Name = "GSI GT-MAX32 (Advanced)",
                IsDeprecated = true,
                Factory = () => new CompositeDeviceInstance(new CompositableDeviceInstance[]
                {
                    new BitmapDisplayDevice<DALRATRASettings>(
                        new DALRATRASettings()
                        {
                            IsFixedOrientationLegacy = true
                        }
                    ),
                    new LedModuleDevice(
                        new LedModuleSettings<GSIGTMax32LabManager_Raw>(
                            "-",
                            "GSI GT-MAX32",
                            76
                        ).EnableGSISerialNumbers<LedModuleSettings<GSIGTMax32LabManager_Raw>>()
                    )
                }),
                Brand = Brands.BrandGomezSimIndustries,
                VariantGroup = "GSIGT-MAX32",
                PrimaryVariant = false,
                VariantDescription = Brands.AdvancedVariant,
                DetectionDescriptor = new USBRequest(13817, 4100),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };


            // Primary and recommended Hyper P1 variant. The LED layout comes from
            // LedModules.GSIHyperP1Factory(), and the screen is found through the Dalratra
            // parent-hub request.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "8562E400-8AC8-4A35-98B2-AD05B17339DD",
                MaximumInstances = LedModuleSettings_Extensions.ShowGSISerialNumbers() ? 99 : 1,
                IsDeprecated = false,
                Name = "GSI Hyper P1",
                Brand = Brands.BrandGomezSimIndustries,
                Factory = () => new CompositeDeviceInstance(new CompositableDeviceInstance[]
                {
                    new BitmapDisplayDevice<DALRATRASettings>(
                        new DALRATRASettings()
                        {
                            IsFixedOrientationLegacy = true
                        }
                    ),
                    new LedModuleDevice(
                        LedModules.GSIHyperP1Factory()
                        .EnableGSISerialNumbers<LedModuleSettings>()
                    )
                }),
                VariantGroup = "GSIHyperP1",
                PrimaryVariant = true,
                VariantDescription = Brands.SimpleVariant,
                IsRecommendedVariant = true,
                DetectionDescriptor = new USBRequest(13817, 4101),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };

            // LED-only device. Factory returns the LedModuleDevice directly instead of a
            // CompositeDeviceInstance, so there is no ScreenDetectionDescriptor. It has no
            // VariantGroup and is matched only through the request with 4103.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "9BFB0C71-BAC9-4442-95E0-A2B3C9914401",
                MaximumInstances = LedModuleSettings_Extensions.ShowGSISerialNumbers() ? 99 : 1,
                IsDeprecated = false,
                Name = "GSI Hyper SL",
                Brand = Brands.BrandGomezSimIndustries,
                Factory = () => new LedModuleDevice(
                        LedModules.GSIHyperSLFactory()
                        .EnableGSISerialNumbers<LedModuleSettings>()
                    ),
                DetectionDescriptor = new USBRequest(13817, 4103),
            };


            // Also LED-only, and built from explicit options like the Formula Pro Elite V2.
            // LedSplit(3, 10, 3) totals 16, matching LedCount, and the 17 white default button
            // colours match ButtonsCount; RawLedCount is 62. Unlike the V2 entry,
            // SetDefaultButtonsColorEditorType and EnableGSISerialNumbers are called here without
            // an explicit type argument.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "DEC2C70A-4AA1-4E78-A022-2EEFE13C8A9A",
                MaximumInstances = LedModuleSettings_Extensions.ShowGSISerialNumbers() ? 99 : 1,
                IsDeprecated = false,
                Name = "GSI GXL V2",
                Brand = Brands.BrandGomezSimIndustries,
                Factory = () => new LedModuleDevice(
                        new LedModuleSettings<GSISimOSGXLV2Manager>(
                            new LedModuleOptions
                            {
                                DeviceName = "GSI GXL V2",
                                ButtonsCount = 17,
                                LedCount = 16,
                                EncodersCount = -1,
                                DefaultButtonsColor = Enumerable.Repeat(Color.White, 17).ToArray(),
                                DefaultEncodersColor = null,
                                RawLedCount = 62,
                                LedSplit = new LedSplit(3, 10, 3)
                            }).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorGSIGXLV2))
                            .EnableGSISerialNumbers()
                    ),
                DetectionDescriptor = new USBRequest(13817, 4105),
            };

            // Deprecated _Raw counterpart of the Hyper P1. Its ParentDeviceTypeID equals the Hyper
            // P1 DeviceTypeID, and it shares that model's 4101 request and GSIHyperP1 group. Its
            // raw settings take ledCount 88 by name. IsDeprecated is set near the end of the
            // initializer, which has the same effect as setting it first because it is assigned
            // only once.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "66D962E7-17D7-41EF-98F3-6444689CCB57",
                ParentDeviceTypeID = "8562E400-8AC8-4A35-98B2-AD05B17339DD",
                MaximumInstances = LedModuleSettings_Extensions.ShowGSISerialNumbers() ? 99 : 1,
                AllowParentDeviceSettingsInheritence = false,
                Name = "GSI Hyper P1 (Advanced)",
                Factory = () => new CompositeDeviceInstance(new CompositableDeviceInstance[]
                {
                    new BitmapDisplayDevice<DALRATRASettings>(
                        new DALRATRASettings()
                        {
                            IsFixedOrientationLegacy = true
                        }
                    ),
                    new LedModuleDevice(
                        new LedModuleSettings<GSISimOSHyperP1Manager_Raw>(
                            "-",
                            "GSI Hyper P1",
                            ledCount: 88
                            ).EnableGSISerialNumbers<LedModuleSettings<GSISimOSHyperP1Manager_Raw>>()
                    )
                }),
                Brand = Brands.BrandGomezSimIndustries,
                VariantGroup = "GSIHyperP1",
                PrimaryVariant = false,
                IsDeprecated = true,
                VariantDescription = Brands.AdvancedVariant,
                DetectionDescriptor = new USBRequest(13817, 4101),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };

            // Primary of the Formula Pro Elite group. Both entries in this group fix
            // MaximumInstances at 1 whatever the serial-number setting is, and neither calls
            // EnableGSISerialNumbers. The options set only the name, 16 LEDs and a single 16-LED
            // segment, so buttons and encoders keep whatever LedModuleOptions defaults to. It uses
            // DetectionDescriptors, a list, so a request with either 2457 or 4099 applies.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "7DDA28D7-70B8-4AD5-9A62-ED4F7E011EBA",
                MaximumInstances = 1,
                Name = "GSI Formula Pro Elite",
                Brand = Brands.BrandGomezSimIndustries,
                Factory = () => new CompositeDeviceInstance(new CompositableDeviceInstance[]
                {
                    new BitmapDisplayDevice<DALRATRASettings>(
                        new DALRATRASettings()
                        {
                            IsFixedOrientationLegacy = true
                        }
                    ),
                    new LedModuleDevice(
                        new LedModuleSettings<GSIFormulaProEliteWrap>(
                            new LedModuleOptions()
                            {
                                DeviceName = "GSI Formula Pro Elite",
                                LedCount = 16,
                                LedSplit = new LedSplit(16)
                            })
                    )
                }),
                VariantGroup = "GSI Formula Pro Elite",
                PrimaryVariant = true,
                VariantDescription = "Dalratra screen, built after May 2022",
                IsRecommendedVariant = true,
                DetectionDescriptors = new System.Collections.Generic.List<USBRequest>
                {
                    new USBRequest(13817, 2457),
                    new USBRequest(13817, 4099)
                },
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };


            // Older Formula Pro Elite with a USBD480 screen. It lists the same two product IDs as
            // the Dalratra variant and has no ScreenDetectionDescriptor. Unlike the advanced
            // variants, it inherits its parent's settings, and its LED setup (16 LEDs, one split
            // of 16) is kept identical to the parent's.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "416312A1-7E0C-4286-A9F5-DCDB790926EE",
                ParentDeviceTypeID="7DDA28D7-70B8-4AD5-9A62-ED4F7E011EBA",
                MaximumInstances = 1,
                AllowParentDeviceSettingsInheritence = true,
                Name = "GSI Formula Pro Elite (USBD480)",
                Brand = Brands.BrandGomezSimIndustries,
                Factory = () => new CompositeDeviceInstance(new CompositableDeviceInstance[]
                {
                    new BitmapDisplayDevice<USBD480SettingsNoLeds>(
                        new USBD480SettingsNoLeds()
                        {
                            IsFixedOrientationLegacy = true,
                            EnableTouch = false
                        }
                    ),
                    new LedModuleDevice(
                        new LedModuleSettings<GSIFormulaProEliteWrap>(
                            "-",
                            "GSI Formula Pro Elite",
                            ledCount: 16
                        ).SetLedSplit(new LedSplit(16))
                    )
                }),
                VariantGroup = "GSI Formula Pro Elite",
                PrimaryVariant = false,
                VariantDescription = "USBD480 screen, built before May 2022",
                DetectionDescriptors = new System.Collections.Generic.List<USBRequest>
                {
                    new USBRequest(13817, 2457),
                    new USBRequest(13817, 4099)
                }
            };

            // Primary and recommended entry of the GSI X-29 group, with an LED module only. It
            // uses the named-argument constructor: ledCount is 0 while rawLedCount is 20, and
            // buttonsCount 10 is matched by 10 white default colours. driver and
            // defaultEncodersColor are passed as null. The button-colour editor type is set
            // through the generic SetDefaultButtonsColorEditorType before serial-number support is
            // enabled.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "C9AC6C57-151A-4DFE-AB20-8CED12F48D63",
                ParentDeviceTypeID = "C9AC6C57-151A-4DFE-AB20-8CED12F48D63",
                MaximumInstances = SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules.LedModuleSettings_Extensions.ShowGSISerialNumbers() ? 99 : 1,
                AllowParentDeviceSettingsInheritence = false,
                Name = "GSI X-29",
                Brand = Brands.BrandGomezSimIndustries,
                Factory = () => new LedModuleDevice(
                        new LedModuleSettings<GSISimOSX29>(
                            deviceName: "GSI X-29",
                            ledCount: 0,
                            buttonsCount: 10,
                            encodersCount: 0,
                            defaultButtonsColor: Enumerable.Repeat(Color.White, 10).ToArray(),
                            defaultEncodersColor: null,
                            driver: null,
                            rawLedCount: 20
                        ).SetDefaultButtonsColorEditorType<LedModuleSettings<GSISimOSX29>>(typeof(DefaultColorsEditorGSIX29)).EnableGSISerialNumbers()
                    ),
                DetectionDescriptor = new USBRequest(13817, 4102),
                VariantGroup = "GSI X-29",
                PrimaryVariant = true,
                VariantDescription = Brands.SimpleVariant,
                IsRecommendedVariant = true
            };

            // Deprecated variant of the X-29 that uses the _Raw manager. It is linked to the X-29
            // by ParentDeviceTypeID and shares the 4102 request, so the VariantGroup flags decide
            // between them. It passes its own name and the positional values 0 and 20 to the _Raw
            // settings constructor and keeps serial-number support.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "1507053C-2182-48DD-B76D-D485EEBEA93E",
                ParentDeviceTypeID = "C9AC6C57-151A-4DFE-AB20-8CED12F48D63",
                MaximumInstances = LedModuleSettings_Extensions.ShowGSISerialNumbers() ? 99 : 1,
                AllowParentDeviceSettingsInheritence = false,
                IsDeprecated = true,
                Name = "GSI X-29 (Advanced)",
                Brand = Brands.BrandGomezSimIndustries,
                Factory = () => new LedModuleDevice(
                        new LedModuleSettings<GSISimOSX29_Raw>(
                            "GSI X-29 (Advanced)",
                            0,
                            20
                        ).EnableGSISerialNumbers()
                    ),
                DetectionDescriptor = new USBRequest(13817, 4102),
                VariantGroup = "GSI X-29",
                PrimaryVariant = false,
                VariantDescription = Brands.AdvancedVariant,
                IsRecommendedVariant = false
            };

            // LED module with an RGB matrix: DeviceKind.Matrix5x7, RGBMatrix enabled and rotation
            // disabled. LedSplit(4, 15, 4) sums to 23, matching LedCount, with 90 raw LEDs. The
            // default-colour editor type is set inside the options rather than through
            // SetDefaultButtonsColorEditorType as on the other models. It has no variants, and it
            // is the only entry whose USBRequest takes a third argument, false.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "E059A683-A907-49FE-9F10-9D9D0E62149D",
                MaximumInstances = LedModuleSettings_Extensions.ShowGSISerialNumbers() ? 99 : 1,
                Name = "GSI Interlock",
                Brand = Brands.BrandGomezSimIndustries,
                Factory = () => new LedModuleDevice(
                        new LedModuleSettings<GSISimOSInterlock>(
                            new LedModuleOptions
                            {
                                DeviceName = "GSI Interlock",
                                LedCount = 23,
                                ButtonsCount = 14,
                                EncodersCount = 0,
                                RGBMatrixDeviceKind = DeviceKind.Matrix5x7,
                                RGBMatrix = true,
                                EnableRGBMatrixRotation = false,
                                RawLedCount = 90,
                                LedSplit = new LedSplit(4, 15, 4),
                                DefaultButtonsColorEditorType = typeof(DefaultColorsEditorGSIInterlock),
                                DefaultButtonsColor = new Color[] { }
                            })
                            .EnableGSISerialNumbers()
                    ),
                DetectionDescriptor = new USBRequest(13817, 4112, false)
            };
        }
    }
}
