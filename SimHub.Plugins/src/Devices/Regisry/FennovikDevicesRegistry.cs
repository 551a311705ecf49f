/*
 * Declares the device catalogue for one brand as a registry whose single method lazily yields
 * fifteen DeviceDescriptor objects, one per model. Each descriptor pairs a USBRequest detection
 * descriptor with a Factory lambda. The lambda constructs new settings and device objects every
 * time it is invoked, so instances share no state with each other or across entries. Nine models
 * combine a BitmapDisplayDevice screen and a LedModuleDevice inside a CompositeDeviceInstance and
 * also set a ScreenDetectionDescriptor. The other six build a LedModuleDevice alone and leave that
 * descriptor unset. No entry refers to another, and yield order is the only ordering among them.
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
    /// Implements IDeviceDescriptorsRegistry with no fields or constructor logic, so an instance
    /// holds no state and every call to GetDevices starts from the same fixed data. Several rules
    /// hold across all fifteen entries: every USBRequest takes 1155 as its first argument and a
    /// second argument used by no other entry, every MaximumInstances is 99, and every DeviceTypeID
    /// GUID differs from the rest. Adding a model means adding one more yield return with a new
    /// GUID and a new second USBRequest argument.
    /// </summary>
    public class FennovikDevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// Written as an iterator, so nothing is built until the caller enumerates, and each
        /// enumeration constructs new descriptor objects rather than returning cached ones. A
        /// caller that stops after the third item never creates the remaining twelve. Every LED
        /// options block keeps two counts in step. DefaultButtonsColor is built with
        /// Enumerable.Repeat using the same number as ButtonsCount. Where LedSplit is given, its
        /// parts add up to LedCount, for example 5 + 10 + 5 = 20 on the first entry. Changing one
        /// side of either pair without the other breaks that agreement.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
                                // Screen plus LED module with 20 LEDs split 5 + 10 + 5 and no
                                // buttons, so no default colour array or colour editor is set. The
                                // screen keeps the fixed legacy orientation without FlipDisplay.
                                // The options repeat 1155/51969, the same pair passed to
                                // USBRequest, so a change to one must be made to the other.
                                yield return new DeviceDescriptor
            {
                DeviceTypeID = "D51F86AC-0909-41B5-8EA8-44D45A6DB9B3",
                MaximumInstances = 99,
                Name = "Fennovik Engineering PDU5",
                Factory = () => new CompositeDeviceInstance(
                    new BitmapDisplayDevice<DALRATRASettings>(
                        new DALRATRASettings { IsFixedOrientationLegacy = true }),
                    new LedModuleDevice(new LedModuleSettings<FennovikPEPDU5Manager>(new LedModuleOptions
                    {
                        DeviceName = "Fennovik Engineering PDU5",
                        LedCount = 20,

                        VID = 1155,
                        PID = 51969,

                        LedSplit = new LedSplit(5, 10, 5)
                    }).EnableSerialNumbers())
                ),

                Brand = Brands.BrandFennovikEngineering,
				DetectionDescriptor = new USBRequest(1155, 51969),
				ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub,
            };
            // Same LED total as the PDU5 (20), but split 4 + 12 + 4, and the screen takes
            // NoTouchDALRATRASettings. The options' pair 1155/51970 must match the USBRequest below.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "AB051286-FC8B-4309-98B2-B9DE85F1B802",
                MaximumInstances = 99,
                Name = "Fennovik Engineering PDU7",
                Factory = () => new CompositeDeviceInstance(
                    new BitmapDisplayDevice<NoTouchDALRATRASettings>(
                        new NoTouchDALRATRASettings() { IsFixedOrientationLegacy = true }),
                    new LedModuleDevice(new LedModuleSettings<FennovikPEPDU7Manager>(new LedModuleOptions
                    {
                        DeviceName = "Fennovik Engineering PDU7",
                        LedCount = 20,

                        VID = 1155,
                        PID = 51970,
                        LedSplit = new LedSplit(4, 12, 4)
                    }).EnableSerialNumbers())
                ),

                Brand = Brands.BrandFennovikEngineering,
				DetectionDescriptor = new USBRequest(1155, 51970),
				ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub,
            };
            // Its 25 buttons each default to white through a 25-element array. RawLedCount 71 is
            // given separately from LedCount 20, which splits 4 + 12 + 4, and the two values
            // differ here. The colour editor type is set through the DefaultButtonsColorEditorType
            // property, whereas later entries pass it through SetDefaultButtonsColorEditorType
            // before EnableSerialNumbers. The options pair 1155/51988 matches the USBRequest.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "152398EE-8353-45F2-8F0A-A5E302B21AB6",
                MaximumInstances = 99,
                Name = "Fennovik Engineering F499",
                Factory = () => new CompositeDeviceInstance(
                    new BitmapDisplayDevice<DALRATRASettings>(
                        new DALRATRASettings { IsFixedOrientationLegacy = true }),
                    new LedModuleDevice(new LedModuleSettings<FennovikF499Manager>(new LedModuleOptions
                    {
                        DeviceName = "Fennovik Engineering F499",

                        ButtonsCount = 25,
                        DefaultButtonsColor = Enumerable.Repeat<Color>(Color.White, 25).ToArray(),

                        RawLedCount = 71,
                        LedCount = 20,

                        VID = 1155,
                        PID = 51988,

                        LedSplit = new LedSplit(4, 12, 4),
                        DefaultButtonsColorEditorType = typeof(DefaultColorsEditorFennovikF499)
                    }).EnableSerialNumbers())
                ),

                Brand = Brands.BrandFennovikEngineering,
                DetectionDescriptor = new USBRequest(1155, 51988),
				ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub,
            };

            // Sixteen is used throughout: 16 buttons, 16 default colours and LedCount 16 = 3 + 10
            // + 3. FlipDisplay is set on top of the fixed legacy orientation, and the screen takes
            // NoTouchDALRATRASettings, as on the PDU7.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "7D56F6E7-AF5A-4F68-8AB9-9B3A837EBF86",
                MaximumInstances = 99,
                Name = "Fennovik Engineering GTE PRO V3",
                Factory = () => new CompositeDeviceInstance(
                    new BitmapDisplayDevice<NoTouchDALRATRASettings>(
                        new NoTouchDALRATRASettings() { IsFixedOrientationLegacy = true, FlipDisplay = true }),
                    new LedModuleDevice(new LedModuleSettings<FennovikGTEPROV3Manager>(new LedModuleOptions
                    {
                        DeviceName = "Fennovik Engineering GTE PRO V3",

                        ButtonsCount = 16,
                        DefaultButtonsColor = Enumerable.Repeat<Color>(Color.White, 16).ToArray(),
                        RawLedCount = 56,
                        LedCount = 16,
                        VID = 1155,
                        PID = 51992,
                        LedSplit = new LedSplit(3, 10, 3),
                        DefaultButtonsColorEditorType = typeof(DefaultColorsEditorFennovikGTEPROV3)
                    }).EnableSerialNumbers())
                ),

                Brand = Brands.BrandFennovikEngineering,
                DetectionDescriptor = new USBRequest(1155, 51992),
				ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub,
            };

            // First of the six LED-only entries: Factory returns a bare LedModuleDevice with no
            // CompositeDeviceInstance, and the descriptor sets no ScreenDetectionDescriptor. It
            // has 28 buttons with 28 white defaults and RawLedCount 64 but neither LedCount nor
            // LedSplit, so the split-sum rule does not apply. VID and PID sit in the options as
            // 1155/51989 and match USBRequest.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "DE89E214-E2C9-4644-B47B-9A06FB368A68",
                MaximumInstances = 99,
                Name = "Fennovik Engineering FGT",
                Factory = () => new LedModuleDevice(new LedModuleSettings<FennovikFGTManager>(new LedModuleOptions
                {
                    DeviceName = "Fennovik Engineering FGT",

                    ButtonsCount = 28,
                    DefaultButtonsColor = Enumerable.Repeat<Color>(Color.White, 28).ToArray(),

                    RawLedCount = 64,
                    VID = 1155,
                    PID = 51989,
                    DefaultButtonsColorEditorType = typeof(DefaultColorsEditorFennovikFGT)
                }).EnableSerialNumbers()),

                Brand = Brands.BrandFennovikEngineering,
                DetectionDescriptor = new USBRequest(1155, 51989)
            };
            // The display is typed BitmapDisplayDevice<DALRATRASettings> but receives a
            // NoTouchDALRATRASettings, which compiles only because that type is assignable to
            // DALRATRASettings. The LED options set no VID or PID, so the pair appears only in
            // USBRequest(1155, 51987). LedSplit 3 + 10 + 3 adds up to LedCount 16, and the four
            // default colours match ButtonsCount 4.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "D6400A6B-3869-4DF3-8FD4-5D2E46A73901",
                MaximumInstances = 99,
                Name = "Fennovik Engineering LMPH",
                Brand = Brands.BrandFennovikEngineering,
                Factory = () => new CompositeDeviceInstance(
                    new BitmapDisplayDevice<DALRATRASettings>(
                        new NoTouchDALRATRASettings() { IsFixedOrientationLegacy = true, FlipDisplay = true }),
                    new LedModuleDevice(new LMPHLedsSettings(new LedModuleOptions
                    {
                        DeviceName = "Fennovik Engineering LMPH",

                        ButtonsCount = 4,
                        EncodersCount = 3,
                        LedCount = 16,
                        DefaultButtonsColor = Enumerable.Repeat<Color>(Color.White, 4).ToArray(),
                        RawLedCount = 40,

                        EncodersColorLabel = "Buttons illumination effects",
                        ButtonsColorLabel = "Encoders lighting",

                        LedSplit = new LedSplit(3, 10, 3)
                    }).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorFennovikEngineeringLMPH))
                    .EnableSerialNumbers())
                    ),
                DetectionDescriptor = new USBRequest(1155, 51987),
				ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub,
            };

            // EncodersCount is set to -1 here and in the next two entries, against the 3 given to
            // the LMPH above. Fourteen buttons get fourteen white defaults, LedCount 16 splits 3 +
            // 10 + 3, and RawLedCount is 80. The options carry no VID or PID, so 1155/51984
            // appears only in USBRequest. The screen sets FlipDisplay on top of the fixed legacy
            // orientation.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "9B9B2C0A-1CD9-482A-BCD8-E023426A7601",
                MaximumInstances = 99,
                Name = "Fennovik Engineering HYP-R",
                Brand = Brands.BrandFennovikEngineering,
                Factory = () => new CompositeDeviceInstance(
                    new BitmapDisplayDevice<DALRATRASettings>(
                        new DALRATRASettings() { IsFixedOrientationLegacy = true, FlipDisplay = true }),
                    new LedModuleDevice(new LedModuleSettings<FennovikHYPRManager>(new LedModuleOptions
                    {
                        DeviceName = "Fennovik Engineering HYP-R",

                        ButtonsCount = 14,
                        LedCount = 16,
                        EncodersCount = -1,
                        DefaultButtonsColor = Enumerable.Repeat<Color>(Color.White, 14).ToArray(),

                        RawLedCount = 80,
                        LedSplit = new LedSplit(3, 10, 3)
                    }).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorFennovikEngineeringHYPR))
                    .EnableSerialNumbers())
                    ),
                DetectionDescriptor = new USBRequest(1155, 51984),
				ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub,
            };

            // Differs from the HYP-R only in PID 51990, FennovikHYPRProManager and RawLedCount 50.
            // The default-colour editor type is the same one.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "0D6F8389-E9C3-4D04-9490-471513F1940A",
                MaximumInstances = 99,
                Name = "Fennovik Engineering HYP-R PRO",
                Brand = Brands.BrandFennovikEngineering,
                Factory = () => new CompositeDeviceInstance(
                    new BitmapDisplayDevice<DALRATRASettings>(
                        new DALRATRASettings() { IsFixedOrientationLegacy = true, FlipDisplay = true }),
                    new LedModuleDevice(new LedModuleSettings<FennovikHYPRProManager>(new LedModuleOptions
                    {
                        DeviceName = "Fennovik Engineering HYP-R PRO",

                        ButtonsCount = 14,
                        LedCount = 16,
                        EncodersCount = -1,
                        DefaultButtonsColor = Enumerable.Repeat<Color>(Color.White, 14).ToArray(),

                        RawLedCount = 50,
                        LedSplit = new LedSplit(3, 10, 3)
                    }).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorFennovikEngineeringHYPR))
                    .EnableSerialNumbers())
                    ),
                DetectionDescriptor = new USBRequest(1155, 51990),
				ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub,
            };

            // Same LED layout as the HYP-R: 14 buttons, LedCount 16 as 3 + 10 + 3, EncodersCount
            // -1 and RawLedCount 80. The screen omits FlipDisplay and keeps only the fixed legacy
            // orientation, and the entry has its own manager and editor types. Detection uses
            // 1155/51991, which again appears only in USBRequest.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "4E7A0F2E-D59C-4785-AF6E-6F6BCC3A79BA",
                MaximumInstances = 99,
                Name = "Fennovik Engineering LMP PRO V2",
                Brand = Brands.BrandFennovikEngineering,
                Factory = () => new CompositeDeviceInstance(
                    new BitmapDisplayDevice<DALRATRASettings>(
                        new DALRATRASettings() { IsFixedOrientationLegacy = true }),
                    new LedModuleDevice(new LedModuleSettings<FennovikLMPPROV2Manager>(new LedModuleOptions
                    {
                        DeviceName = "Fennovik Engineering LMP PRO V2",

                        ButtonsCount = 14,
                        LedCount = 16,
                        EncodersCount = -1,
                        DefaultButtonsColor = Enumerable.Repeat<Color>(Color.White, 14).ToArray(),
                        RawLedCount = 80,

                        LedSplit = new LedSplit(3, 10, 3)
                    }).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorFennovikEngineeringLMPPROV2))
                    .EnableSerialNumbers())
                    ),
                DetectionDescriptor = new USBRequest(1155, 51991),
				ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub,
            };

            // Twelve buttons with twelve white defaults and LedCount 20 split 3 + 14 + 3, a wider
            // middle part than the 16-LED entries with the same 3-LED ends. RawLedCount is 76. No
            // EncodersCount is set, unlike the three entries above. The screen is flipped, and
            // 1155/51985 is given only to USBRequest.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "B7A08660-93EA-45C2-B970-36CE5A83A020",
                MaximumInstances = 99,
                Name = "Fennovik Engineering GTB Pro",
                Brand = Brands.BrandFennovikEngineering,
                Factory = () => new CompositeDeviceInstance(
                    new BitmapDisplayDevice<DALRATRASettings>(
                        new DALRATRASettings() { IsFixedOrientationLegacy = true, FlipDisplay = true }),
                    new LedModuleDevice(new LedModuleSettings<FennovikGTBProManager>(new LedModuleOptions
                    {
                        DeviceName = "Fennovik Engineering GTB Pro",

                        ButtonsCount = 12,
                        LedCount = 20,
                        DefaultButtonsColor = Enumerable.Repeat<Color>(Color.White, 12).ToArray(),

                        RawLedCount = 76,
                        LedSplit = new LedSplit(3, 14, 3)
                    }).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorFennovikEngineeringGTBPro))
                    .EnableSerialNumbers())
                    ),
                DetectionDescriptor = new USBRequest(1155, 51985),
				ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub,
            };


            // LED-only like the FGT, with no screen and no ScreenDetectionDescriptor. It has 11
            // buttons with 11 white defaults and RawLedCount 50, and no LedCount or LedSplit.
            // Unlike the FGT, the options hold no VID or PID, so 1155/51986 is set only in
            // USBRequest.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "37ECF604-B32D-44DA-851F-3C860ADC98CE",
                MaximumInstances = 99,
                Name = "Fennovik Engineering RALLY",
                Brand = Brands.BrandFennovikEngineering,
                Factory = () => new LedModuleDevice(new LedModuleSettings<FennovikRallyManager>(new LedModuleOptions
                {
                    DeviceName = "Fennovik Engineering RALLY",

                    ButtonsCount = 11,
                    DefaultButtonsColor = Enumerable.Repeat<Color>(Color.White, 11).ToArray(),

                    RawLedCount = 50,
                }).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorFennovikEngineeringRally))
                .EnableSerialNumbers()),
                DetectionDescriptor = new USBRequest(1155, 51986),
            };

            // First of three LED-only entries built the same way. Each gives ButtonsCount, an
            // equal-length white default array, RawLedCount and an editor type, with consecutive
            // second USBRequest arguments 52032, 52033 and 52034 that appear only in USBRequest.
            // This one has 20 buttons and RawLedCount 80.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "8E0C56D9-F3FA-493B-B50D-6313B168027A",
                MaximumInstances = 99,
                Name = "Fennovik Engineering MCP ButtonBox",
                Brand = Brands.BrandFennovikEngineering,
                Factory = () => new LedModuleDevice(new LedModuleSettings<FennovikMCPButtonBoxManager>(new LedModuleOptions
                {
                    DeviceName = "Fennovik Engineering MCP ButtonBox",

                    ButtonsCount = 20,
                    DefaultButtonsColor = Enumerable.Repeat<Color>(Color.White, 20).ToArray(),

                    RawLedCount = 80,
                }).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorFennovikEngineeringMCPButtonBox))
                .EnableSerialNumbers()),
                DetectionDescriptor = new USBRequest(1155, 52032),
            };

            // Three buttons with three white defaults and RawLedCount 24, detected with
            // 1155/52033. No EncodersCount is set in its options.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "CD3779A9-ADB5-4D33-BAB3-16E5079B6C5D",
                MaximumInstances = 99,
                Name = "Fennovik Engineering MCP EncoderBox",
                Brand = Brands.BrandFennovikEngineering,
                Factory = () => new LedModuleDevice(new LedModuleSettings<FennovikMCPEncoderBoxManager>(new LedModuleOptions
                {
                    DeviceName = "Fennovik Engineering MCP EncoderBox",

                    ButtonsCount = 3,
                    DefaultButtonsColor = Enumerable.Repeat<Color>(Color.White, 3).ToArray(),

                    RawLedCount = 24,
                }).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorFennovikEngineeringMCPEncoderBox))
                .EnableSerialNumbers()),
                DetectionDescriptor = new USBRequest(1155, 52033),
            };

            // Smallest button set in the catalogue: two buttons with two white defaults and
            // RawLedCount 12, detected with 1155/52034.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "A1C82AD2-A007-4D34-96D3-556031BA1579",
                MaximumInstances = 99,
                Name = "Fennovik Engineering MCP IgnitionBox",
                Brand = Brands.BrandFennovikEngineering,
                Factory = () => new LedModuleDevice(new LedModuleSettings<FennovikMCPIgnitionBoxManager>(new LedModuleOptions
                {
                    DeviceName = "Fennovik Engineering MCP IgnitionBox",

                    ButtonsCount = 2,
                    DefaultButtonsColor = Enumerable.Repeat<Color>(Color.White, 2).ToArray(),

                    RawLedCount = 12,
                }).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorFennovikEngineeringMCPIgnitionBox))
                .EnableSerialNumbers()),
                DetectionDescriptor = new USBRequest(1155, 52034),
            };

            // LED-only with no buttons, so ButtonsCount, default colours, RawLedCount and a colour
            // editor are all left unset. LedCount 8 goes with LedSplit(8), the only one-argument
            // LedSplit here, where every other split has three parts. Detection uses 1155/51971.
            // After this last yield the iterator completes, so a full enumeration returns exactly
            // fifteen descriptors.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "15F2AE21-6ECA-4597-93E8-A6BB93AE2109",
                MaximumInstances = 99,
                Name = "Fennovik Engineering LED Brows",
                Brand = Brands.BrandFennovikEngineering,
                Factory = () => new LedModuleDevice(new LedModuleSettings<FennovikLedBrowsManager>(new LedModuleOptions
                {
                    DeviceName = "Fennovik Engineering LED Brows",

                    LedCount = 8,
                    LedSplit = new LedSplit(8)
                }).EnableSerialNumbers()),
                DetectionDescriptor = new USBRequest(1155, 51971),
            };
        }
    }
}
