/*
 * Declares two hard-coded, single-instance VNM LED module devices, a button plate and a steering
 * wheel, each with its own protocol manager type, default color list and color editor type.
 * Neither reports a screen. Each is detected by a USB request; the two requests share the first
 * value 0x0483 and differ only in the second (0xA3DA versus 0xA3D9).
 */
using SimHub.Plugins.Devices.Regisry;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Collections.Generic;
using System.Drawing;

namespace SimHub.Plugins.Devices.Registry
{
    internal class VNMDevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// Yields the descriptors lazily in a fixed order, with the button plate first. Each
        /// enumeration creates new descriptor objects, and each Factory call creates a new
        /// LedModuleDevice with fresh settings.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // The button plate gets a single LED split group of 9, applied to the settings
            // returned by SetDefaultButtonsColorEditorType. The inline comments label each default
            // color entry by position and name.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "5864656A-7888-414B-86FE-33E6301B3C4C",
                MaximumInstances = 1,
                Name = "VNM Apex Button Plate",
                Factory = () => new LedModuleDevice(new LedModuleSettings<VNMWheelButtonPlateManager>(
                        "VNM Apex Button Plate", 9, 9, 0,
                        new Color[ ] {
                            Color.FromArgb(255, 0, 0), //1. FLASH LIMITER
                            Color.FromArgb(0, 255, 0), //2. N

                            Color.FromArgb(0, 0, 255), //3. BOX
                            Color.FromArgb(255, 140, 0), //4. ENGINE COOL

                            Color.FromArgb(255, 140, 0), //5. MARKER
                            Color.FromArgb(0, 0, 255), //6. FOG
                            Color.FromArgb(0, 255, 0), //7. 1
                            Color.FromArgb(255, 0, 0), //8. 2
                            Color.FromArgb(0, 206, 209), //9. RAIN

                            Color.FromArgb(255,255,255) //10. SEQ
                        }).SetDefaultButtonsColorEditorType<LedModuleSettings<VNMWheelButtonPlateManager>>(typeof(DefaultColorsEditorVNMWheelButtonPlate))
                .SetLedSplit(new LedSplit(new int[] { 9 }))),
                DetectionDescriptor = new USBRequest(0x0483, 0xA3DA,false),
                Brand = Devices.Regisry.Brands.BrandVNM,
                ScreenDetectionDescriptor=ScreenUSBRequest.NoScreen
            };
            // Unlike the button plate, the wheel passes -1 as the first numeric argument to
            // LedModuleSettings and sets no LedSplit. Its twelve default colors follow the
            // numbered labels in the inline comments.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "C2993FA7-D762-467E-9335-8EDAAB9F8873",
                MaximumInstances = 1,
                Name = "VNM GT Steering Wheel",
                Factory = () => new LedModuleDevice(new LedModuleSettings<VNMGTWheelManager>(
                        "VNM GT Steering Wheel", -1, 12, 0,
                        new Color[ ] {
                            Color.FromArgb(255, 0, 0), //1. FLASH LIMITER
                            Color.FromArgb(0, 255, 0), //2. FUEL

                            Color.FromArgb(0, 0, 255), //3. WATER
                            Color.FromArgb(255, 140, 0), //4. OIL

                            Color.FromArgb(0, 206, 209), //5. EXTRA A
                            Color.FromArgb(255, 0, 255), //6. EXTRA B
                            Color.FromArgb(255, 0, 255), //7. EXTRA C
                            Color.FromArgb(0, 206, 209), //8. EXTRA D

                            Color.FromArgb(255, 140, 0), //9. MARKER
                            Color.FromArgb(0, 0, 255), //10. FOG
                            Color.FromArgb(0, 255, 0), //11. LOW BEAMS
                            Color.FromArgb(255, 0, 0)  //12. HIGH BEAMS

                        }).SetDefaultButtonsColorEditorType<LedModuleSettings<VNMGTWheelManager>>(typeof(DefaultColorsEditorVNMGTWheel))),
                DetectionDescriptor = new USBRequest(0x0483, 0xA3D9,false),
                Brand = Devices.Regisry.Brands.BrandVNM,
                ScreenDetectionDescriptor=ScreenUSBRequest.NoScreen
            };
        }
    }
}
