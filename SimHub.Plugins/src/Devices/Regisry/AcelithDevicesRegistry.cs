/*
 * Declares three Acelith device descriptors, each pairing a USB detection request with a factory
 * that builds the device instance only when called. Each factory wraps LED module options in
 * settings whose driver is a StandardProtocolManager built from a physical mapper. The mapper
 * lists, in physical LED order, single button LEDs, a telemetry range and button groups. The PRO
 * model also combines a flipped bitmap display with its LED module in one composite instance, and
 * its screen has its own detection descriptor. All three share VID 5840 and differ only in PID.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
// using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.SimHubScreen;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using LanleLio.Mapper;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;

namespace SimHub.Plugins.Devices.Regisry;

/// <summary>
/// Acelith devices: for each device, the USB ids in the options must match its DetectionDescriptor,
/// and the button colour arrays must match ButtonsCount.
/// </summary>
public class AcelithDevicesRegistry : IDeviceDescriptorsRegistry
{
    /// <summary>
    /// Descriptors come from yield return, so each enumeration creates new descriptor objects. The
    /// LED drivers and devices are built only when a descriptor's Factory is invoked.
    /// </summary>
    public IEnumerable<DeviceDescriptor> GetDevices()
    {
        // The three LedSplit values, 3 + 6 + 3, add up to 12, the LedCount. The six red default
        // colours match ButtonsCount 6, which covers the button indices 0 to 5 used by the mapper.
        yield return new DeviceDescriptor
        {
            DeviceTypeID = "B998A6C8-1F34-448E-8C1A-C6FB0AC4F0D9",
            MaximumInstances = 1,
            Name = "Acelith Ace One Button Plate",
            Factory = () =>
            {
                // No RawLedCount is set here, unlike the other two models. The mapper has six
                // single button entries and a telemetry range of 12, giving 18 physical LEDs.
                return new LedModuleDevice(
                    new LedModuleSettings<StandardProtocolManager>(
                        new LedModuleOptions
                        {
                            DeviceName = "Acelith Ace One Button Plate",
                            ButtonsCount = 6,
                            LedCount = 12,
                            DefaultButtonsColor = Enumerable.Repeat(Color.Red, 6).ToArray(),
                            LedDriver = new StandardProtocolManager(GetAceOneButtonPlateMapping()),
                            LedSplit = new LedSplit( 3, 6, 3),
                            DefaultButtonsColorEditorType = typeof(DefaultColorsEditorAcelithAceOneButtonPlate),
                            VID = 5840,
                            PID = 4930
                        }
                    )
                );
            },
            Brand = Brands.BrandAcelith,
            DetectionDescriptor = new USBRequest(5840, 4930, false)
        };

        // ButtonsCount 14 covers button indices 0 to 13, including the two group maps at 12 and
        // 13. The 14 default colours match that count, and the single LedSplit value 9 equals
        // LedCount.
        yield return new DeviceDescriptor
        {
            DeviceTypeID = "E620E40D-69A5-458A-873B-307471DA2316",
            MaximumInstances = 1,
            Name = "Acelith GT-Phenom",
            Factory = () =>
            {
                return new LedModuleDevice(
                    new LedModuleSettings<StandardProtocolManager>(
                        new LedModuleOptions
                        {
                            DeviceName = "Acelith GT-Phenom",
                            ButtonsCount = 14,
                            LedCount = 9,
                            RawLedCount = 31,
                            DefaultButtonsColor = Enumerable.Repeat(Color.Red, 14).ToArray(),
                            LedDriver = new StandardProtocolManager(GetGTPhenomMapping()),
                            DefaultButtonsColorEditorType = typeof(DefaultColorsEditorAcelithGTPhenom),
                            VID = 5840,
                            PID = 4932,
                            LedSplit = new(9)
                        }
                    )
                );
            },
            Brand = Brands.BrandAcelith,
            DetectionDescriptor = new USBRequest(5840, 4932, false)
        };

        // LedSplit 3 + 9 + 3 equals LedCount 15. ButtonsCount 12 covers button indices 0 to 11 in
        // the PRO mapper, the last two being the groups of 4.
        yield return new DeviceDescriptor
        {
            DeviceTypeID = "1B055B57-F45A-4CC2-BAE8-2A9886DF5987",
            MaximumInstances = 1,
            Name = "Acelith GT-Phenom PRO",
            Factory = () =>
            {
                // A display and an LED module are combined into one instance; the screen is
                // detected separately through ScreenDetectionDescriptor.
                var devices = new CompositableDeviceInstance[]
                {
                    new BitmapDisplayDevice<DALRATRASettings>(new(){ FlipDisplay =  true }),
                    new LedModuleDevice(
                        new LedModuleSettings<StandardProtocolManager>(
                            new LedModuleOptions
                            {
                                DeviceName = "Acelith GT-Phenom PRO",
                                ButtonsCount = 12,
                                LedCount = 15,
                                RawLedCount = 33,
                                DefaultButtonsColor =  Enumerable.Repeat(Color.Red, 12).ToArray(),
                                LedDriver = new StandardProtocolManager(GetGTPhenomProMapping()),
                                DefaultButtonsColorEditorType =  typeof(DefaultColorsEditorAcelithGTPhenomPro),
                                VID = 5840,
                                PID =4936,
                                LedSplit = new(3, 9, 3),
                            }
                        )
                    ),
                };

                // The other two factories return the LedModuleDevice directly, but this one
                // returns a composite holding the display and the LED module in array order.
                return new CompositeDeviceInstance(devices);
            },
            Brand = Brands.BrandAcelith,
            DetectionDescriptor = new USBRequest(5840, 4936, false),
            ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
        };
    }

    /// <summary>
    /// The order of entries is the physical LED order on the device. Here there are 10 single
    /// button LEDs, 15 telemetry LEDs and two groups of 4, giving 33, which matches RawLedCount.
    /// </summary>
    private IPhysicalMapper GetGTPhenomProMapping()
    {
        // Counting positions in list order: LEDs 0–4 are buttons 0–4, LEDs 5–19 are telemetry
        // 0–14, LEDs 20–24 are buttons 5–9, LEDs 25–28 are button 10, and LEDs 29–32 are button
        // 11. Inserting an entry shifts every later LED.
        return new PhysicalMapper(
            new ButtonMap(0),
            new ButtonMap(1),
            new ButtonMap(2),
            new ButtonMap(3),
            new ButtonMap(4),
            new LedRangeMap(0, 15),
            new ButtonMap(5),
            new ButtonMap(6),
            new ButtonMap(7),
            new ButtonMap(8),
            new ButtonMap(9),
            new ButtonGroupMap(10, 4),
            new ButtonGroupMap(11, 4)
        );
    }
    /// <summary>
    /// Buttons 3 and 8 each appear twice, so two physical LEDs show the same button. The entries
    /// are 13 single LEDs, 9 telemetry LEDs and two groups of 4, giving 31, which matches
    /// RawLedCount.
    /// </summary>
    private IPhysicalMapper GetGTPhenomMapping()
    {
        // By position: LED 0 is button 0, LEDs 1–3 are buttons 1–3, LED 4 repeats button 3, and
        // LEDs 5–6 are buttons 4–5. LEDs 7–15 are telemetry 0–8. LEDs 16–18 are buttons 6–8, LED
        // 19 repeats button 8, and LEDs 20–22 are buttons 9–11. LEDs 23–26 are button 12 and LEDs
        // 27–30 are button 13.
        return new PhysicalMapper(
            new ButtonMap(0),
            new ButtonMap(1), new ButtonMap(2), new ButtonMap(3),
            new ButtonMap(3), new ButtonMap(4), new ButtonMap(5),
            new LedRangeMap(0, 9),
            new ButtonMap(6), new ButtonMap(7), new ButtonMap(8),
            new ButtonMap(8), new ButtonMap(9), new ButtonMap(10), new ButtonMap(11),
            new ButtonGroupMap(12, 4),
            new ButtonGroupMap(13, 4)
        );
    }

    /// <summary>
    /// The 12 telemetry LEDs sit between three buttons on each side.
    /// </summary>
    private IPhysicalMapper GetAceOneButtonPlateMapping()
    {
        // By position: LEDs 0–2 are buttons 0–2, LEDs 3–14 are telemetry 0–11, and LEDs 15–17 are
        // buttons 3–5.
        return new PhysicalMapper(
            new ButtonMap(0),
            new ButtonMap(1), new ButtonMap(2),
            new LedRangeMap(0, 12),
            new ButtonMap(3), new ButtonMap(4), new ButtonMap(5)
        );
    }
}
