/*
 * Describes one brand's steering wheels and dashboards so that the device registry can detect them
 * over USB and build their device objects. GetDevices lazily yields one DeviceDescriptor per
 * model. Each descriptor holds a fixed type ID, an instance limit, the USB VID/PID pairs to detect
 * and a Factory lambda. That lambda builds a new LED module, either alone or inside a
 * CompositeDeviceInstance with a bitmap display. The private mapping methods build the
 * IPhysicalMapper that each LED driver uses to lay raw LED positions out as button groups,
 * telemetry LEDs or ignored slots. In every mapper the group sizes add up to the RawLedCount of
 * the entry that uses it, so changing a size means changing that count too.
 */
using LanleLio.Mapper;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Collections.Generic;
using System.Drawing;

namespace SimHub.Plugins.Devices.Regisry {
    /// <summary>
    /// Registers the Zen's Prinorix wheels and dashboards under Brands.BrandTorveNor. Where an
    /// entry sets VID/PID in its LED options, they are the same pair as its detection request.
    /// </summary>
    public class TorveNorDevicesRegistry : IDeviceDescriptorsRegistry {

        /// <summary>
        /// The body uses yield return, so nothing is built until the caller enumerates, and each
        /// enumeration creates new descriptor objects in the order written here. Each Factory is a
        /// lambda, so every call builds new settings, LED managers and mappers, and two devices
        /// made from one descriptor share none of them. Each DeviceTypeID is a distinct literal.
        /// MaximumInstances is 99 for the UNIFLEX, VEZZA CORE and SimDash entries and 1 for the
        /// other four.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices() {
    
            #region UNIFLEX-ELITE
            // UNIFLEX-ELITE pairs a USBD480 display that has no LEDs or touch with a LED module
            // driven by one StandardProtocolManager. The fifteen default colours give one per
            // button, matching ButtonsCount 15 and the fifteen button groups of
            // GetUNIFLEXELITEMapping. LedSplit 4+2+8+2+4 is 20, which equals LedCount and the
            // LedRangeMap width. RawLedCount 101 is that mapping's 81 button positions plus those
            // 20 LEDs. DefaultEncodersColor is set to null here on purpose.
            yield return new DeviceDescriptor() {
                DeviceTypeID = "1652A284-A8FB-45A7-8AE4-8F5A67C325A2",
                MaximumInstances = 99,
                Factory = () => new CompositeDeviceInstance(
                    new BitmapDisplayDevice<USBD480SettingsNoLedsNoTouch>(new USBD480SettingsNoLedsNoTouch()),
                    new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>(new LedModuleOptions() {
                        DeviceName = "Zen's Prinorix UNIFLEX-ELITE V1/V2",
                        LedCount = 20,
                        ButtonsCount = 15,
                        DefaultButtonsColor = new System.Drawing.Color[] {
                            LedModules.Color("FFFF0500"),
                            LedModules.Color("FF7FFFD4"),
                            LedModules.Color("FFFFFF00"),
                            LedModules.Color("FFFF0000"),
                            LedModules.Color("FF800080"),
                            LedModules.Color("FF0000FF"),
                            LedModules.Color("FF800080"),
                            LedModules.Color("FF008000"),
                            LedModules.Color("FFFFFF00"),
                            LedModules.Color("FFFF0000"),
                            LedModules.Color("FFFF00FF"),
                            LedModules.Color("FFFF0000"),
                            LedModules.Color("FFFFA500"),
                            LedModules.Color("FF7FFF00"),
                            LedModules.Color("FF00FFFF") },
                        DefaultEncodersColor = null,
                        RawLedCount = 101,
                        LedDriver = new StandardProtocolManager(GetUNIFLEXELITEMapping()),
                        DefaultButtonsColorEditorType = typeof(DefaultColorsEditorTorveNorUNIFLEXELITE),
                        LedSplit = new LedSplit(4, 2, 8, 2, 4),
                        VID = 0x2370,
                        PID = 0x8074,
                        EnableSerialNumbers = true
                    }))),
                Name = "Zen's Prinorix UNIFLEX-ELITE V1/V2",
                Brand = Brands.BrandTorveNor,
                DetectionDescriptor = new USBRequest(0x2370, 0x8074)
            };
            #endregion

