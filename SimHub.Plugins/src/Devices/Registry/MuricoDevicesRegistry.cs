/*
 * Registers a single Murico device type whose factory builds one composite instance, pairing a
 * bitmap display with an LED and button module. The device is found by its USB vendor and product
 * IDs, and its screen is found behind a parent hub. MaximumInstances is 1, so only one such device
 * is handled at a time.
 */
using SimHub.Plugins.Devices;
using SimHub.Plugins.Devices.Regisry;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Collections.Generic;
using System.Drawing;

namespace SimHub.Plugins.Devices.Registry
{
    internal class MuricoDevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// This is an iterator that yields exactly one descriptor. Factory is a lambda, so each
        /// call builds a new display and LED module pair rather than sharing one.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // In the LED options, the three LedSplit values add up to LedCount (2 + 12 + 2 = 16).
            // DefaultButtonsColor holds 17 colors, the same as ButtonsCount.
            // DefaultButtonsColorEditorType names the editor used for that color list.
            yield return new DeviceDescriptor() { 
                DeviceTypeID = "615A75CB-930F-4572-8F5F-CC887B9A37DB", Name = "Murico Raiden X", MaximumInstances = 1,
                Factory = () => new CompositeDeviceInstance(new CompositableDeviceInstance[] {
                    new BitmapDisplayDevice<OutputPlugins.GraphicalDash.DALRATRASettings>(new OutputPlugins.GraphicalDash.DALRATRASettings() { IsFixedOrientationLegacy = true }),
                    new LedModuleDevice(new LedModuleSettings<MuricoHIDManager>(new LedModuleOptions()
                        {
                            DeviceName = "Murico Raiden X", LedCount = 16, ButtonsCount = 17, 
                            LedSplit = new LedSplit(2, 12, 2), DefaultButtonsColor = new[]{ Color.FromArgb(255,0,0), Color.FromArgb(255,140,0), Color.FromArgb(255,255,0), Color.FromArgb(0,255,0), Color.FromArgb(0,255,255), Color.FromArgb(255,0,255), Color.FromArgb(255,0,255), Color.FromArgb(0,255,255), Color.FromArgb(0,255,0), Color.FromArgb(255,255,0), Color.FromArgb(255,140,0), Color.FromArgb(255,0,0), Color.FromArgb(255,140,0), Color.FromArgb(255,0,0), Color.FromArgb(0,255,255), Color.FromArgb(0,255,0), Color.FromArgb(255,0,255) }
                            , DefaultButtonsColorEditorType = typeof(DefaultColorsEditorMuricoRaidenX)
                            , RawLedCount = 48
                        }))
                }),
                Brand = Brands.BrandMurico,
                DetectionDescriptor = new USBRequest(0x16D0, 0x1333), ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };
        }
    }
}
