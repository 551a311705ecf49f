/*
 * Declares a single steering wheel descriptor whose LED module settings come from
 * LedModuleOptions: 14 LEDs, 13 buttons and one hex default colour per button. Besides the VID/PID
 * detection descriptor, it has an Available check that reads HID product names through HidSharp.
 */
using LanleLio.Mapper;
using HidSharp;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Collections.Generic;
using System.Linq;
using LedModules = SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;

namespace SimHub.Plugins.Devices.Regisry
{
    /// <summary>
    /// Registry for DRAROVIO hardware.
    /// </summary>
    public class DRAROVIODevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// Iterator that yields one descriptor; each enumeration produces a new descriptor with new
        /// Factory and Available delegates.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // There are thirteen colours, one per button in ButtonsCount, and the 2+10+2 split
            // adds up to LedCount 14; keep both in line when the counts change. The LedModules
            // alias names the namespace, which holds a class of the same name, hence
            // LedModules.LedModules.Color. Available lists local HID devices with the same IDs as
            // DetectionDescriptor and requires an exact, case-sensitive product-name match.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "73C2FA37-D04C-429D-90C5-FDF69659386A",
                MaximumInstances = 1,
                Name = "DRAROVIO R295 Steering Wheel",
                Brand = Brands.BrandDRAROVIO,
                Factory = () => new LedModuleDevice(new LedModuleSettings<DRAROVIOManagerR295>(new LedModuleOptions
                {
                    DeviceName = "DRAROVIO R295 Steering Wheel",
                    LedCount = 14,
                    ButtonsCount = 13,
                    EncodersCount = 0,
                    DefaultButtonsColor = new[]
                    {
                        LedModules.LedModules.Color("FFFF00"),
                        LedModules.LedModules.Color("00FF00"),
                        LedModules.LedModules.Color("0000FF"),
                        LedModules.LedModules.Color("AAFFFF"),
                        LedModules.LedModules.Color("FF0000"),
                        LedModules.LedModules.Color("FFFF00"),
                        LedModules.LedModules.Color("00FFFF"),
                        LedModules.LedModules.Color("FF00FF"),
                        LedModules.LedModules.Color("AAFFFF"),
                        LedModules.LedModules.Color("FF0000"),
                        LedModules.LedModules.Color("00FFFF"),
                        LedModules.LedModules.Color("00FF00"),
                        LedModules.LedModules.Color("FF0000"),
                    },
                    RawLedCount = 60,
                    DefaultButtonsColorEditorType = typeof(DefaultColorsEditorVRSR295SteeringWheel),
                    LedSplit = new LedSplit(new[]
                    {
                        2, 10, 2
                    })
                })),
                Available = () => DeviceList.Local.GetHidDevices(0x0483, 0xA44C)
                    .ToList()
                    .Any(i => i.GetProductName() == "DRAROVIO R295 [USB]"),
                DetectionDescriptor = new USBRequest(0x0483, 0xA44C, false),
            };
        }
    }
}