            #region UNIFLEX-ELITEx
            // UNIFLEX-ELITEx keeps the ELITE display, LedCount, split and raw count but has 16
            // buttons: the colour list repeats its last colour to reach sixteen, and its mapping
            // adds group 15. The LED driver wraps a StandardHIDLedManager for 0x2355/0x8051 and a
            // FixedPIDVIDStandardProtocolManager for 0x2359/0x8054. The two constructors take VID,
            // PID and mapping in different orders. Both pairs are listed in DetectionDescriptors,
            // and no VID/PID is set in the options. GetUNIFLEXELITEXMapping is called once per
            // manager, so each manager gets its own mapper.
            yield return new DeviceDescriptor() {
                DeviceTypeID = "5D6005BB-472A-4F42-96FD-8FA108F60010",
                MaximumInstances = 99,
                Factory = () => new CompositeDeviceInstance(
                    new BitmapDisplayDevice<USBD480SettingsNoLedsNoTouch>(new USBD480SettingsNoLedsNoTouch()),
                    new LedModuleDevice(new LedModuleSettings<MultipleManagersWrap>(new LedModuleOptions() {
                        DeviceName = "Zen's Prinorix UNIFLEX-ELITEx",
                        LedCount = 20,
                        ButtonsCount = 16,
                        DefaultButtonsColor = new System.Drawing.Color[] {
                            LedModules.Color("FFFF0500"),
                            LedModules.Color("FF7FFFD4"),
                            LedModules.Color("FFFFFF00"),
                            LedModules.Color("FFFF0000"),
                            LedModules.Color("FF800080"),
                            LedModules.Color("FF0000FF"),
                            LedModules.Color("FF800080"),
                            LedModules.Color("FF008000"),
                            LedModules.Color("FFFFFF00"),
                            LedModules.Color("FFFF0000"),
                            LedModules.Color("FFFF00FF"),
                            LedModules.Color("FFFF0000"),
                            LedModules.Color("FFFFA500"),
                            LedModules.Color("FF7FFF00"),
                            LedModules.Color("FF00FFFF"),
                            LedModules.Color("FF00FFFF") },
                        RawLedCount = 101,
                        LedSplit = new LedSplit(4, 2, 8, 2, 4),
                        LedDriver = new MultipleManagersWrap(
                            new StandardHIDLedManager(0x2355, 0x8051, GetUNIFLEXELITEXMapping()),
                            new FixedPIDVIDStandardProtocolManager(GetUNIFLEXELITEXMapping(), 0x2359, 0x8054)),
                        DefaultButtonsColorEditorType = typeof(DefaultColorsEditorTorveNorUNIFLEXELITEX),
                        EnableSerialNumbers = true
                    }))),
                Name = "Zen's Prinorix UNIFLEX-ELITEx",
                Brand = Brands.BrandTorveNor,
                DetectionDescriptors = new List<USBRequest>() {
                    new USBRequest(0x2359, 0x8054),
                    new USBRequest(0x2355, 0x8051)
                }
            };
            #endregion

