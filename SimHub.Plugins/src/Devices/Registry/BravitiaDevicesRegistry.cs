/*
 * Yields two Bravitia device descriptors, each detected by its own USB VID/PID pair. Each factory
 * combines a bitmap screen with an LED module into a CompositeDeviceInstance. The two entries are
 * built differently. The first passes file paths to BravitiaLedModuleSettings. The second
 * configures its LED module through LedModuleOptions and chained setters, and adds a
 * screen-detection descriptor. Nothing is built until a factory is invoked, and each call creates
 * new instances.
 */
using SimHub.Plugins.Devices.Registry.BravitiaMayaris2;
using SimHub.Plugins.Devices.Regisry;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Collections.Generic;

namespace SimHub.Plugins.Devices.Registry
{
    /// <summary>
    /// Registry of Bravitia wheels, each combining a bitmap screen with an LED module.
    /// </summary>
    internal class BravitiaDevicesRegistry: IDeviceDescriptorsRegistry
    {
        public IEnumerable<DeviceDescriptor> GetDevices()
        {

            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "81F803F3-5BE9-43BF-AFCD-0457C7E1B19D",
                MaximumInstances=1,
                Name="Bravitia Wheel (GT/Formula)",
                Factory = () =>
                {
                    // The screen uses a settings type without LED or touch options, so all LED
                    // handling goes to the separate LED module composed beside it.
                    BitmapDisplayDevice<USBD480SettingsNoLedsNoTouch> bitmapDisplay = new BitmapDisplayDevice<USBD480SettingsNoLedsNoTouch>(new USBD480SettingsNoLedsNoTouch());
                    // The LED settings receive two relative JSON paths under PluginsData\Common
                    // plus a device label. Editing or renaming those files affects this wheel.
                    return new CompositeDeviceInstance(bitmapDisplay, new LedModuleDevice(new BravitiaLedModuleSettings("PluginsData\\Common\\REXINGRGBLedsSettings.json", "PluginsData\\Common\\BRAVITIAButtonLedsSettings2.json", "BRAVITIA")));
                },
                DetectionDescriptor = new USBRequest(1240, 62523),
                Brand = Brands.BrandBravitia
            };

            // Detected by VID 17842 and PID 25176, unlike the other Bravitia wheel, which uses VID
            // 1240.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "EB62C917-5409-47E4-AFDF-93D24C8EA0AD",
                MaximumInstances = 1,
                Name = "Bravitia Mayaris 2",
                Factory = () =>
                {
                    // Slot 0 holds the screen and slot 1 the LED module. The array is passed whole
                    // to CompositeDeviceInstance, so every slot must be filled before the return.
                    CompositableDeviceInstance[] instances = new CompositableDeviceInstance[2];
                    instances[0] = new BitmapDisplayDevice<DALRATRASettings>(
                        new DALRATRASettings(null)
                        {
                            IsFixedOrientationLegacy = true
                        }
                    );
                    // LedCount is 17, and RawLedCount works out to 17 * 3 = 51.
                    // DefaultButtonsColor holds 14 entries, one per button, matching ButtonsCount
                    // 14 (rows of 4, 4, 4 and 2). Adding a button means adding a colour here too.
                    instances[1] = new LedModuleDevice
                    (
                        new BravitiaMayaris2LedModuleSettings(new LedModuleOptions
                        {
                            DeviceName = "Bravitia Mayaris 2",
                            LedCount = 17,
                            ButtonsCount = 14,
                            DefaultButtonsColor = new System.Drawing.Color[] {
                                System.Drawing.Color.FromArgb(0x00,0xFF,0x00), System.Drawing.Color.FromArgb(0xFF,0x00,0x00) , System.Drawing.Color.FromArgb(0x00,0x00,0xFF ) , System.Drawing.Color.FromArgb(0xFF,0xFF,0xFF  ),
                                System.Drawing.Color.FromArgb(0x00,0xFF,0x00), System.Drawing.Color.FromArgb(0xFF,0x00,0x00) , System.Drawing.Color.FromArgb(0x00,0x00,0xFF ) , System.Drawing.Color.FromArgb(0xFF,0x00,0x00  ),
                                System.Drawing.Color.FromArgb(0x00,0x00,0xFF), System.Drawing.Color.FromArgb(0x00,0xFF,0x00) , System.Drawing.Color.FromArgb(0xFF,0x00,0x00 ) , System.Drawing.Color.FromArgb(0x00,0x00,0xFF  ),
                                System.Drawing.Color.FromArgb(0xFF,0x00,0x00), System.Drawing.Color.FromArgb(0x00,0xFF,0x00 )
                            },
                            RawLedCount = 17 * 3
                        })
                        {
                            // The LED split 3+11+3 sums to 17, equal to LedCount. A custom colour
                            // editor type is attached for the button defaults.
                            TelemetryLedsLabel = "Shiftlights LEDs"
                        }
                        .SetLedSplit(new LedSplit(3, 11, 3))
                        .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorBravitiaMayaris2))
                    );
                    // The composite wraps both slots of the array, in the order screen first, then
                    // LEDs.
                    return new CompositeDeviceInstance(instances);
                },
                DetectionDescriptor = new USBRequest(17842, 25176),
                Brand = Brands.BrandBravitia,
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };
        }
    }
}
