/*
 * Lists the USB devices of one hardware brand that the program can detect and drive, as a lazily
 * enumerated sequence of DeviceDescriptor objects. Each descriptor pairs a fixed type GUID, an
 * instance limit and a USBRequest detection rule with a Factory delegate that builds the runtime
 * device only when it is called. Models with a screen get a CompositeDeviceInstance holding a
 * BitmapDisplayDevice, a null middle argument and a LedModuleDevice, along with a
 * ScreenDetectionDescriptor. Screenless models return a bare LedModuleDevice and set no screen
 * detection. Every USBRequest uses vendor id 0x0483, so the product id is what tells the models
 * apart.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SimHub.Plugins.Devices.Regisry
{
    /// <summary>
    /// Implements IDeviceDescriptorsRegistry with a single iterator method and no fields. It keeps
    /// no state between calls, and every enumeration builds fresh descriptor objects.
    /// </summary>
    public class FennovikDevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// Because the body uses yield return, nothing is built until a caller enumerates, and each
        /// pass yields 15 descriptors in the order written. The Factory lambdas run only when
        /// invoked, and each call creates new settings and device objects rather than reusing
        /// earlier ones. Every entry has its own DeviceTypeID literal, so a new entry needs a new
        /// one.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // First screen model: LedSplit(5, 10, 5) adds up to 5 + 10 + 5 = 20, matching
            // LedCount. The options PID 0xCB01 equals the one in DetectionDescriptor below, so a
            // change to one needs the same change in the other. MaximumInstances allows up to 99
            // of these.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "D51F86AC-0909-41B5-8EA8-44D45A6DB9B3",
                MaximumInstances = 99,
                Name = "Fennovik Engineering PDU5",
                Factory = () =>
                {
                    // Every composite entry in this file passes the screen first, null second and
                    // the LED module last. Every display settings object here sets
                    // IsFixedOrientationLegacy to true.
                    return new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings { IsFixedOrientationLegacy = true }),
                        null,
                        new LedModuleDevice(new LedModuleSettings<FennovikPEPDU5Manager>(new LedModuleOptions()
                        {
                            DeviceName = "Fennovik Engineering PDU5",
                            LedCount = 20,
                            VID = 0x0483,
                            PID = 0xCB01,
                            LedSplit = new LedSplit(5, 10, 5),
                        }).EnableSerialNumbers())
                    );
                },
                Brand = Brands.BrandFennovikEngineering,
                DetectionDescriptor = new USBRequest(0x0483, 0xCB01, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };

            // Uses PID 0xCB02 in both the options and DetectionDescriptor. No button fields are
            // set, so this entry uses whatever LedModuleOptions has by default for buttons.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "AB051286-FC8B-4309-98B2-B9DE85F1B802",
                MaximumInstances = 99,
                Name = "Fennovik Engineering PDU7",
                Factory = () =>
                {
                    // This has the same layout as PDU5 but uses a NoTouchDALRATRASettings screen.
                    // LedSplit(4, 12, 4) again sums to the 20 LEDs.
                    return new CompositeDeviceInstance(
                        new BitmapDisplayDevice<NoTouchDALRATRASettings>(new NoTouchDALRATRASettings { IsFixedOrientationLegacy = true }),
                        null,
                        new LedModuleDevice(new LedModuleSettings<FennovikPEPDU7Manager>(new LedModuleOptions()
                        {
                            DeviceName = "Fennovik Engineering PDU7",
                            LedCount = 20,
                            VID = 0x0483,
                            PID = 0xCB02,
                            LedSplit = new LedSplit(4, 12, 4),
                        }).EnableSerialNumbers())
                    );
                },
                Brand = Brands.BrandFennovikEngineering,
                DetectionDescriptor = new USBRequest(0x0483, 0xCB02, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };

            // Adds 25 buttons on top of the 20 LEDs, which are split 4 + 12 + 4 = 20. RawLedCount
            // 71 is a separate total that is set directly, not derived from LedCount. Unlike the
            // two entries above, this one has no EnableSerialNumbers call, though MaximumInstances
            // is still 99.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "152398EE-8353-45F2-8F0A-A5E302B21AB6",
                MaximumInstances = 99,
                Name = "Fennovik Engineering F499",
                Factory = () =>
                {
                    // DefaultButtonsColor is built with Enumerable.Repeat(Color.White, 25), so its
                    // length matches ButtonsCount. Every entry in this file keeps these two
                    // numbers equal, so change them together. The color editor type is set here
                    // through the DefaultButtonsColorEditorType property, whereas most later
                    // entries use the chained SetDefaultButtonsColorEditorType call.
                    return new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings { IsFixedOrientationLegacy = true }),
                        null,
                        new LedModuleDevice(new LedModuleSettings<FennovikF499Manager>(new LedModuleOptions()
                        {
                            DeviceName = "Fennovik Engineering F499",
                            ButtonsCount = 25,
                            DefaultButtonsColor = Enumerable.Repeat(Color.White, 25).ToArray(),
                            RawLedCount = 71,
                            LedCount = 20,
                            VID = 0x0483,
                            PID = 0xCB14,
                            LedSplit = new LedSplit(4, 12, 4),
                            DefaultButtonsColorEditorType = typeof(DefaultColorsEditorFennovikF499)
                        }))
                    );
                },
                Brand = Brands.BrandFennovikEngineering,
                DetectionDescriptor = new USBRequest(0x0483, 0xCB14, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };

            // FlipDisplay = true is set on the screen settings alongside the fixed-orientation
            // flag. The LED strip is split 3 + 10 + 3 = 16, equal to both LedCount and
            // ButtonsCount, with RawLedCount 56 and PID 0xCB18 in both places.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "7D56F6E7-AF5A-4F68-8AB9-9B3A837EBF86",
                MaximumInstances = 99,
                Name = "Fennovik Engineering GTE PRO V3",
                Factory = () =>
                {
                    // Both the type argument and the settings instance are
                    // NoTouchDALRATRASettings, as in the PID 0xCB02 entry. The remaining screen
                    // entries use DALRATRASettings as the type argument.
                    return new CompositeDeviceInstance(
                        new BitmapDisplayDevice<NoTouchDALRATRASettings>(new NoTouchDALRATRASettings { IsFixedOrientationLegacy = true, FlipDisplay = true}),
                        null,
                        new LedModuleDevice(new LedModuleSettings<FennovikGTEPROV3Manager>(new LedModuleOptions()
                        {
                            DeviceName = "Fennovik Engineering GTE PRO V3",
                            ButtonsCount = 16,
                            DefaultButtonsColor = Enumerable.Repeat(Color.White, 16).ToArray(),
                            RawLedCount = 56,
                            LedCount = 16,
                            VID = 0x0483,
                            PID = 0xCB18,
                            LedSplit = new LedSplit(3, 10, 3),
                            DefaultButtonsColorEditorType = typeof(DefaultColorsEditorFennovikGTEPROV3)
                        }))
                    );
                },
                Brand = Brands.BrandFennovikEngineering,
                DetectionDescriptor = new USBRequest(0x0483, 0xCB18, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };

            // Screenless model: no ScreenDetectionDescriptor is set, and the factory returns the
            // LedModuleDevice directly instead of a composite. It has 28 buttons and RawLedCount
            // 64, but neither LedCount nor LedSplit is set.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "DE89E214-E2C9-4644-B47B-9A06FB368A68",
                MaximumInstances = 99,
                Name = "Fennovik Engineering FGT",
                Factory = () =>
                {
                    // The VID and PID in the options repeat 0x0483 and 0xCB15 from
                    // DetectionDescriptor, so keep the two in step if the product id changes.
                    return new LedModuleDevice(new LedModuleSettings<FennovikFGTManager>(new LedModuleOptions()
                    {
                        DeviceName = "Fennovik Engineering FGT",
                        ButtonsCount = 28,
                        DefaultButtonsColor = Enumerable.Repeat(Color.White, 28).ToArray(),
                        RawLedCount = 64,
                        VID = 0x0483,
                        PID = 0xCB15,
                        DefaultButtonsColorEditorType = typeof(DefaultColorsEditorFennovikFGT)
                    }));
                },
                Brand = Brands.BrandFennovikEngineering,
                DetectionDescriptor = new USBRequest(0x0483, 0xCB15, false),
            };

            // MaximumInstances drops to 1 for this entry and the next five, through PID 0xCB12.
            // The options carry no VID or PID, so 0x0483/0xCB13 appear only in
            // DetectionDescriptor. DefaultButtonsColor has 4 entries to match ButtonsCount, not
            // the 3 of EncodersCount.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "D6400A6B-3869-4DF3-8FD4-5D2E46A73901",
                MaximumInstances = 1,
                Name = "Fennovik Engineering LMPH",
                Brand = Brands.BrandFennovikEngineering,
                Factory = () =>
                {
                    // The screen's type argument stays DALRATRASettings but it is built from
                    // NoTouchDALRATRASettings. The LED side uses LMPHLedsSettings rather than a
                    // LedModuleSettings<...Manager> like the other models.
                    return new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new NoTouchDALRATRASettings { IsFixedOrientationLegacy = true, FlipDisplay = true }),
                        null,
                        new LedModuleDevice(new LMPHLedsSettings(new LedModuleOptions()
                        {
                            DeviceName = "Fennovik Engineering LMPH",
                            ButtonsCount = 4,
                            EncodersCount = 3,
                            LedCount = 16,
                            DefaultButtonsColor = Enumerable.Repeat(Color.White, 4).ToArray(),
                            RawLedCount = 40,
                            EncodersColorLabel = "Buttons illumination effects",
                            ButtonsColorLabel = "Encoders lighting",
                            LedSplit = new LedSplit(3, 10, 3),

                        }).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorFennovikEngineeringLMPH)))
                    );
                },
                DetectionDescriptor = new USBRequest(0x0483, 0xCB13, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };

            // EncodersCount is -1 here, unlike the 3 of the entry before, and the same -1 appears
            // in the next two entries. The options again omit VID and PID, so PID 0xCB10 appears
            // only in DetectionDescriptor.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "9B9B2C0A-1CD9-482A-BCD8-E023426A7601",
                MaximumInstances = 1,
                Name = "Fennovik Engineering HYP-R",
                Brand = Brands.BrandFennovikEngineering,
                Factory = () =>
                {
                    // The screen uses DALRATRASettings with FlipDisplay true. The LEDs are split 3
                    // + 10 + 3 = 16, equal to LedCount, alongside 14 buttons and RawLedCount 80.
                    return new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings { IsFixedOrientationLegacy = true, FlipDisplay = true }),
                        null,
                        new LedModuleDevice(new LedModuleSettings<FennovikHYPRManager>(new LedModuleOptions()
                        {
                            DeviceName = "Fennovik Engineering HYP-R",
                            ButtonsCount = 14,
                            LedCount = 16,
                            EncodersCount = -1,
                            DefaultButtonsColor = Enumerable.Repeat(Color.White, 14).ToArray(),
                            RawLedCount = 80,
                            LedSplit = new LedSplit(3, 10, 3)
                        }).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorFennovikEngineeringHYPR)))
                    );
                },
                DetectionDescriptor = new USBRequest(0x0483, 0xCB10, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };

            // Differs from the previous entry only in its GUID, names, manager type, RawLedCount
            // (50 instead of 80) and PID 0xCB16. Both entries share the same default-colors editor
            // type and the same flipped screen settings.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "0D6F8389-E9C3-4D04-9490-471513F1940A",
                MaximumInstances = 1,
                Name = "Fennovik Engineering HYP-R PRO",
                Brand = Brands.BrandFennovikEngineering,
                Factory = () =>
                {
                    return new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings { IsFixedOrientationLegacy = true, FlipDisplay = true }),
                        null,
                        new LedModuleDevice(new LedModuleSettings<FennovikHYPRProManager>(new LedModuleOptions()
                        {
                            DeviceName = "Fennovik Engineering HYP-R PRO",
                            ButtonsCount = 14,
                            LedCount = 16,
                            EncodersCount = -1,
                            DefaultButtonsColor = Enumerable.Repeat(Color.White, 14).ToArray(),
                            RawLedCount = 50,
                            LedSplit = new LedSplit(3, 10, 3)
                        }).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorFennovikEngineeringHYPR)))
                    );
                },
                DetectionDescriptor = new USBRequest(0x0483, 0xCB16, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };

            // Has the same button, encoder and LED values as the PID 0xCB10 entry: 14 buttons,
            // EncodersCount -1, LedCount 16, RawLedCount 80 and a 3 + 10 + 3 split. It differs in
            // its PID 0xCB17 and its own editor type.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "4E7A0F2E-D59C-4785-AF6E-6F6BCC3A79BA",
                MaximumInstances = 1,
                Name = "Fennovik Engineering LMP PRO V2",
                Brand = Brands.BrandFennovikEngineering,
                Factory = () =>
                {
                    // FlipDisplay is not assigned here, unlike the three entries around it, so
                    // this screen keeps the settings object's own value for it.
                    return new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings { IsFixedOrientationLegacy = true }),
                        null,
                        new LedModuleDevice(new LedModuleSettings<FennovikLMPPROV2Manager>(new LedModuleOptions()
                        {
                            DeviceName = "Fennovik Engineering LMP PRO V2",
                            ButtonsCount = 14,
                            LedCount = 16,
                            EncodersCount = -1,
                            DefaultButtonsColor = Enumerable.Repeat(Color.White, 14).ToArray(),
                            RawLedCount = 80,
                            LedSplit = new LedSplit(3, 10, 3)
                        }).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorFennovikEngineeringLMPPROV2)))
                    );
                },
                DetectionDescriptor = new USBRequest(0x0483, 0xCB17, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };

            // The LED strip is split 3 + 14 + 3 = 20, equal to LedCount, with 12 buttons and
            // RawLedCount 76. The options omit VID and PID, so PID 0xCB11 appears only in
            // DetectionDescriptor.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "B7A08660-93EA-45C2-B970-36CE5A83A020",
                MaximumInstances = 1,
                Name = "Fennovik Engineering GTB Pro",
                Brand = Brands.BrandFennovikEngineering,
                Factory = () =>
                {
                    return new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings { IsFixedOrientationLegacy = true, FlipDisplay = true}),
                        null,
                        new LedModuleDevice(new LedModuleSettings<FennovikGTBProManager>(new LedModuleOptions()
                        {
                            DeviceName = "Fennovik Engineering GTB Pro",
                            ButtonsCount = 12,
                            LedCount = 20,
                            DefaultButtonsColor = Enumerable.Repeat(Color.White, 12).ToArray(),
                            RawLedCount = 76,
                            LedSplit = new LedSplit(3, 14, 3),
                        }).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorFennovikEngineeringGTBPro)))
                    );
                },
                DetectionDescriptor = new USBRequest(0x0483, 0xCB11, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };

            // Second screenless model, with only one instance allowed. It has 11 buttons and
            // RawLedCount 50, with no LedCount, no LedSplit and no EnableSerialNumbers call.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "37ECF604-B32D-44DA-851F-3C860ADC98CE",
                MaximumInstances = 1,
                Name = "Fennovik Engineering RALLY",
                Brand = Brands.BrandFennovikEngineering,
                Factory = () =>
                {
                    // LedModuleDevice receives the result of the chained
                    // SetDefaultButtonsColorEditorType call rather than the bare settings object.
                    return new LedModuleDevice(new LedModuleSettings<FennovikRallyManager>(new LedModuleOptions()
                    {
                        DeviceName = "Fennovik Engineering RALLY",
                        ButtonsCount = 11,
                        DefaultButtonsColor = Enumerable.Repeat(Color.White, 11).ToArray(),
                        RawLedCount = 50,
                    }).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorFennovikEngineeringRally)));
                },
                DetectionDescriptor = new USBRequest(0x0483, 0xCB12, false),
            };

            // The remaining four entries, PIDs 0xCB40 to 0xCB42 and 0xCB03, are all screenless,
            // all allow up to 99 instances and all call EnableSerialNumbers.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "8E0C56D9-F3FA-493B-B50D-6313B168027A",
                MaximumInstances = 99,
                Name = "Fennovik Engineering MCP ButtonBox",
                Brand = Brands.BrandFennovikEngineering,
                Factory = () =>
                {
                    // Two calls are chained in order: SetDefaultButtonsColorEditorType first, then
                    // EnableSerialNumbers on its result, and that final value is what
                    // LedModuleDevice receives. The 20 buttons get 20 white defaults, and
                    // RawLedCount is 80.
                    return new LedModuleDevice(new LedModuleSettings<FennovikMCPButtonBoxManager>(new LedModuleOptions()
                    {
                        DeviceName = "Fennovik Engineering MCP ButtonBox",
                        ButtonsCount = 20,
                        DefaultButtonsColor = Enumerable.Repeat(Color.White, 20).ToArray(),
                        RawLedCount = 80,
                    })
                    .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorFennovikEngineeringMCPButtonBox))
                    .EnableSerialNumbers());
                },
                DetectionDescriptor = new USBRequest(0x0483, 0xCB40, false),
            };

            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "CD3779A9-ADB5-4D33-BAB3-16E5079B6C5D",
                MaximumInstances = 99,
                Name = "Fennovik Engineering MCP EncoderBox",
                Brand = Brands.BrandFennovikEngineering,
                Factory = () =>
                {
                    // 3 buttons with 3 white defaults and RawLedCount 24, chained the same way as
                    // the entry above.
                    return new LedModuleDevice(new LedModuleSettings<FennovikMCPEncoderBoxManager>(new LedModuleOptions()
                    {
                        DeviceName = "Fennovik Engineering MCP EncoderBox",
                        ButtonsCount = 3,
                        DefaultButtonsColor = Enumerable.Repeat(Color.White, 3).ToArray(),
                        RawLedCount = 24,
                    })
                    .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorFennovikEngineeringMCPEncoderBox))
                    .EnableSerialNumbers());
                },
                DetectionDescriptor = new USBRequest(0x0483, 0xCB41, false),
            };

            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "A1C82AD2-A007-4D34-96D3-556031BA1579",
                MaximumInstances = 99,
                Name = "Fennovik Engineering MCP IgnitionBox",
                Brand = Brands.BrandFennovikEngineering,
                Factory = () =>
                {
                    // 2 buttons with 2 white defaults and RawLedCount 12; the chain order matches
                    // the two entries above.
                    return new LedModuleDevice(new LedModuleSettings<FennovikMCPIgnitionBoxManager>(new LedModuleOptions()
                    {
                        DeviceName = "Fennovik Engineering MCP IgnitionBox",
                        ButtonsCount = 2,
                        DefaultButtonsColor = Enumerable.Repeat(Color.White, 2).ToArray(),
                        RawLedCount = 12,
                    }).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorFennovikEngineeringMCPIgnitionBox))
                    .EnableSerialNumbers());
                },
                DetectionDescriptor = new USBRequest(0x0483, 0xCB42, false),
            };

            // The only LED entry with no buttons at all: LedCount 8 with a single-argument
            // LedSplit(8), the one split in the file that does not have three parts. Neither
            // RawLedCount nor DefaultButtonsColor is set.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "15F2AE21-6ECA-4597-93E8-A6BB93AE2109",
                MaximumInstances = 99,
                Name = "Fennovik Engineering LED Brows",
                Brand = Brands.BrandFennovikEngineering,
                Factory = () =>
                {
                    // The options give no VID or PID, so PID 0xCB03 appears only in
                    // DetectionDescriptor. EnableSerialNumbers is called directly on the settings,
                    // with no editor type set.
                    return new LedModuleDevice(new LedModuleSettings<FennovikLedBrowsManager>(new LedModuleOptions()
                    {
                        DeviceName = "Fennovik Engineering LED Brows",
                        LedCount = 8,
                        LedSplit = new LedSplit(8)
                    }).EnableSerialNumbers());
                },
                DetectionDescriptor = new USBRequest(0x0483, 0xCB03, false),
            };
        }
    }
}