            #region VEZZA CORE
            // VEZZA CORE builds a LED module with no display and sets no LedCount. Its mapping has
            // no LedRangeMap, only button groups and one IgnoreGroupMap, so RawLedCount 68 is 56
            // button positions plus 12 ignored ones. ButtonsCount 14 matches the fourteen colours
            // and the fourteen groups, indexed 0 to 13. As with ELITEx, the mapping is built once
            // per wrapped manager, and the two managers' VID/PID pairs are exactly the two
            // detection requests.
            yield return new DeviceDescriptor() {
                DeviceTypeID = "58138C86-1013-4F68-99E5-7FFCEBFAAA62",
                MaximumInstances = 99,
                Factory = () => new LedModuleDevice(new LedModuleSettings<MultipleManagersWrap>(new LedModuleOptions() {
                    DeviceName = "Zen's Prinorix VEZZA CORE",
                    ButtonsCount = 14,
                    DefaultButtonsColor = new System.Drawing.Color[] {
                        LedModules.Color("FFFF0500"),
                        LedModules.Color("FF7FFFD4"),
                        LedModules.Color("FFFFFF00"),
                        LedModules.Color("FFFF0000"),
                        LedModules.Color("FF800080"),
                        LedModules.Color("FF0000FF"),
                        LedModules.Color("FF800080"),
                        LedModules.Color("FF008000"),
                        LedModules.Color("FFFFFF00"),
                        LedModules.Color("FFFF0000"),
                        LedModules.Color("FFFF00FF"),
                        LedModules.Color("FFFF0000"),
                        LedModules.Color("FFFFA500"),
                        LedModules.Color("FF7FFF00") },
                    RawLedCount = 68,
                    LedDriver = new MultipleManagersWrap(
                        new StandardHIDLedManager(0x2363, 0x8056, GetVezzaCoreMapping()),
                        new FixedPIDVIDStandardProtocolManager(GetVezzaCoreMapping(), 0x2362, 0x8057)),
                    DefaultButtonsColorEditorType = typeof(DefaultColorsEditorTorveNorVezzaCore),
                    EnableSerialNumbers = true
                })),
                Name = "Zen's Prinorix VEZZA CORE",
                Brand = Brands.BrandTorveNor,
                DetectionDescriptors = new List<USBRequest>() {
                    new USBRequest(0x2362, 0x8057),
                    new USBRequest(0x2363, 0x8056),
                }
            };
            #endregion

