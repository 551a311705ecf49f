/*
 * Publishes the USB-detected device models of one brand to the host as a lazily enumerated
 * sequence of descriptors. Each descriptor carries a Factory lambda that builds a fresh device
 * each time it is called: either a CompositeDeviceInstance with a bitmap screen first and an LED
 * module second, or a bare LedModuleDevice. Every LED module gets a StandardProtocolManager
 * wrapping a physical mapper from one of the private Get*Mapping helpers. In each mapper, the
 * group and range sizes add up to the raw LED count that is declared next to it. The four
 * composite models share one screen detection request, and the two LED-only models set none.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using LanleLio.Mapper;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;

namespace SimHub.Plugins.Devices.Regisry
{
    /// <summary>
    /// Lists the MelnoVio models for the host. Each Factory builds either an LED module alone or a
    /// composite of screen and LED module.
    /// </summary>
    public class MelnoVioDevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// Because this is a yield iterator, nothing runs until the host enumerates it, and each
        /// enumeration builds new USBRequest objects and descriptors. No device is constructed
        /// here; construction happens only when a descriptor's Factory is invoked.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // These locals pair vendor 5840 with a product ID. Each one is matched to the
            // descriptor whose LED module sets the same PID, so go by the PID, not the local's
            // name, when pairing them.
            var recommendedOmegaProVidPid = new USBRequest(5840, 4714);
            var alphaOmegaProVidPid = new USBRequest(5840, 4731);
            // This request holds PID 4717, which is the PID set on the Alpha module, and the Alpha
            // descriptor is the one that uses it.
            var advancedOmegaProVidPid = new USBRequest(5840, 4717);
            var ddu5VidPid = new USBRequest(5840, 4718);
            var controlCenterVidPid = new USBRequest(5840, 4719);
            // One shared screen detection request is reused by the ΩPRO, ΩPRO Advanced, ΩPRO V2
            // and DDU5 descriptors, which are the ones whose factories include a
            // BitmapDisplayDevice.
            var screenRequest = ScreenUSBRequest.DalratraScreenWithParentHub;

            // This is the recommended, primary variant of the ΩPRO group. Its ParentDeviceTypeID
            // equals its own DeviceTypeID, and the Advanced variant below points at this same ID
            // as its parent.
            yield return new DeviceDescriptor
            {
                VariantGroup = "MelnoVio ΩPRO",
                DeviceTypeID = "A0587B86-3468-4ED1-9665-717FD9398AF6",
                ParentDeviceTypeID = "A0587B86-3468-4ED1-9665-717FD9398AF6",
                MaximumInstances = 1,
                Name = "MelnoVio ΩPRO",
                AllowParentDeviceSettingsInheritence = false,
                Factory = () =>
                {
                    // The screen is listed before the LED module, and every composite in this
                    // method keeps that order.
                    CompositableDeviceInstance[] subDevices =
                    {
                        new BitmapDisplayDevice<DALRATRASettings>(
                            new DALRATRASettings
                            {
                                IsFixedOrientationLegacy = true
                            }),
                        new LedModuleDevice(((Func<LedModuleSettings<StandardProtocolManager>>)(() =>
                            {
                                // This immediately invoked Func only serves to gather the
                                // positional constructor arguments into named locals; it returns
                                // the finished settings object.
                                var deviceName = "MelnoVio ΩPRO";
                                // The 21 LEDs match LedRangeMap(0,21) in GetOmegaProMapping and
                                // the LedSplit(3, 15, 3) below, since 3 + 15 + 3 = 21.
                                var ledCount = 21;
                                var buttonsCount = 13;
                                var i2CAddress = -1;
                                // The raw total of 87 is traced in GetOmegaProMapping as 66
                                // button-group LEDs plus the 21 range LEDs.
                                var rawLedCount = 87;
                                // There are 13 entries, one per button, matching buttonsCount and
                                // the groups 0 to 12 in GetOmegaProMapping. The index in this
                                // array is the button's position.
                                var defaultButtonsColor = new[]
                                {
                                    Color.FromArgb(255, 255, 255), // Big Encoder Button
                                    Color.FromArgb(222, 0, 190), // Slot under Encoder (7 Color)
                                    Color.FromArgb(0, 46, 255), // Slot under Encoder (High Beam)
                                    Color.FromArgb(255, 255, 255), // Slot under Encoder (LowBeam)
                                    Color.FromArgb(0, 46, 255), // Slot under Encoder (Fog)
                                    Color.FromArgb(0, 46, 255), // Slot under Encoder (Ignition)
                                    Color.FromArgb(222, 0, 190), // Slot under Encoder (7 Color)
                                    Color.FromArgb(255, 160, 0), // Slot under Encoder (Turnsignal Left)
                                    Color.FromArgb(255, 160, 0), // Slot under Encoder (Turnsignal Right)
                                    Color.FromArgb(0, 46, 255), // Slot under Encoder (RPM)
                                    Color.FromArgb(255, 0, 0), // Slot under Encoder (Master Warning)
                                    Color.FromArgb(222, 0, 190), // Slot under Encoder (Leftshift Multiple Function) - left Mid Button
                                    Color.FromArgb(255, 255, 255) // Top Side Slot with Black Button in the middle
                                };

                                // Here the settings are built with the positional constructor, and
                                // the editor type and LED split are then applied through chained
                                // Set* calls that return the settings. The V2 and DDU5 descriptors
                                // use the LedModuleOptions initializer for the same values
                                // instead.
                                return new LedModuleSettings<StandardProtocolManager>(
                                        deviceName, ledCount, buttonsCount, i2CAddress,
                                        defaultButtonsColor, null,
                                        new StandardProtocolManager(GetOmegaProMapping()),
                                        rawLedCount)
                                    {
                                        // The same VID/PID pair is used by
                                        // recommendedOmegaProVidPid, which is the
                                        // DetectionDescriptor of this descriptor.
                                        VID = 5840,
                                        PID = 4714
                                    }
                                    .SetDefaultButtonsColorEditorType(
                                        typeof(DefaultColorsEditorMelnoVioOmegaPRO))
                                    .SetLedSplit(new LedSplit(3, 15, 3));
                            }))())
                    };

                    // Every call to the Factory returns a new composite, so no sub-device is
                    // shared between instances.
                    return new CompositeDeviceInstance(subDevices);
                },
                Brand = Brands.BrandMelnoVio,
                DetectionDescriptor = recommendedOmegaProVidPid,
                PrimaryVariant = true,
                IsRecommendedVariant = true,
                VariantDescription = Brands.SimpleVariant,
                ScreenDetectionDescriptor = screenRequest
            };

            // The Advanced variant detects on the same 5840/4714 pair as the recommended one, but
            // through its own new USBRequest. It sits in the same VariantGroup and is neither
            // primary nor recommended.
            yield return new DeviceDescriptor
            {
                VariantGroup = "MelnoVio ΩPRO",
                DeviceTypeID = "4C831D63-8149-4568-8A0E-E281745007E5",
                ParentDeviceTypeID = "A0587B86-3468-4ED1-9665-717FD9398AF6",
                MaximumInstances = 1,
                Name = "MelnoVio ΩPRO (Advanced)",
                AllowParentDeviceSettingsInheritence = false,
                Factory = () =>
                {
                    // The display settings are the same as in the recommended variant. The LED
                    // module passes 87 LEDs, -1 buttons, -1 for the I2C address, null default
                    // colours and a null raw LED count, and it drives all 87 through a
                    // NeutralLedsMapper sized to the same 87.
                    CompositableDeviceInstance[] subDevices =
                    {
                        new BitmapDisplayDevice<DALRATRASettings>(
                            new DALRATRASettings
                            {
                                IsFixedOrientationLegacy = true
                            }),
                        new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>("MelnoVio ΩPRO (Advanced)",
                            87, -1, -1, null, null,
                            new StandardProtocolManager(new NeutralLedsMapper(87)),
                            null)
                        {
                            // The VID/PID pair repeats the recommended variant's pair and the
                            // DetectionDescriptor of this descriptor.
                            VID = 5840,
                            PID = 4714
                        })
                    };
                    // Unlike the recommended variant, no colour editor type or LedSplit is set on
                    // these settings.
                    return new CompositeDeviceInstance(subDevices);
                },
                Brand = Brands.BrandMelnoVio,
                DetectionDescriptor = new USBRequest(5840, 4714),
                PrimaryVariant = false,
                IsRecommendedVariant = false,
                VariantDescription = Brands.AdvancedVariant,
                ScreenDetectionDescriptor = screenRequest
            };


            // No ParentDeviceTypeID, PrimaryVariant, recommendation or inheritance flag is set
            // here, so those keep the DeviceDescriptor defaults.
            yield return new DeviceDescriptor
            {
                VariantGroup = "MelnoVio ΩPRO V2",
                DeviceTypeID = "BA5D8279-74E2-41BF-AFB9-87680F8CB2BC",
                MaximumInstances = 1,
                Name = "MelnoVio ΩPRO V2",
                Factory = () =>
                {
                    // This display sets FlipDisplay in addition to the fixed legacy orientation
                    // that both ΩPRO variants use.
                    CompositableDeviceInstance[] subDevices =
                    {
                        new BitmapDisplayDevice<DALRATRASettings>(
                            new DALRATRASettings
                            {
                                IsFixedOrientationLegacy = true,
                                FlipDisplay = true
                            }),
                        new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>(
                            new LedModuleOptions()
                            {
                                DeviceName = "MelnoVio ΩPRO V2",
                                LedCount = 21,
                                ButtonsCount = 22,
                                DefaultButtonsColor = new[]
                                {
                                    Color.FromArgb(0, 0, 255), // Big Encoder Button
                                    Color.FromArgb(255, 255, 0), // Slot under Encoder (7 Color)
                                    Color.FromArgb(138, 43, 226), // Slot under Encoder (High Beam)
                                    Color.FromArgb(0, 255, 255), // Slot under Encoder (LowBeam)
                                    Color.FromArgb(255, 255, 0), // Slot under Encoder (Fog)
                                    Color.FromArgb(255, 255, 255), // Slot under Encoder (Ignition)
                                    Color.FromArgb(255, 255, 255), // Slot under Encoder (7 Color)
                                    Color.FromArgb(138, 43, 226), // Slot under Encoder (Turnsignal Left)
                                    Color.FromArgb(255, 255, 0), // Slot under Encoder (Turnsignal Right)
                                    Color.FromArgb(255, 255, 0), // Slot under Encoder (RPM)
                                    Color.FromArgb(138, 43, 226), // Slot under Encoder (Master Warning)
                                    Color.FromArgb(138, 43, 226), // Slot under Encoder (Leftshift Multiple Function) - left Mid Button
                                    Color.FromArgb(0, 255, 255),  // MiddleLeft
                                    Color.FromArgb(0, 255, 255), // MiddileTopLeft
                                    Color.FromArgb(138, 43, 226), // middleTobRight
                                    Color.FromArgb(255, 255, 255), // middle
                                    Color.FromArgb(0, 255, 0), // MiddleBottomRight
                                    Color.FromArgb(255, 255, 0), // MiddleBottomLeft
                                    Color.FromArgb(255, 255, 0), // MiddleRight
                                    Color.FromArgb(138, 43, 226), // 7 Color
                                    Color.FromArgb(255, 69, 0),  // MasterBlink LED
                                    Color.FromArgb(255, 0, 0) // BeamBlink LED
                                },
                                RawLedCount = 121,
                                LedDriver = new StandardProtocolManager(GetOmegaProV2Mapping()),
                                DefaultButtonsColorEditorType =
                                    typeof(DefaultColorsEditorMelnoVioOmegaPROV2),
                                VID = 5840,
                                PID = 4731,
                                LedSplit = new LedSplit(3, 15, 3)

                            })),
                    };

                    // Detection for this composite uses PID 4731 through alphaOmegaProVidPid,
                    // which matches the PID in the options above.
                    return new CompositeDeviceInstance(subDevices);

                },
                Brand = Brands.BrandMelnoVio,
                DetectionDescriptor = alphaOmegaProVidPid,
                ScreenDetectionDescriptor = screenRequest
            };

            // Here the Factory invokes an inner Func on every call, so each instance gets new
            // settings and a new LedModuleDevice. The model has no screen and therefore no
            // ScreenDetectionDescriptor.
            yield return new DeviceDescriptor
            {
                VariantGroup = "MelnoVio Alpha",
                DeviceTypeID = "B8A36D51-55A7-4E22-BDA4-3EFD21EF875C",
                MaximumInstances = 1,
                Name = "MelnoVio Alpha",
                AllowParentDeviceSettingsInheritence = false,
                Factory = () => ((Func<LedModuleDevice>)(() =>
                {
                    // The 18 LEDs match LedRangeMap(0,18) in GetAlphaMapping and the LedSplit(3,
                    // 12, 3) below, since 3 + 12 + 3 = 18.
                    var deviceName = "MelnoVio Alpha";
                    var ledCount = 18;
                    var buttonsCount = 16;
                    var i2CAddress = -1;
                    // The raw count of 112 is checked in GetAlphaMapping as 48 + 18 + 46.
                    var rawLedCount = 112;
                    var defaultButtonsColor = new[]
                    {
                        Color.FromArgb(255, 255, 0), // 0 RPM
                        Color.FromArgb(138, 43, 226), // 1 FlashingLightsMultipleFunction
                        Color.FromArgb(0, 255, 255), // 2 Ignition
                        Color.FromArgb(255, 255, 255), // 3 Beam
                        Color.FromArgb(255, 165, 0), // 4 LeftBlink
                        Color.FromArgb(255, 0, 0), // 5 Warning
                        Color.FromArgb(0, 128, 0), // 6 RightBlink
                        Color.FromArgb(255, 165, 0), // 7 LeftUnderEncoder
                        Color.FromArgb(0, 0, 255), // 8 Bollerbutton
                        Color.FromArgb(255, 255, 0), // 9 RightUnderEnocder
                        Color.FromArgb(138, 43, 226), // 10 FlashingLightsMultipleFunctionUnderEnocder
                        Color.FromArgb(200, 63, 9), // 11 Master CAUTION/Master Warning
                        Color.FromArgb(0, 0, 255), // 12 Underlay LED behind the blue background panel left and right top BEACON_LUCES
                        Color.FromArgb(255, 215, 0), // 13
                        Color.FromArgb(138, 43, 226), // 14
                        Color.FromArgb(255, 255, 255) // 15
                    };
                    // The split is held in a local and applied last through SetLedSplit in the
                    // chain below.
                    var ledSplit = new LedSplit(3, 12, 3);

                    // The chain follows the same positional constructor and Set* pattern as the
                    // recommended ΩPRO module, but the result is returned as a bare
                    // LedModuleDevice instead of inside a composite.
                    return new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>(
                            deviceName, ledCount, buttonsCount, i2CAddress,
                            defaultButtonsColor, null,
                            new StandardProtocolManager(GetAlphaMapping()),
                            rawLedCount)
                        {
                            // PID 4717 is the same value held by advancedOmegaProVidPid, which
                            // this descriptor uses for detection.
                            PID = 4717,
                            VID = 5840
                        }
                        .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorMelnoVioAlpha))
                        .SetLedSplit(ledSplit));
                }))(),
                Brand = Brands.BrandMelnoVio,
                DetectionDescriptor = advancedOmegaProVidPid
            };

            // This is the only descriptor here that allows up to 99 instances, and it is also the
            // only one whose factory calls EnableSerialNumbers.
            yield return new DeviceDescriptor
            {
                VariantGroup = "MelnoVio ControlCenter",
                DeviceTypeID = "D0C17B10-10CD-4DC4-ABD5-44A3D75C69C0",
                MaximumInstances = 99,
                Name = "MelnoVio ControlCenter",
                AllowParentDeviceSettingsInheritence = false,
                Factory = () =>
                {
                    // The options are filled in step by step. No LedCount or LedSplit is set, and
                    // GetControlCenterMapping has no LedRangeMap, so all 104 raw LEDs belong to
                    // button groups.
                    var options = new LedModuleOptions();
                    options.DeviceName = "MelnoVio ControlCenter";
                    options.ButtonsCount = 29;
                    // The 104 raw LEDs are traced in GetControlCenterMapping as 80 + 24.
                    options.RawLedCount = 104;
                    options.DefaultButtonsColor = new[]
                    {
                        Color.FromArgb(255, 0, 0), // Button 1 (Row 1)
                        Color.FromArgb(138, 43, 226), // Button 2 (Row 1)
                        Color.FromArgb(255, 255, 0), // Button 3 (Row 1)
                        Color.FromArgb(64, 224, 208), // Button 4 (Row 1)
                        Color.FromArgb(64, 224, 208), // Button 5 (Row 1)
                        Color.FromArgb(0, 0, 255), // Button 6 (Row 2)
                        Color.FromArgb(255, 127, 80), // Button 7 (Row 2)
                        Color.FromArgb(0, 255, 0), // Button 8 (Row 2)
                        Color.FromArgb(127, 255, 212), // Button 9 (Row 2)
                        Color.FromArgb(255, 255, 255),  // Button 10 (Row 2)
                        Color.FromArgb(255, 0, 0), // Button 11 (Row 3)
                        Color.FromArgb(255, 140, 0), // Button 12 (Row 3)
                        Color.FromArgb(138, 43, 226), // Button 13 (Row 3)
                        Color.FromArgb(138, 43, 226), // Button 14 (Row 3)
                        Color.FromArgb(138, 43, 226), // Button 15 (Row 3)
                        Color.FromArgb(0, 255, 0),  // Big Button (Row 4)
                        Color.FromArgb(255, 255, 0), // Button 16 (Row 4)
                        Color.FromArgb(255, 255, 0), // Button 17 (Row 4)
                        Color.FromArgb(255, 0, 0), // Button 18 (Row 4)
                        Color.FromArgb(255, 255, 255),  // Button 19 (Row 4)
                        Color.FromArgb(138, 43, 226),  // Button 20 (Row 5)
                        Color.FromArgb(138, 43, 226), // Button 21 (Row 5)
                        Color.FromArgb(138, 43, 226), // Button 22 (Row 5)
                        Color.FromArgb(138, 43, 226), // Button 23 (Row 5)
                        Color.FromArgb(255, 255, 255),  // Big Button (Row 5)
                        Color.FromArgb(138, 43, 226), // Button 24 (Row 6)
                        Color.FromArgb(138, 43, 226), // Button 25 (Row 6)
                        Color.FromArgb(138, 43, 226), // Button 26 (Row 6)
                        Color.FromArgb(138, 43, 226), // Button 27 (Row 6)
                    };
                    // The mapper's 29 groups, numbered 0 to 28, line up with ButtonsCount and the
                    // 29 colours above.
                    options.LedDriver = new StandardProtocolManager(GetControlCenterMapping());
                    options.VID = 5840;
                    options.PID = 4719;
                    options.DefaultButtonsColorEditorType =
                        typeof(DefaultColorsEditorMelnoVioControlCenter);

                    // EnableSerialNumbers is chained onto the settings before the device is built.
                    return new LedModuleDevice(
                        new LedModuleSettings<StandardProtocolManager>(options).EnableSerialNumbers());
                },
                Brand = Brands.BrandMelnoVio,
                DetectionDescriptor = controlCenterVidPid
            };


            // Neither a VariantGroup nor the inheritance flag is set here, so both keep the
            // DeviceDescriptor defaults.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "2B5E4803-975E-480E-83B6-FC7E833DBBC7",
                MaximumInstances = 1,
                Name = "MelnoVio DDU5",
                Factory = () =>
                {
                    // The DDU5 uses default DALRATRASettings, without the fixed legacy orientation
                    // the ΩPRO screens set.
                    CompositableDeviceInstance[] subDevices =
                    {
                        new BitmapDisplayDevice<DALRATRASettings>(
                            new DALRATRASettings()),
                        new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>(
                            new LedModuleOptions()
                            {
                                DeviceName = "MelnoVio DDU5",
                                LedCount = 18,
                                EncodersCount = 18,
                                EncodersColorLabel = "Beacon Lights",
                                LedDriver = new StandardProtocolManager(GETDDUMapping(18,18)),
                                VID = 5840,
                                PID = 4718,
                                LedSplit = new LedSplit(3, 12, 3)
                            })),
                    };

                    return new CompositeDeviceInstance(subDevices);
                },
                Brand = Brands.BrandMelnoVio,
                DetectionDescriptor = ddu5VidPid,
                ScreenDetectionDescriptor = screenRequest
            };

        }


        /// <summary>
        /// This returns an 18-LED range and an 18-entry encoder range, both starting at index 0.
        /// The second argument sets the encoder range size, and the DDU5 caller passes 18 for both.
        /// </summary>
        private IPhysicalMapper GETDDUMapping(int ledCount, int expansionLeds)
        {
            // The LED range comes first and the encoder range second, in this array order.
            return new PhysicalMapper(new IMap[]
            {
                new LedRangeMap(0,ledCount), 
                new EncodersRangeMap(0, expansionLeds)  
            });
        }

        /// <summary>
        /// This builds the V2 layout as the 21-LED range followed by button groups 0 to 21, which
        /// gives 22 groups for the 22 buttons.
        /// </summary>
        private IPhysicalMapper GetOmegaProV2Mapping()
        {
            // The group sizes total 2+4+4+4+2+2+4+4+2+13+2+16+13+2+4+4+2+2+4+4+4+2 = 100. With the
            // 21 range LEDs that makes 121, the RawLedCount set for the V2.
            return new PhysicalMapper(new IMap[]
            {
                new LedRangeMap(0,21),
                new ButtonGroupMap(0, 2),
                new ButtonGroupMap(1, 4),
                new ButtonGroupMap(2, 4),
                new ButtonGroupMap(3, 4),
                new ButtonGroupMap(4, 2),
                new ButtonGroupMap(5, 2),
                new ButtonGroupMap(6, 4),
                new ButtonGroupMap(7, 4),
                new ButtonGroupMap(8, 2),
                new ButtonGroupMap(9, 13),
                new ButtonGroupMap(10, 2),
                new ButtonGroupMap(11, 16),
                new ButtonGroupMap(12, 13),
                new ButtonGroupMap(13, 2),
                new ButtonGroupMap(14, 4),
                new ButtonGroupMap(15, 4),
                new ButtonGroupMap(16, 2),
                new ButtonGroupMap(17, 2),
                new ButtonGroupMap(18, 4),
                new ButtonGroupMap(19, 4),
                new ButtonGroupMap(20, 4),
                new ButtonGroupMap(21, 2)
                

            });
        }

        /// <summary>
        /// This maps the 29 ControlCenter button groups. It uses no LED range, so the module has
        /// only button lighting.
        /// </summary>
        private IPhysicalMapper GetControlCenterMapping()
        {
            // The first 20 groups hold 4 LEDs each, which is 80. Groups 0 to 4 and 10 to 14 are
            // listed in ascending order, while 9 to 5 and 19 to 15 are listed in descending order.
            // The last nine groups add 2+3+3+2+4+2+3+3+2 = 24, for a total of 104.
            return new PhysicalMapper(new IMap[]
            {
                new ButtonGroupMap(0, 4 ),
                new ButtonGroupMap(1, 4 ),
                new ButtonGroupMap(2, 4 ),
                new ButtonGroupMap(3, 4 ),
                new ButtonGroupMap(4, 4 ),
                new ButtonGroupMap(9, 4 ),
                new ButtonGroupMap(8, 4 ),
                new ButtonGroupMap(7, 4 ),
                new ButtonGroupMap(6, 4 ),
                new ButtonGroupMap(5, 4 ),
                new ButtonGroupMap(10, 4 ),
                new ButtonGroupMap(11, 4 ),
                new ButtonGroupMap(12, 4 ),
                new ButtonGroupMap(13, 4 ),
                new ButtonGroupMap(14, 4 ),
                new ButtonGroupMap(19, 4 ),
                new ButtonGroupMap(18, 4 ),
                new ButtonGroupMap(17, 4 ),
                new ButtonGroupMap(16, 4 ),
                new ButtonGroupMap(15, 4 ),
                new ButtonGroupMap(20, 2 ),
                new ButtonGroupMap(21, 3 ),
                new ButtonGroupMap(22, 3 ),
                new ButtonGroupMap(23, 2 ),
                new ButtonGroupMap(24, 4 ),
                new ButtonGroupMap(25, 2 ),
                new ButtonGroupMap(26, 3 ),
                new ButtonGroupMap(27, 3 ),
                new ButtonGroupMap(28, 2 )
            });
        }


        /// <summary>
        /// This builds the Alpha layout as twelve 4-LED groups, then the 18-LED range, then four
        /// larger groups.
        /// </summary>
        private IPhysicalMapper GetAlphaMapping()
        {
            // The numbers work out as 12 × 4 = 48 for groups 0 to 11, plus 18 for the range, plus
            // 14+14+16+2 = 46 for groups 12 to 15. That gives 112, the rawLedCount passed for the
            // Alpha, and the 16 groups match its 16 buttons.
            return new PhysicalMapper(new IMap[]
            {
                new ButtonGroupMap(0, 4),
                new ButtonGroupMap(1, 4),
                new ButtonGroupMap(2, 4),
                new ButtonGroupMap(3, 4),
                new ButtonGroupMap(4, 4),
                new ButtonGroupMap(5, 4),
                new ButtonGroupMap(6, 4),
                new ButtonGroupMap(7, 4),
                new ButtonGroupMap(8, 4),
                new ButtonGroupMap(9, 4),
                new ButtonGroupMap(10, 4),
                new ButtonGroupMap(11, 4),
                new LedRangeMap(0,18),
                new ButtonGroupMap(12, 14),
                new ButtonGroupMap(13, 14),
                new ButtonGroupMap(14, 16),
                new ButtonGroupMap(15, 2)

            });
        }

        /// <summary>
        /// This builds the recommended ΩPRO layout, with the button groups listed from 12 down to 0
        /// and the 21-LED range last.
        /// </summary>
        private IPhysicalMapper GetOmegaProMapping()
        {
            // Groups 12 to 8 hold 4 each for 20, groups 7, 6 and 5 hold 8+10+8 = 26, and groups 4
            // to 0 hold 4 each for 20. That is 66 button LEDs, and adding the 21-LED range gives
            // the 87 raw LEDs declared in the factory.
            return new PhysicalMapper(new IMap[]
            {
                new ButtonGroupMap(12,4),
                new ButtonGroupMap(11,4),
                new ButtonGroupMap(10,4),
                new ButtonGroupMap(9,4),
                new ButtonGroupMap(8,4),
                new ButtonGroupMap(7,8),
                new ButtonGroupMap(6,10),
                new ButtonGroupMap(5,8),
                new ButtonGroupMap(4,4),
                new ButtonGroupMap(3,4),
                new ButtonGroupMap(2,4),
                new ButtonGroupMap(1,4),
                new ButtonGroupMap(0,4),
                new LedRangeMap(0,21)
            });
        }

    }
}
