/*
 * Supplies SimHub with the descriptors for one brand's hardware. GetDevices lazily yields eight
 * DeviceDescriptor objects, each with an id, a display name, an instance limit, USB detection
 * requests and a Factory lambda that builds the device only when invoked. Five factories combine a
 * bitmap display device and an LED module device in a CompositeDeviceInstance; three build the LED
 * module alone. Most LED drivers take a physical mapper from one of the private mapping methods
 * below, so RawLedCount, the default button colors, LedSplit and the mapper must agree in size.
 * Devices that answer on two USB identities wrap two managers in MultipleManagersWrap and list
 * both identities for detection.
 */
using System.Collections.Generic;
using System.Drawing;
using LanleLio.Mapper;
using LanleLio.Reports;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using LedModules = SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
namespace SimHub.Plugins.Devices.Regisry
{
    /// <summary>
    /// Holds no fields. Every member builds new objects on each call, so callers never share
    /// descriptors, settings or mappers through this class.
    /// </summary>
    public class TorveNorDevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// Iterator method: nothing is built until the sequence is enumerated, and each new
        /// enumeration yields fresh descriptor objects in the order written. The bare brace blocks
        /// only group each descriptor and add no scope that the code relies on.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            //Uniflex Elite v1/v2
            {
                // The pair 9072/32884 appears both as VID/PID in the options and in
                // DetectionDescriptor, so the two must change together. The 15 colors match
                // ButtonsCount 15 and the fifteen button groups of GetUNIFLEXELITEMapping.
                // LedSplit 4+2+8+2+4 gives 20, equal to LedCount. RawLedCount 101 equals the
                // mapper's total of 81 button slots plus the 20-LED range. One
                // StandardProtocolManager drives everything.
                yield return new DeviceDescriptor()
                {
                    DeviceTypeID = "1652A284-A8FB-45A7-8AE4-8F5A67C325A2",
                    MaximumInstances = 99,
                    Name = $"Zen's Prinorix UNIFLEX-ELITE V1/V2",
                    Factory = () => new CompositeDeviceInstance(
                new BitmapDisplayDevice<USBD480SettingsNoLedsNoTouch>(new USBD480SettingsNoLedsNoTouch()),
                new LedModuleDevice(
                         new LedModuleSettings<StandardProtocolManager>(new LedModuleOptions
                         {
                             DeviceName = $"Zen's Prinorix UNIFLEX-ELITE V1/V2",
                             LedCount = 20,
                             ButtonsCount = 15,
                             DefaultButtonsColor = new Color[]
                             {
                                 LedModules.LedModules.Color("FFFF0500"),
                                 LedModules.LedModules.Color("FF7FFFD4"),
                                 LedModules.LedModules.Color("FFFFFF00"),
                                 LedModules.LedModules.Color("FFFF0000"),
                                 LedModules.LedModules.Color("FF800080"),
                                 LedModules.LedModules.Color("FF0000FF"),
                                 LedModules.LedModules.Color("FF800080"),
                                 LedModules.LedModules.Color("FF008000"),
                                 LedModules.LedModules.Color("FFFFFF00"),
                                 LedModules.LedModules.Color("FFFF0000"),
                                 LedModules.LedModules.Color("FFFF00FF"),
                                 LedModules.LedModules.Color("FFFF0000"),
                                 LedModules.LedModules.Color("FFFFA500"),
                                 LedModules.LedModules.Color("FF7FFF00"),
                                 LedModules.LedModules.Color("FF00FFFF"),
                             },
                             DefaultEncodersColor = null,
                             RawLedCount = 101,
                             LedDriver = new StandardProtocolManager(GetUNIFLEXELITEMapping()),
                             DefaultButtonsColorEditorType = typeof(DefaultColorsEditorTorveNorUNIFLEXELITE),
                             LedSplit = new LedSplit(4, 2, 8, 2, 4),
                             VID = 9072,
                             PID = 32884,
                             EnableSerialNumbers = true,
                         }))),
                    Brand = Brands.BrandTorveNor,
                    DetectionDescriptor = new USBRequest(9072, 32884, false),
                };
            }
            //Uniflex Elite xv2
            {
                // Unlike the previous descriptor, the options carry no VID/PID. The two identities
                // live in the managers inside MultipleManagersWrap. StandardHIDLedManager takes
                // the pair first and the mapper last, while FixedPIDVIDStandardProtocolManager
                // takes the mapper first. Both pairs, 9045/32849 and 9049/32852, are listed in
                // DetectionDescriptors, so either one finds the device. ButtonsCount is 16, and
                // the 16 colors end in a repeated entry. GetUNIFLEXELITEXMapping is called twice,
                // so each manager holds its own mapper instance.
                yield return new DeviceDescriptor()
                {
                    DeviceTypeID = "5D6005BB-472A-4F42-96FD-8FA108F60010",
                    Name = $"Zen's Prinorix UNIFLEX-ELITEx",
                    MaximumInstances = 99,
                    Factory = () => new CompositeDeviceInstance(
                new BitmapDisplayDevice<USBD480SettingsNoLedsNoTouch>(new USBD480SettingsNoLedsNoTouch()),
                new LedModuleDevice(
                         new LedModuleSettings<MultipleManagersWrap>(new LedModuleOptions
                         {
                             DeviceName = $"Zen's Prinorix UNIFLEX-ELITEx",
                             LedCount = 20,
                             ButtonsCount = 16,
                             DefaultButtonsColor = new Color[]
                             {
                                 LedModules.LedModules.Color("FFFF0500"),
                                 LedModules.LedModules.Color("FF7FFFD4"),
                                 LedModules.LedModules.Color("FFFFFF00"),
                                 LedModules.LedModules.Color("FFFF0000"),
                                 LedModules.LedModules.Color("FF800080"),
                                 LedModules.LedModules.Color("FF0000FF"),
                                 LedModules.LedModules.Color("FF800080"),
                                 LedModules.LedModules.Color("FF008000"),
                                 LedModules.LedModules.Color("FFFFFF00"),
                                 LedModules.LedModules.Color("FFFF0000"),
                                 LedModules.LedModules.Color("FFFF00FF"),
                                 LedModules.LedModules.Color("FFFF0000"),
                                 LedModules.LedModules.Color("FFFFA500"),
                                 LedModules.LedModules.Color("FF7FFF00"),
                                 LedModules.LedModules.Color("FF00FFFF"),
                                 LedModules.LedModules.Color("FF00FFFF"),
                             },
                             RawLedCount = 101,
                             LedSplit = new LedSplit(4,2,8,2,4),
                             LedDriver = new MultipleManagersWrap(
                                 new StandardHIDLedManager(9045,32849, GetUNIFLEXELITEXMapping()),
            new FixedPIDVIDStandardProtocolManager(GetUNIFLEXELITEXMapping(), 9049, 32852)),
                             DefaultButtonsColorEditorType = typeof(DefaultColorsEditorTorveNorUNIFLEXELITEX),
                             EnableSerialNumbers = true,
                         }))),
                    Brand = Brands.BrandTorveNor,
                    DetectionDescriptors = new List<USBRequest> {
                        new USBRequest(9049, 32852, false) ,
                        new USBRequest(9045,32849, false),
                    },
                };
            }
            //VezzaCore
            {
                // The factory returns a bare LedModuleDevice with no display. It sets no LedCount
                // or LedSplit, which agrees with GetVezzaCoreMapping having no LED range. The 14
                // colors match ButtonsCount 14. RawLedCount 68 is the mapper's total, including
                // its ignored block. The detection pairs 9058/32855 and 9059/32854 are the same
                // ones passed to the two managers.
                yield return new DeviceDescriptor()
                {
                    DeviceTypeID = "58138C86-1013-4F68-99E5-7FFCEBFAAA62",
                    Name = $"Zen's Prinorix VEZZA CORE",
                    MaximumInstances = 99,
                    Factory = () => new LedModuleDevice(
                         new LedModuleSettings<MultipleManagersWrap>(new LedModuleOptions
                         {
                             DeviceName = $"Zen's Prinorix VEZZA CORE",
                             ButtonsCount = 14,
                             DefaultButtonsColor = new Color[]
                             {
                                 LedModules.LedModules.Color("FFFF0500"),
                                 LedModules.LedModules.Color("FF7FFFD4"),
                                 LedModules.LedModules.Color("FFFFFF00"),
                                 LedModules.LedModules.Color("FFFF0000"),
                                 LedModules.LedModules.Color("FF800080"),
                                 LedModules.LedModules.Color("FF0000FF"),
                                 LedModules.LedModules.Color("FF800080"),
                                 LedModules.LedModules.Color("FF008000"),
                                 LedModules.LedModules.Color("FFFFFF00"),
                                 LedModules.LedModules.Color("FFFF0000"),
                                 LedModules.LedModules.Color("FFFF00FF"),
                                 LedModules.LedModules.Color("FFFF0000"),
                                 LedModules.LedModules.Color("FFFFA500"),
                                 LedModules.LedModules.Color("FF7FFF00"),
                             },
                             RawLedCount = 68,
                             LedDriver = new MultipleManagersWrap(
                                 new StandardHIDLedManager(9059, 32854, GetVezzaCoreMapping()),
            new FixedPIDVIDStandardProtocolManager(GetVezzaCoreMapping(), 9058, 32855)),
                             DefaultButtonsColorEditorType = typeof(DefaultColorsEditorTorveNorVezzaCore),
                             EnableSerialNumbers = true,
                         })),
                    Brand = Brands.BrandTorveNor,
                    DetectionDescriptors = new List<USBRequest> {
                        new USBRequest(9058, 32855, false),
                        new USBRequest(9059, 32854, false)
                    },
                };
            }
            //LMP2x
            {
                // Uses the positional LedModuleSettings constructor followed by fluent setters
                // instead of an options object. The 16 and 18 here line up with LedRangeMap(0, 16)
                // and the 18 button groups of GetLMP2xMapping, and the array holds 18 colors.
                // Color.FromArgb with three arguments yields fully opaque colors. LedSplit 3+10+3
                // gives 16. rawLedCount 88 is 72 button slots plus 16. MaximumInstances 1 allows a
                // single instance, and ScreenDetectionDescriptor adds a screen-side detection rule
                // next to the two USB requests.
                yield return new DeviceDescriptor()
                {
                    DeviceTypeID = "A7293B8E-FA47-4453-BA95-BE6EACE61230",
                    Name = $"Zen's Prinorix LMP2-x",
                    MaximumInstances = 1,
                    Factory = () => new CompositeDeviceInstance(
                new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null)),
                new LedModuleDevice(
                         new LedModuleSettings<MultipleManagersWrap>(
                    "Zen's Prinorix LMP2-x",
                             16,
                             18,
                             -1,
                             new Color[]
                             {
                                Color.FromArgb(0,255,255),
                                Color.FromArgb(0,128,0),
                                Color.FromArgb(255,0,0),
                                Color.FromArgb(19,19,255),
                                Color.FromArgb(128,0,128),
                                Color.FromArgb(255,255,0),
                                Color.FromArgb(255,255,0),
                                Color.FromArgb(38,255,255),
                                Color.FromArgb(38,255,255),
                                Color.FromArgb(0,128,0),
                                Color.FromArgb(0,128,0),
                                Color.FromArgb(255,5,0),
                                Color.FromArgb(255,5,0),
                                Color.FromArgb(128,0,128),
                                Color.FromArgb(19,19,255),
                                Color.FromArgb(255,5,0),
                                Color.FromArgb(0,128,0),
                                Color.FromArgb(0,255,255),
                             },
                             defaultEncodersColor: null,
                             driver: new MultipleManagersWrap(
            new StandardHIDLedManager(9033, 32848, GetLMP2xMapping()),
            new FixedPIDVIDStandardProtocolManager(GetLMP2xMapping(), 9048, 32851)),
                             rawLedCount: 88).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorTorveNorMP2x))
                                     .SetLedSplit(new LedSplit(3, 10, 3)))),
                    Brand = Brands.BrandTorveNor,
                    DetectionDescriptors = new List<USBRequest> {
                        new USBRequest(9048, 32851, false),
                        new USBRequest(9033, 32848, false),
                    },
                    ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenHubUnclassified,
                };
            }
            //ZSLMPPROx
            {
                // The display settings set IsFixedOrientationLegacy and FlipDisplay in an object
                // initializer, so they are set before the settings object is handed to
                // BitmapDisplayDevice. The 16 and 15 match LedRangeMap(0, 16) and the fifteen
                // button groups of GetZSLMPPROMapping, and there are 15 colors. rawLedCount 84 is
                // 68 button slots plus 16.
                yield return new DeviceDescriptor()
                {
                    DeviceTypeID = "0C891E2A-D99C-4781-851D-AECF8FA2A823",
                    Name = $"Zen's Prinorix ZS-LMP-PRO",
                    MaximumInstances = 1,
                    Factory = () => new CompositeDeviceInstance(
                new BitmapDisplayDevice<NoTouchDALRATRASettings>(new NoTouchDALRATRASettings() { IsFixedOrientationLegacy = true, FlipDisplay = true }),
                new LedModuleDevice(
                new LedModuleSettings<StandardProtocolManager>(
                         "Zen's Prinorix ZS-LMP-PRO",
                             16,
                             15,
                             -1,
                             new Color[]
                             {
                                 LedModules.LedModules.Color("FFFF0500"),
                                 LedModules.LedModules.Color("FF7FFFD4"),
                                 LedModules.LedModules.Color("FFFFFF00"),
                                 LedModules.LedModules.Color("FFFF0000"),
                                 LedModules.LedModules.Color("FF800080"),
                                 LedModules.LedModules.Color("FF0000FF"),
                                 LedModules.LedModules.Color("FF800080"),
                                 LedModules.LedModules.Color("FF008000"),
                                 LedModules.LedModules.Color("FFFFFF00"),
                                 LedModules.LedModules.Color("FFFF0000"),
                                 LedModules.LedModules.Color("FFFF00FF"),
                                 LedModules.LedModules.Color("FFFF0000"),
                                 LedModules.LedModules.Color("FFFFA500"),
                                 LedModules.LedModules.Color("FF7FFF00"),
                                 LedModules.LedModules.Color("FF00FFFF"),
                             },
                             defaultEncodersColor: null,
                             driver: new StandardProtocolManager(GetZSLMPPROMapping()),
                             rawLedCount: 84)
                             {
                                 // The object initializer belongs to the creation expression, so
                                 // VID and PID are assigned before
                                 // SetDefaultButtonsColorEditorType and SetLedSplit run on the
                                 // result. The values must equal the DetectionDescriptor pair
                                 // below, since the single StandardProtocolManager gets no
                                 // identity of its own here.
                                 VID = 9078,
                                 PID = 32887,
                             }.SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorTorveNorZSLMPPRO))
                                     .SetLedSplit(new LedSplit(3, 10, 3)))),
                    Brand = Brands.BrandTorveNor,
                    DetectionDescriptor = new USBRequest(9078, 32887, false),
                };
            }
            //VezzaTV2alpha
            {
                // LED-only device with 12 LEDs and 16 buttons. The 12 matches LedSplit(12), a
                // single segment, and LedRangeMap(0, 12). The 16 colors match the sixteen button
                // groups of GetVezzaMapping. rawLedCount 80 is 68 button slots plus 12.
                yield return new DeviceDescriptor()
                {
                    DeviceTypeID = "4E65FC28-D96F-425B-90FD-5C88C59B9D24",
                    Name = $"Zen's Prinorix VEZZA ULTRA",
                    MaximumInstances = 1,
                    Factory = () => new LedModuleDevice(
                new LedModuleSettings<StandardProtocolManager>(
                         "Zen's Prinorix VEZZA ULTRA",
                             12,
                             16,
                             -1,
                             new Color[]
                             {
                                 Color.FromArgb(255,5,0),
                                 Color.FromArgb(127,255,212),
                                 Color.FromArgb(255,255,0),
                                 Color.FromArgb(255,0,0),
                                 Color.FromArgb(128,0,128),
                                 Color.FromArgb(0,0,255),
                                 Color.FromArgb(128,0,128),
                                 Color.FromArgb(0,128,0),
                                 Color.FromArgb(184,134,11),
                                 Color.FromArgb(255,0,0),
                                 Color.FromArgb(128,0,128),
                                 Color.FromArgb(255,0,0),
                                 Color.FromArgb(255,165,0),
                                 Color.FromArgb(127,255,0),
                                 Color.FromArgb(0,0,205),
                                 Color.FromArgb(255,0,0) ,
                             },
                             defaultEncodersColor: null,
                             driver: new StandardProtocolManager(GetVezzaMapping()),
                             rawLedCount: 80)
                             {
                                 // VID 9080 is also used by the last descriptor in this method,
                                 // but with PID 32889. Detection and matching therefore depend on
                                 // the full pair, not on the VID alone.
                                 VID = 9080,
                                 PID = 32896,                                 
                             }.SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorTorveNorVezzaUltra))
                                     .SetLedSplit(new LedSplit(12))),
                    Brand = Brands.BrandTorveNor,
                    DetectionDescriptor = new USBRequest(9080, 32896, false),
                };
            }            
            //VezzaTV2
            {
                // Has the same counts, colors, split and raw total as the previous descriptor, but
                // is driven through MultipleManagersWrap with a mapper from GetVezzaV2Mapping. The
                // two managers differ only in the first number, 9057 versus 9056, and share 32853.
                // DetectionDescriptors lists both pairs.
                yield return new DeviceDescriptor()
                {
                    DeviceTypeID = "D77BDA04-ADF9-4B46-BCD3-AC4D1ED3311E",
                    Name = $"Zen's Prinorix VEZZA ULTRA V2",
                    MaximumInstances = 1,
                    Factory = () => new LedModuleDevice(
                new LedModuleSettings<MultipleManagersWrap>(
                         "Zen's Prinorix VEZZA ULTRA V2",
                             12,
                             16,
                             -1,
                             new Color[]
                             {
                                 Color.FromArgb(255,5,0),
                                 Color.FromArgb(127,255,212),
                                 Color.FromArgb(255,255,0),
                                 Color.FromArgb(255,0,0),
                                 Color.FromArgb(128,0,128),
                                 Color.FromArgb(0,0,255),
                                 Color.FromArgb(128,0,128),
                                 Color.FromArgb(0,128,0),
                                 Color.FromArgb(184,134,11),
                                 Color.FromArgb(255,0,0),
                                 Color.FromArgb(128,0,128),
                                 Color.FromArgb(255,0,0),
                                 Color.FromArgb(255,165,0),
                                 Color.FromArgb(127,255,0),
                                 Color.FromArgb(0,0,205),
                                 Color.FromArgb(255,0,0) ,
                             },
                             defaultEncodersColor: null,
                             driver: 
                                      new MultipleManagersWrap(new StandardHIDLedManager(9057, 32853, GetVezzaV2Mapping()),
            new FixedPIDVIDStandardProtocolManager(GetVezzaV2Mapping(), 9056, 32853)),
                             rawLedCount: 80)
                         .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorTorveNorVezzaUltraV2))
                                     .SetLedSplit(new LedSplit(12))),
                    Brand = Brands.BrandTorveNor,
                    DetectionDescriptors = new List<USBRequest> {
                        new USBRequest(9056, 32853, false),
                        new USBRequest(9057, 32853, false)                    
                    },
                };
            }
            //SimDashElite
            {
                // Uses the shortest LedModuleSettings constructor: no color array, mapper or
                // driver is passed, and serial numbers are turned on through the
                // EnableSerialNumbers() call rather than a property. LedSplit 4+12+4 gives 20,
                // matching the 20 passed to the constructor. DetectionDescriptor repeats the
                // VID/PID set in the initializer. Its position in the descriptor initializer has
                // no effect on the result.
                yield return new DeviceDescriptor()
                {
                    DeviceTypeID = "D9487B96-07CE-4B41-974D-0656824EE70A",
                    Name = $"Zen's Prinorix SimDash-Elite 4.3",
                    MaximumInstances = 99,
                    DetectionDescriptor = new USBRequest(9080, 32889, false),
                    Factory = () => new CompositeDeviceInstance(
                        new BitmapDisplayDevice<USBD480SettingsNoLedsNoTouch>(new USBD480SettingsNoLedsNoTouch()),
                        new LedModuleDevice(
                new LedModuleSettings<StandardProtocolManager>(
                "-",
                             "Zen's Prinorix SimDash-Elite 4.3",
                             20)
                             {
                                 VID = 9080,
                                 PID = 32889,
                             }.EnableSerialNumbers()
                                     .SetLedSplit(new LedSplit(4, 12, 4)))),
                    Brand = Brands.BrandTorveNor,
                };
            }
        }


        /// <summary>
        /// Each call returns a new PhysicalMapper. Every button index from 0 to 13 appears exactly
        /// once, matching ButtonsCount 14. The sizes add up to 68, the descriptor's RawLedCount:
        /// 4+4+4+6+2+4+4 = 28, then 12 ignored, then 4+4+2+6+4+4+4 = 28.
        /// </summary>
        private IPhysicalMapper GetVezzaCoreMapping()
        {
            // The order of the arguments is the only place the layout is set. For example, button
            // 7 sits fourth and button 6 sits twelfth, so reordering groups moves buttons to
            // different raw positions. IgnoreGroupMap(12) takes up twelve slots that belong to no
            // button. The mapping ends with no LedRangeMap.
            return new PhysicalMapper(
                new ButtonGroupMap(13, 4),
                new ButtonGroupMap(12, 4),
                new ButtonGroupMap(11, 4),
                new ButtonGroupMap(7, 6),
                new ButtonGroupMap(10, 2),
                new ButtonGroupMap(9, 4),
                new ButtonGroupMap(8, 4),
                new IgnoreGroupMap(12),
                new ButtonGroupMap(5, 4),
                new ButtonGroupMap(4, 4),
                new ButtonGroupMap(3, 2),
                new ButtonGroupMap(6, 6),
                new ButtonGroupMap(2, 4),
                new ButtonGroupMap(1, 4),
                new ButtonGroupMap(0, 4));
        }

        /// <summary>
        /// The fifteen groups run from index 0 to 14 in ascending order. Their sizes total 68: five
        /// of 4 is 20, four of 6 is 24, and six of 4 is 24. LedRangeMap(0, 16) adds 16 for the LED
        /// strip, giving the 84 of rawLedCount.
        /// </summary>
        private IPhysicalMapper GetZSLMPPROMapping()
        {
            return new PhysicalMapper(
                new ButtonGroupMap(0, 4),
                new ButtonGroupMap(1, 4),
                 new ButtonGroupMap(2, 4),
                 new ButtonGroupMap(3, 4),
                 new ButtonGroupMap(4, 4),
                 new ButtonGroupMap(5, 6),
                 new ButtonGroupMap(6, 6),
                 new ButtonGroupMap(7, 6),
                 new ButtonGroupMap(8, 6),
                 new ButtonGroupMap(9, 4),
                 new ButtonGroupMap(10, 4),
                 new ButtonGroupMap(11, 4),
                 new ButtonGroupMap(12, 4),
                 new ButtonGroupMap(13, 4),
                 new ButtonGroupMap(14, 4),
                new LedRangeMap(0, 16));
        }

        /// <summary>
        /// Each call builds a new mapper. Buttons 0 to 14 give 20 + 41 + 20 = 81 slots; the middle
        /// five groups are 8, 8, 9, 8 and 8. The 20-LED range brings the total to the descriptor's
        /// RawLedCount of 101. Changing any size means updating RawLedCount as well.
        /// </summary>
        private IPhysicalMapper GetUNIFLEXELITEMapping()
        {
            return new PhysicalMapper(
                new ButtonGroupMap(0, 4),
                new ButtonGroupMap(1, 4),
                new ButtonGroupMap(2, 4),
                new ButtonGroupMap(3, 4),
                new ButtonGroupMap(4, 4),
                new ButtonGroupMap(5, 8),
                new ButtonGroupMap(6, 8),
                new ButtonGroupMap(7, 9),
                new ButtonGroupMap(8, 8),
                new ButtonGroupMap(9, 8),
                new ButtonGroupMap(10, 4),
                new ButtonGroupMap(11, 4),
                new ButtonGroupMap(12, 4),
                new ButtonGroupMap(13, 4),
                new ButtonGroupMap(14, 4),
                new LedRangeMap(0, 20));
        }
        /// <summary>
        /// Covers button indices 0 to 15 out of numeric order, for ButtonsCount 16, and ends with
        /// button 15 (3 slots) and button 7 (6 slots). The total is again 101: 16 + 20 + 20 + 16 +
        /// 3 + 6 = 81, plus 20 LEDs. The layout differs from GetUNIFLEXELITEMapping even though
        /// both sum the same. This method is called once for each of the two managers, giving each
        /// its own instance.
        /// </summary>
        private IPhysicalMapper GetUNIFLEXELITEXMapping()
        {
            return new PhysicalMapper(
                new ButtonGroupMap(6, 8),
                new ButtonGroupMap(5, 8),
                new ButtonGroupMap(4, 4),
                new ButtonGroupMap(3, 4),
                new ButtonGroupMap(2, 4),
                new ButtonGroupMap(1, 4),
                new ButtonGroupMap(0, 4),
                new ButtonGroupMap(14, 4),
                new ButtonGroupMap(13, 4),
                new ButtonGroupMap(12, 4),
                new ButtonGroupMap(11, 4),
                new ButtonGroupMap(10, 4),
                new ButtonGroupMap(9, 8),
                new ButtonGroupMap(8, 8),
                new ButtonGroupMap(15, 3),
                new ButtonGroupMap(7, 6),
                new LedRangeMap(0, 20));
        }
        /// <summary>
        /// Eighteen button groups, indices 0 to 17, in ascending order. 20 for the first five, then
        /// 6+2+2+6+6+2+2+6 = 32, then 20 for the last five, giving 72 slots. LedRangeMap(0, 16)
        /// adds 16, reaching rawLedCount 88.
        /// </summary>
        private IPhysicalMapper GetLMP2xMapping()
        {
            return new PhysicalMapper(
                new ButtonGroupMap(0, 4),
                 new ButtonGroupMap(1, 4),
                 new ButtonGroupMap(2, 4),
                 new ButtonGroupMap(3, 4),
                 new ButtonGroupMap(4, 4),
                 new ButtonGroupMap(5, 6),
                 new ButtonGroupMap(6, 2),
                 new ButtonGroupMap(7, 2),
                 new ButtonGroupMap(8, 6),
                 new ButtonGroupMap(9, 6),
                 new ButtonGroupMap(10, 2),
                 new ButtonGroupMap(11, 2),
                 new ButtonGroupMap(12, 6),
                 new ButtonGroupMap(13, 4),
                 new ButtonGroupMap(14, 4),
                 new ButtonGroupMap(15, 4),
                 new ButtonGroupMap(16, 4),
                 new ButtonGroupMap(17, 4),
                new LedRangeMap(0, 16));
        }

        /// <summary>
        /// Sixteen button groups, indices 0 to 15, sum to 68. LedRangeMap(0, 12) adds the 12 LEDs,
        /// reaching rawLedCount 80.
        /// </summary>
        private IPhysicalMapper GetVezzaMapping()
        {
            return new PhysicalMapper(
                new ButtonGroupMap(0, 4),
                 new ButtonGroupMap(1, 4),
                 new ButtonGroupMap(2, 4),
                 new ButtonGroupMap(3, 2),
                 new ButtonGroupMap(4, 4),
                 new ButtonGroupMap(5, 4),
                 new ButtonGroupMap(6, 6),
                 new ButtonGroupMap(7, 6),
                 new ButtonGroupMap(8, 6),
                 new ButtonGroupMap(9, 6),
                 new ButtonGroupMap(10, 4),
                 new ButtonGroupMap(11, 4),
                 new ButtonGroupMap(12, 2),
                 new ButtonGroupMap(13, 4),
                 new ButtonGroupMap(14, 4),
                 new ButtonGroupMap(15, 4),
                new LedRangeMap(0, 12));
        }
        /// <summary>
        /// Builds the mapper from explicit raw index ranges instead of sequential group sizes. Each
        /// AddButtonRange takes a button index and a start and end raw index, and AddTelemetryRow
        /// places the LED row. Build must come last to produce the IPhysicalMapper.
        /// </summary>
        private IPhysicalMapper GetVezzaV2Mapping()
        {
            // Taking each end as inclusive, the ranges tile indices 0 to 79 with no gap or
            // overlap, for example 0–3 for button 15 and 4–7 for button 14. The telemetry row
            // 68–79 gives 12 LEDs, and the grand total is the 80 of rawLedCount. The per-button
            // sizes equal those of GetVezzaMapping, but the positions differ; for instance, button
            // 9 occupies 12–17.
            return new ReverseMapBuilder().AddButtonRange(0, 64, 67)
    .AddButtonRange(1, 60, 63)
    .AddButtonRange(2, 56, 59)
    .AddButtonRange(3, 48, 49)
    .AddButtonRange(4, 44, 47)
    .AddButtonRange(5, 40, 43)
    .AddButtonRange(6, 50, 55)
    .AddButtonRange(7, 34, 39)
    .AddButtonRange(8, 28, 33)
    .AddButtonRange(9, 12, 17)
    .AddButtonRange(10, 24, 27)
    .AddButtonRange(11, 20, 23)
    .AddButtonRange(12, 18, 19)
    .AddButtonRange(13, 8, 11)
    .AddButtonRange(14, 4, 7)
    .AddButtonRange(15, 0, 3)
    .AddTelemetryRow(0,68, 79)
    .Build();
        }
    }
}