            #region LMP2-x
            // Positional settings: 16 matches the LedRangeMap width in GetLMP2xMapping and
            // LedSplit 3+10+3. 18 matches the 18 button groups and the 18 colours. 88 is the raw
            // total from that mapping. The DalraTra screen is detected through
            // ScreenDetectionDescriptor, separately from the two USB requests.
            yield return new DeviceDescriptor() {
                DeviceTypeID = "A7293B8E-FA47-4453-BA95-BE6EACE61230",
                MaximumInstances = 1,
                Factory = () => new CompositeDeviceInstance(
                    new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null)),
                    new LedModuleDevice(
                        new LedModuleSettings<MultipleManagersWrap>("Zen's Prinorix LMP2-x", 16, 18, -1, new System.Drawing.Color[] {
                            System.Drawing.Color.FromArgb(0, 255, 255),
                            System.Drawing.Color.FromArgb(0, 128, 0),
                            System.Drawing.Color.FromArgb(255, 0, 0),
                            System.Drawing.Color.FromArgb(19, 19, 255),
                            System.Drawing.Color.FromArgb(128, 0, 128),
                            System.Drawing.Color.FromArgb(255, 255, 0),
                            System.Drawing.Color.FromArgb(255, 255, 0),
                            System.Drawing.Color.FromArgb(38, 255, 255),
                            System.Drawing.Color.FromArgb(38, 255, 255),
                            System.Drawing.Color.FromArgb(0, 128, 0),
                            System.Drawing.Color.FromArgb(0, 128, 0),
                            System.Drawing.Color.FromArgb(255, 5, 0),
                            System.Drawing.Color.FromArgb(255, 5, 0),
                            System.Drawing.Color.FromArgb(128, 0, 128),
                            System.Drawing.Color.FromArgb(19, 19, 255),
                            System.Drawing.Color.FromArgb(255, 5, 0),
                            System.Drawing.Color.FromArgb(0, 128, 0),
                            System.Drawing.Color.FromArgb(0, 255, 255),
                        }, null,
                            new MultipleManagersWrap(
                                new StandardHIDLedManager(0x2349, 0x8050, GetLMP2xMapping()),
                                new FixedPIDVIDStandardProtocolManager(GetLMP2xMapping(), 0x2358, 0x8053)),
                            88)
                        .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorTorveNorMP2x)).SetLedSplit(new LedSplit(3, 10, 3)))),
                Name = "Zen's Prinorix LMP2-x",
                Brand = Brands.BrandTorveNor,
                DetectionDescriptors = new List<USBRequest>() {
                    new USBRequest(0x2358, 0x8053),
                    new USBRequest(0x2349, 0x8050),
                },
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenHubUnclassified,
            };
            #endregion

            #region ZS-LMP-PRO
            // ZS-LMP-PRO uses the positional LedModuleSettings constructor. Its 16 equals the
            // LedRangeMap width in GetZSLMPPROMapping and LedSplit 3+10+3. Its 15 equals the
            // fifteen colours and the fifteen button groups. Its 84 is the mapping's 68 button
            // positions plus 16 LEDs. The display settings set IsFixedOrientationLegacy and
            // FlipDisplay. Unlike LMP2-x, this entry has no ScreenDetectionDescriptor, only a
            // single USB request.
            yield return new DeviceDescriptor() {
                DeviceTypeID = "0C891E2A-D99C-4781-851D-AECF8FA2A823",
                MaximumInstances = 1,
                Factory = () => new CompositeDeviceInstance(
                    new BitmapDisplayDevice<NoTouchDALRATRASettings>(new NoTouchDALRATRASettings() {
                        IsFixedOrientationLegacy = true,
                        FlipDisplay = true
                    }),
                    new LedModuleDevice(
                        new LedModuleSettings<StandardProtocolManager>("Zen's Prinorix ZS-LMP-PRO", 16, 15, -1, new System.Drawing.Color[] {
                            LedModules.Color("FFFF0500"),
                            LedModules.Color("FF7FFFD4"),
                            LedModules.Color("FFFFFF00"),
                            LedModules.Color("FFFF0000"),
                            LedModules.Color("FF800080"),
                            LedModules.Color("FF0000FF"),
                            LedModules.Color("FF800080"),
                            LedModules.Color("FF008000"),
                            LedModules.Color("FFFFFF00"),
                            LedModules.Color("FFFF0000"),
                            LedModules.Color("FFFF00FF"),
                            LedModules.Color("FFFF0000"),
                            LedModules.Color("FFFFA500"),
                            LedModules.Color("FF7FFF00"),
                            LedModules.Color("FF00FFFF") }, null,
                            new StandardProtocolManager(GetZSLMPPROMapping()), 84)
                        {
                            // The object initializer runs before the chained calls, so VID and PID
                            // are set before SetDefaultButtonsColorEditorType and SetLedSplit run.
                            // Whatever SetLedSplit returns is what LedModuleDevice receives.
                            VID = 0x2376,
                            PID = 0x8077
                        }.SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorTorveNorZSLMPPRO)).SetLedSplit(new LedSplit(3, 10, 3)))),
                Name = "Zen's Prinorix ZS-LMP-PRO",
                Brand = Brands.BrandTorveNor,
                DetectionDescriptor = new USBRequest(0x2376, 0x8077)
            };
            #endregion

            #region VEZZA ULTRA
            // VEZZA ULTRA is a LED module with no display, driven by one StandardProtocolManager.
            // Its 12 matches LedSplit(12) and the LedRangeMap width in GetVezzaMapping, its 16
            // matches the sixteen colours and button groups, and its 80 is the mapping's 68 button
            // positions plus 12 LEDs. The colours are given as RGB components: (int)sbyte.MaxValue
            // is 127, so the second colour is (127, 255, 212).
            yield return new DeviceDescriptor() {
                DeviceTypeID = "4E65FC28-D96F-425B-90FD-5C88C59B9D24",
                MaximumInstances = 1,
                Factory = () => new LedModuleDevice(
                    new LedModuleSettings<StandardProtocolManager>("Zen's Prinorix VEZZA ULTRA", 12, 16, -1, new System.Drawing.Color[] {

                        System.Drawing.Color.FromArgb(byte.MaxValue, 5, 0),
                        System.Drawing.Color.FromArgb((int) sbyte.MaxValue, byte.MaxValue, 212),
                        System.Drawing.Color.FromArgb(byte.MaxValue, byte.MaxValue, 0),
                        System.Drawing.Color.FromArgb(byte.MaxValue, 0,0),
                        System.Drawing.Color.FromArgb(128, 0, 128),
                        System.Drawing.Color.FromArgb(0, 0, byte.MaxValue),
                        System.Drawing.Color.FromArgb(128, 0, 128),
                        System.Drawing.Color.FromArgb(0, 128, 0),
                        System.Drawing.Color.FromArgb(184, 134, 11),
                        System.Drawing.Color.FromArgb(byte.MaxValue, 0, 0),
                        System.Drawing.Color.FromArgb(128, 0, 128),
                        System.Drawing.Color.FromArgb(byte.MaxValue, 0, 0),
                        System.Drawing.Color.FromArgb(byte.MaxValue, 165, 0),
                        System.Drawing.Color.FromArgb(127, byte.MaxValue, 0),
                        System.Drawing.Color.FromArgb(0, 0, 205),
                        System.Drawing.Color.FromArgb(byte.MaxValue, 0, 0),
                    }, null,
                            new StandardProtocolManager(GetVezzaMapping()), 80)
                        {
                            // This VID 0x2378 is also used by SimDash-Elite 4.3 below, so between
                            // those two entries only the PID, 0x8080 against 0x8079, separates the
                            // detection requests.
                            VID = 0x2378,
                            PID = 0x8080
                        }.SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorTorveNorVezzaUltra)).SetLedSplit(new LedSplit(12))),
                Name = "Zen's Prinorix VEZZA ULTRA",
                Brand = Brands.BrandTorveNor,
                DetectionDescriptor = new USBRequest(0x2378, 0x8080)
            };
            #endregion

            #region VEZZA ULTRA V2
            // VEZZA ULTRA V2 reuses the ULTRA colours, counts and split but drives two managers
            // through MultipleManagersWrap, with mappers from GetVezzaV2Mapping. Its two pairs
            // share PID 0x8055 and differ only in VID: 0x2361 for the HID manager and 0x2360 for
            // the fixed-protocol manager. Both pairs are listed in DetectionDescriptors, and no
            // VID/PID is set in the options.
            yield return new DeviceDescriptor() {
                DeviceTypeID = "D77BDA04-ADF9-4B46-BCD3-AC4D1ED3311E",
                MaximumInstances = 1,
                Factory = () => new LedModuleDevice(
                    new LedModuleSettings<MultipleManagersWrap>("Zen's Prinorix VEZZA ULTRA V2", 12, 16, -1, new System.Drawing.Color[] {

                        System.Drawing.Color.FromArgb(byte.MaxValue, 5, 0),
                        System.Drawing.Color.FromArgb((int) sbyte.MaxValue, byte.MaxValue, 212),
                        System.Drawing.Color.FromArgb(byte.MaxValue, byte.MaxValue, 0),
                        System.Drawing.Color.FromArgb(byte.MaxValue, 0,0),
                        System.Drawing.Color.FromArgb(128, 0, 128),
                        System.Drawing.Color.FromArgb(0, 0, byte.MaxValue),
                        System.Drawing.Color.FromArgb(128, 0, 128),
                        System.Drawing.Color.FromArgb(0, 128, 0),
                        System.Drawing.Color.FromArgb(184, 134, 11),
                        System.Drawing.Color.FromArgb(byte.MaxValue, 0, 0),
                        System.Drawing.Color.FromArgb(128, 0, 128),
                        System.Drawing.Color.FromArgb(byte.MaxValue, 0, 0),
                        System.Drawing.Color.FromArgb(byte.MaxValue, 165, 0),
                        System.Drawing.Color.FromArgb(127, byte.MaxValue, 0),
                        System.Drawing.Color.FromArgb(0, 0, 205),
                        System.Drawing.Color.FromArgb(byte.MaxValue, 0, 0),
                    }, null,
                            new MultipleManagersWrap(
                                new StandardHIDLedManager(0x2361, 0x8055, GetVezzaV2Mapping()),
                                new FixedPIDVIDStandardProtocolManager(GetVezzaV2Mapping(), 0x2360, 0x8055)), 80)
                        .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorTorveNorVezzaUltraV2)).SetLedSplit(new LedSplit(12))),
                Name = "Zen's Prinorix VEZZA ULTRA V2",
                Brand = Brands.BrandTorveNor,
                DetectionDescriptors = new List<USBRequest>() {
                    new USBRequest(0x2360, 0x8055),
                    new USBRequest(0x2361, 0x8055),
                }
            };
            #endregion

            #region SimDash-Elite 4.3
            // SimDash-Elite 4.3 uses the short LedModuleSettings constructor with 20 and passes no
            // mapper or colour list. LedSplit 4+12+4 adds up to that 20. EnableSerialNumbers is
            // called as a method here, where the UNIFLEX and VEZZA CORE entries set an
            // EnableSerialNumbers property. It runs after the object initializer and before
            // SetLedSplit.
            yield return new DeviceDescriptor() {
                DeviceTypeID = "D9487B96-07CE-4B41-974D-0656824EE70A",
                MaximumInstances = 99,
                Factory = () => new CompositeDeviceInstance(
                    new BitmapDisplayDevice<USBD480SettingsNoLedsNoTouch>(new USBD480SettingsNoLedsNoTouch()),
                    new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>("-", "Zen's Prinorix SimDash-Elite 4.3", 20) {
                        VID = 0x2378,
                        PID = 0x8079,
                    }.EnableSerialNumbers().SetLedSplit(new LedSplit(4, 12, 4)))
                ),
                Name = "Zen's Prinorix SimDash-Elite 4.3",
                Brand = Brands.BrandTorveNor,
                DetectionDescriptor = new USBRequest(0x2378, 0x8079)
            };
            #endregion

        }

        /// <summary>
        /// Group indices are listed out of order, but each of 0 to 13 appears once. In argument
        /// order the sizes are 4+4+4+6+2+4+4 = 28, then 12 ignored positions, then 4+4+2+6+4+4+4 =
        /// 28, for 68 in total, which is the RawLedCount of VEZZA CORE.
        /// </summary>
        private IPhysicalMapper GetVezzaCoreMapping() {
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
        /// Groups 0 to 14 come in index order. Five groups of 4 give 20, four of 6 give 24 and six
        /// of 4 give 24, so there are 68 button positions. LedRangeMap(0, 16) brings the total to
        /// 84, the raw count of ZS-LMP-PRO, and its width equals that entry's 16 LEDs.
        /// </summary>
        private IPhysicalMapper GetZSLMPPROMapping() {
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
        /// Groups 0 to 14 come in index order. The sizes are 5×4 = 20, then 8+8+9+8+8 = 41, then
        /// 5×4 = 20, giving 81 button positions; the 20-wide LED range brings the total to 101.
        /// Group 7 is the only odd size, at nine positions.
        /// </summary>
        private IPhysicalMapper GetUNIFLEXELITEMapping() {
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
        /// Sixteen groups give the same 101 total as the ELITE mapping. In argument order: groups 6
        /// and 5 have 8 each, groups 4 to 0 have 4 each, groups 14 to 10 have 4 each, groups 9 and
        /// 8 have 8 each, then group 15 has 3 and group 7 has 6. That is 16+20+20+16+3+6 = 81, plus
        /// 20 LEDs. Here groups 7 and 15 together hold nine positions, the same as ELITE's group 7.
        /// </summary>
        private IPhysicalMapper GetUNIFLEXELITEXMapping() {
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
        /// In index order, groups 0 to 4 hold 4 each (20), groups 5 to 12 hold 6, 2, 2, 6, 6, 2, 2,
        /// 6 (32), and groups 13 to 17 hold 4 each (20). That gives 72 button positions before the
        /// 16-wide LED range.
        /// </summary>
        private IPhysicalMapper GetLMP2xMapping() {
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
        /// Sixteen groups in index order. Ten groups of 4 give 40, groups 3 and 12 give 2 each, and
        /// groups 6 to 9 give 6 each, so there are 68 button positions. LedRangeMap(0, 12) brings
        /// the total to 80. This mapper serves VEZZA ULTRA's single StandardProtocolManager.
        /// </summary>
        private IPhysicalMapper GetVezzaMapping() {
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
        /// Gives every group the same size as in GetVezzaMapping, but places each group at explicit
        /// raw positions through ReverseMapBuilder. Read as inclusive bounds, each AddButtonRange
        /// matches that size; for example, group 0 at 64..67 is four positions and group 3 at
        /// 48..49 is two.
        /// </summary>
        private IPhysicalMapper GetVezzaV2Mapping() {
            // The ranges tile positions 0 to 79 with no gap or overlap. For example, group 15 is
            // at 0..3, group 14 at 4..7, group 9 at 12..17 and group 0 at 64..67, with the twelve
            // telemetry LEDs at 68..79. That gives the 80 raw positions declared for VEZZA ULTRA
            // V2, so moving one range means shifting its neighbours to keep the tiling.
            return new ReverseMapBuilder()
                .AddButtonRange(0, 64, 67)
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
                .AddTelemetryRow(0, 68, 79)
                .Build();
        }

    }
}
