/*
 * Builds the fixed list of device descriptors for one hardware brand, each carrying type IDs, an
 * instance limit, variant grouping, USB detection requests and a Factory delegate. GetDevices is
 * an iterator, so descriptors are created only as the caller enumerates, and each new enumeration
 * builds new objects. Most factories return a CompositeDeviceInstance that pairs a bitmap display
 * or dash monitor with an LED module, and the rest return an LED module alone. Two factories share
 * one display settings object with the LED module's connect callback, so the LED driver that
 * connects decides the display mode. Advanced variants point at a primary entry through
 * ParentDeviceTypeID and VariantGroup.
 */
using LanleLio;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
// using SimHub.Plugins.OutputPlugins.GraphicalDash.Generic;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.MonitorDevice;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.Devices.Regisry
{
    /// <summary>
    /// Implements IDeviceDescriptorsRegistry and keeps no state of its own, so each descriptor is
    /// built fresh from literals inside GetDevices.
    /// </summary>
    public class GridDevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// Yields descriptors in the order written here, and nothing else in this class fixes that
        /// order, so anything that relies on it follows this listing.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        {

            // Pairs a USBD480 display with no LEDs or touch with an LED module driven by
            // AlnoNorRaceXManager, which is given a JSON settings path under PluginsData\Common.
            // Detection uses a single vendor and product pair.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "778C61B5-3D82-4087-861B-07C697B44467",
                MaximumInstances = 1,
                Name = "AlnoNor Dash SD43-LED",
                Factory = () => new CompositeDeviceInstance(
                        new BitmapDisplayDevice<USBD480SettingsNoLedsNoTouch>(new USBD480SettingsNoLedsNoTouch()),
                        new LedModuleDevice(new LedModuleSettings<AlnoNorRaceXManager>("PluginsData\\Common\\AlnoNorRaceXManagerRGBLedsSettings.json", "AlnoNor Dash SD43-LED", 23))
                    ),
                Brand = Brands.BrandGridAlnonor,
                DetectionDescriptor = new USBRequest(0x04D8, 0xE903)
            };

            // Primary entry of its variant group, whose ParentDeviceTypeID, DeviceTypeID and
            // VariantGroup all carry the same GUID. Unlike most entries it uses
            // DetectionDescriptors with two product IDs under one vendor ID.
            yield return new DeviceDescriptor
            {
                ParentDeviceTypeID = "2496539C-AAAD-4A6F-807C-B4F91784DE89",
                DeviceTypeID = "2496539C-AAAD-4A6F-807C-B4F91784DE89",
                MaximumInstances = 1,
                Name = "GRID BY ALNONOR Porsche 911 RSR",
                Factory = new Func<DeviceInstance>(() =>
                {
                    // Created inside the factory, so each device instance gets its own display
                    // settings. The connect callback below captures this same object, which is how
                    // the LED side reaches the display.
                    var lcdSettings = new NoTouchDALRATRAAlnoNorSettings();

                    // The 16 default colors match ButtonsCount = 16, and LedSplit(3, 10, 3) sums
                    // to 3 + 10 + 3 = 16, matching LedCount. A change to any one of these should
                    // keep all three in step.
                    return new CompositeDeviceInstance(
                        new BitmapDisplayDevice<NoTouchDALRATRAAlnoNorSettings>(lcdSettings),
                        new LedModuleDevice(new LedModuleSettings<LedsGenericManagerAggregatorWithSN<GridByAlnonorPorsche911RSR, GridByAlnonorPorsche911RSRHID>>(new LedModuleOptions
                        {
                            DeviceName = "GRID BY ALNONOR Porsche 911 RSR",
                            DefaultButtonsColor = new[]
                            {
                            LedModules.Color(255, 105, 180), // Pink (rotaries)
							LedModules.Color(255, 255, 0), // Yellow (ignition)
							LedModules.Color(255,255, 255),//White(clutch/plus minus)
							LedModules.Color(0, 191, 255), //sky blue (starter)
                            LedModules.Color(50, 205, 50), // Green (DEFAULT) (Push to talk)
							LedModules.Color(255, 105, 180),  // Left  Switches (FRONT) : Rotary switches pink
							LedModules.Color(255, 105, 180), // Left  Switches (BACK) : Pink
							LedModules.Color(240, 230, 140), // Right Switches : Putty
							LedModules.Color(50, 205, 50), // top row 1 flaps switch
							LedModules.Color(255, 255, 0), // top row 2 ignition
                            LedModules.Color(50, 205, 50), // top row3 fuel pump
							LedModules.Color(255, 105, 180), // Pit Limiter
                            LedModules.Color(0, 191, 255), // Rain Lights delete
							LedModules.Color(255, 0, 0),  // cockpit lights red (red)
							LedModules.Color(255, 240, 245),  // cockpit lights white (lavender)
							LedModules.Color(255, 255, 0),  // led main Switch (yellow)
                        },
                            ButtonsCount = 16,
                            LedCount = 16,
                            LedSplit = new LedSplit(3, 10, 3), //Left switches,Infront,Right Swithes
                            RawLedCount = 80,
                            DefaultButtonsColorEditorType = typeof(DefaultColorsEditorGridByAlnonorPorsche911RSR),
                            OnDeviceConnectCallBack = (settings, driver) =>
                            {
                                // The AlnoNor LCD path is used only when the connected LED driver
                                // is AlnoNorUniversalHID. Any null in the chain gives a null type,
                                // which compares false and keeps the other mode.
                                lcdSettings.UseAlnoNorLCD = settings?.DeviceDriver?.GetDriverInstance()?.GetType() == typeof(AlnoNorUniversalHID);
                            }
                        }))
                    );

                }),
                Brand = Brands.BrandGridAlnonor,
                VariantGroup = "2496539C-AAAD-4A6F-807C-B4F91784DE89",
                PrimaryVariant = true,
                VariantDescription = Brands.SimpleVariant,
                IsRecommendedVariant = true,
                DetectionDescriptors = new List<USBRequest> { new(0x04D8, 0xE7FF) , new(0x04D8, 0xE5D4)} };

            // Advanced variant in the same group, with AllowParentDeviceSettingsInheritence set to
            // false. Its detection request repeats one of the primary entry's two pairs, and the
            // serial port request passed to AlnoNorUniversalManager uses that same pair. It is
            // marked deprecated and not primary.
            yield return new DeviceDescriptor
            {
                ParentDeviceTypeID = "2496539C-AAAD-4A6F-807C-B4F91784DE89",
                DeviceTypeID = "5948EEF1-60E2-44AD-B068-71ED1053A580",
                AllowParentDeviceSettingsInheritence = false,
                MaximumInstances = 1,
                Name = @"GRID BY ALNONOR Porsche 911 RSR (Advanced)",
                Factory = new Func<DeviceInstance>(() => new CompositeDeviceInstance(
                    new BitmapDisplayDevice<NoTouchDALRATRASettings>(new NoTouchDALRATRASettings { IsFixedOrientationLegacy = true }),// this is a bit confusing that it's actually the correct orientation and so no need for fixed
									new LedModuleDevice(new LedModuleSettings<AlnoNorUniversalManager>(
                    "GRID BY ALNONOR Porsche 911 RSR",
                    80,
                    serialPortRequests: new AlnoNorUniversalManager(new TaltaZa.Serial.SerialPortRequest(0x04D8, 0xE7FF))))
                    
                )),
                Brand = Brands.BrandGridAlnonor,
                VariantGroup = "2496539C-AAAD-4A6F-807C-B4F91784DE89",
                VariantDescription = Brands.AdvancedVariant,
                PrimaryVariant = false,
                IsDeprecated = true,
                DetectionDescriptor = new USBRequest(0x04D8, 0xE7FF)
            };

            // Factory delegates all LED configuration to LedModules.GridByAlnonorMPXFactory, so no
            // LED count or split is set here. This entry heads its own variant group.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "D897A01D-65E7-4213-B808-E0DCA1517DC8",
                ParentDeviceTypeID = "D897A01D-65E7-4213-B808-E0DCA1517DC8",
                MaximumInstances = 1,
                Name = "GRID BY ALNONOR MPX",
                Factory = () => new LedModuleDevice(LedModules.GridByAlnonorMPXFactory()),
                Brand = Brands.BrandGridAlnonor,
                VariantGroup = "D897A01D-65E7-4213-B808-E0DCA1517DC8",
                VariantDescription = Brands.SimpleVariant,
                PrimaryVariant = true,
                IsRecommendedVariant = true,
                DetectionDescriptor = new USBRequest(0x04D8, 0xE762)
            };

            // Advanced counterpart of the entry above, flagged deprecated. Its serial port request
            // and its detection request both use the primary's vendor and product pair, so the two
            // stay tied to the same hardware IDs.
            yield return new DeviceDescriptor
            {
                ParentDeviceTypeID = "D897A01D-65E7-4213-B808-E0DCA1517DC8",
                DeviceTypeID = "8EA482A3-C74F-4F89-8DAC-85BC6220CFD4",
                AllowParentDeviceSettingsInheritence = false,
                MaximumInstances = 1,
                Name = "GRID BY ALNONOR MPX (Advanced)",
                Factory = () => new LedModuleDevice(new LedModuleSettings<AlnoNorUniversalManager>(
                    "GRID BY ALNONOR MPX",
                    87,
                    serialPortRequests: new AlnoNorUniversalManager(new TaltaZa.Serial.SerialPortRequest(0x04D8, 0xE762)))),
                Brand = Brands.BrandGridAlnonor,
                VariantGroup = "D897A01D-65E7-4213-B808-E0DCA1517DC8",
                VariantDescription = Brands.AdvancedVariant,
                PrimaryVariant = false,
                IsDeprecated = true,
                DetectionDescriptor = new USBRequest(0x04D8, 0xE762)
            };
            // Uses a dedicated settings class, GridByAlnonorBrowsLedModuleSettings, instead of the
            // generic LedModuleSettings built inline elsewhere.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "AC3D5748-5F12-4806-9C07-6FB5D354653E",
                MaximumInstances = 1,
                Name = "GRID Brows V2",
                Factory = () => new LedModuleDevice(new Registry.GridBrows.GridByAlnonorBrowsLedModuleSettings()),
                Brand = Brands.BrandGridAlnonor,
                DetectionDescriptor = new USBRequest(0x04D8, 0xE690)
            };
            // Allows up to 99 instances and turns on serial numbers for the LED settings.
            // LedSplit(4, 16, 4) gives 4 + 16 + 4 = 24, matching the LED count of 24 passed to the
            // constructor. Flagged deprecated.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "EE7D3313-451C-46B6-8D93-C4A8F18987F8",
                MaximumInstances = 99,
                Name = "GRID DDU10",
                Factory = () => new LedModuleDevice(new LedModuleSettings<GridByAlnonorDDU10>("-", "GRID DDU10",24).EnableSerialNumbers().SetLedSplit(new LedSplit(4, 16, 4))),
                Brand = Brands.BrandGridAlnonor,
                IsDeprecated = true,
                DetectionDescriptor = new USBRequest(0x04D8, 0xE761)
            };
            // Non-deprecated entry with the same Name and detection pair as the entry above, and
            // that entry's ID as its ParentDeviceTypeID. It adds a DashMonitorDevice with
            // ForceControlsOverride set and limits itself to one instance. Here SetLedSplit is
            // called on the LedModuleDevice, while above it is called on the settings.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "58FE170F-CCD9-4592-BD38-26DF865EB910",
                ParentDeviceTypeID = "EE7D3313-451C-46B6-8D93-C4A8F18987F8",
                AllowParentDeviceSettingsInheritence = false,
                MaximumInstances = 1,
                Name = "GRID DDU10",
                Factory = () => new CompositeDeviceInstance(
                    new DashMonitorDevice
                    {
                        ForceControlsOverride = true
                    },
                    new LedModuleDevice(new LedModuleSettings<GridByAlnonorDDU10>("-", "GRID DDU10", 24)).SetLedSplit(new LedSplit(4, 16, 4))
                    ),
                Brand = Brands.BrandGridAlnonor,
                IsDeprecated = false,
                DetectionDescriptor = new USBRequest(0x04D8, 0xE761)
            };
            // Allows up to 99 instances and lists two detection pairs. Serial numbers are enabled
            // in the options, so this entry, like the 99-instance one above, turns them on for its
            // LED settings.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "5A7022A1-4BC8-4B0A-9E6A-60D96E6E733A",
                MaximumInstances = 99,
                Name = "GRID DDU5",
                Factory = () => {

                    // One display settings object per factory call, captured by the connect
                    // callback below. That keeps each instance's display mode tied to its own LED
                    // driver.
                    var lcdSettings = new NoTouchDALRATRAAlnoNorSettings();

                    // LedSplit(5, 10, 5) sums to 20, matching LedCount = 20. EncodersCount = 18 is
                    // set separately, and whether encoders show depends on
                    // ShowEncodersIfAvailable, which the callback sets at connect time.
                    return new CompositeDeviceInstance(
                        new BitmapDisplayDevice<NoTouchDALRATRAAlnoNorSettings>(lcdSettings),
                        new LedModuleDevice(new LedModuleSettings<LedsGenericManagerAggregatorWithSN<GridByAlnonorDDU5, GridByAlnonorDDU5_HID>>(new LedModuleOptions
                        {
                            LedCount = 20,
                            DeviceName = "GRID DDU5",
                            EncodersCount = 18,
                            EncodersColorLabel = "Optional brows",
                            LedSplit = new LedSplit(5, 10, 5),
                            EnableSerialNumbers = true,
                            OnDeviceConnectCallBack = (settings, driver) => {
                                // Encoders and the AlnoNor LCD mode follow the same driver-type
                                // test, so both are on only with AlnoNorUniversalHID.
                                settings.ShowEncodersIfAvailable = settings?.DeviceDriver?.GetDriverInstance()?.GetType() == typeof(AlnoNorUniversalHID);
                                // This line writes to the captured display settings, while the
                                // line above writes to the LED settings passed into the callback.
                                // Both get the same driver-type result.
                                lcdSettings.UseAlnoNorLCD = settings?.DeviceDriver?.GetDriverInstance()?.GetType() == typeof(AlnoNorUniversalHID); }
                        }))
                    );
                },
                Brand = Brands.BrandGridAlnonor,
                IsDeprecated = false,
                DetectionDescriptors = new List<USBRequest> { new(0x04D8, 0xE677), new(0x04D8, 0xE547) }
            };
            // Sets no detection descriptor, unlike every other entry here, and passes a JSON
            // settings path and -1 to the AlnoNorUniversalManager settings. Flagged deprecated.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "020DB70F-5B0E-4D3D-9C26-09CFDDB0D224",
                MaximumInstances = 1,
                Name = "GRID BY ALNONOR",
                IsDeprecated = true,
                Factory = () => new LedModuleDevice(new LedModuleSettings<AlnoNorUniversalManager>("PluginsData\\Common\\AlnoNorUniversalRGBLedsSettings.json", "GRID BY ALNONOR", -1)),
                Brand = Brands.BrandGridAlnonor
            };
            // The display settings get their own ProductId and VendorId, which differ from the
            // pair in DetectionDescriptor, so the display and the detected device are addressed by
            // separate IDs. LedSplit(2, 3, 15, 3, 2) sums to 25, matching LedCount = 25.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "787BCF4F-5603-44B3-93F9-C0F10A9CDD30",
                MaximumInstances = 1,
                Name = "AlnoNor Mercedes-AMG F1 Team Sim Wheel",
                IsDeprecated = false,
                Factory = new Func<DeviceInstance>(() => new CompositeDeviceInstance(
                        new BitmapDisplayDevice<AlnoNorLCDSettings>(new AlnoNorLCDSettings {  ProductId =  0x1005, VendorId = 0x2ADD }), // usb.ids
									  new LedModuleDevice(new LedModuleSettings<GridByAlnonorMecedesAMG>(new LedModuleOptions
                        {
                            LedCount = 25,
                            DeviceName = "Mercedes-AMG PETRONAS Formula One Team Sim Racing Steering Wheel (2024)",
                            LedSplit = new LedSplit(2,3, 15, 3,2)
                        })))
                    ),
                Brand = Brands.BrandGridAlnonor,
                DetectionDescriptor = new USBRequest(0x04D8, 0xE5DA)
            };
        }
    }
}
