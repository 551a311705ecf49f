/*
 * Yields three Esportsim GTW descriptors, all with VID 1240, each with its own PID. Each builds an
 * LED module driven by a StandardProtocolManager over the mapper from GetGTWMapping. Each wraps
 * that module in a LedSerialDeviceExtension. Only the Ultra factory returns a composite of the
 * module and its extension. Illumina and Neat return the module itself. Changing GetGTWMapping
 * changes the button and LED layout of all three.
 */
using LanleLio;
using LanleLio.Mapper;
using SimHub.Plugins.Devices.Regisry;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using SimHub.Plugins.OutputPlugins.SerialComm;
using System.Collections.Generic;
using System.Drawing;

namespace SimHub.Plugins.Devices.Registry
{
    internal class EsportsimDevicesRegistry: IDeviceDescriptorsRegistry
    {
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // GTW Ultra is the one entry whose factory returns the serial extension inside a
            // CompositeDeviceInstance.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "ACBAC523-D325-481B-99FA-DF93B9B837D7",
                MaximumInstances=1,
                Name="Esportsim GTW Ultra",
                Factory = ()=>
                {
                    // The eight default colours are all FromArgb(255, 0, 0), pure red, one for
                    // each of the eight buttons in the GTW mapping. The 1+9+1 split sums to 11,
                    // the value passed as the second constructor argument.
                    LedModuleDevice ledModule = new LedModuleDevice(
                            new LedModuleSettings<StandardProtocolManager>("Esportsim GTW Ultra", 11, 8, -1,
                                new Color[] {
                                    Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 0),
                                    Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 0)
                                }, null,
                                new StandardProtocolManager(GetGTWMapping()), null)
                            { VID = 1240, PID = 58872 }
                            .SetLedSplit(new LedSplit(1,9,1))
                            .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorEsportsimGTWUltra))
                    );
                    // The extension is constructed from the LED module instance created just
                    // above, so both refer to the same module.
                    LedSerialDeviceExtension serialExtension = new LedSerialDeviceExtension(ledModule);
                    // Module first, then extension, are passed to the composite.
                    return new CompositeDeviceInstance(ledModule,serialExtension);
                },
                Brand = Brands.BrandEsportsim,
                DetectionDescriptor=new USBRequest(1240,58872)
            };

            // Identical to Ultra except for the name, PID 58806 and colour editor type.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "2A24D225-6F60-4AF5-AE2D-932063A3C289",
                MaximumInstances = 1,
                Name = "Esportsim GTW Illumina",
                Factory = () =>
                {
                    // Settings match the Ultra entry, including the 1+9+1 split over 11 LEDs and
                    // the eight red defaults.
                    LedModuleDevice ledModule = new LedModuleDevice(
                            new LedModuleSettings<StandardProtocolManager>("Esportsim GTW Illumina", 11,
                                    8, -1,
                                    new Color[] {
                                        Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 0),
                                        Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 0)
                                    }, null,
                                    new StandardProtocolManager(GetGTWMapping()), null)
                                { VID = 1240, PID = 58806 }
                                .SetLedSplit(new LedSplit(1, 9, 1))
                            .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorEsportsimGTWIllumina))
                    );
                    // The extension is built from the module, but no reference to it is kept, and
                    // the factory returns the module rather than a composite.
                    new LedSerialDeviceExtension(ledModule);
                    return ledModule;
                },
                Brand = Brands.BrandEsportsim,
                DetectionDescriptor = new USBRequest(1240, 58806)
            };

            // GTW Neat passes -1 where the other GTW entries pass 11 and sets no LedSplit. The
            // mapper still includes LedRangeMap(0, 11).
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "C1F7F76B-C218-4B8F-854A-2D3C3A1F4115",
                MaximumInstances = 1,
                Name = "Esportsim GTW Neat",
                Factory = () =>
                {
                    LedModuleDevice ledModule = new LedModuleDevice(
                            new LedModuleSettings<StandardProtocolManager>("Esportsim GTW Neat", -1, 8, -1,
                            new Color[] {
                                Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 0),
                                Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 0)
                            }, null,
                            new StandardProtocolManager(GetGTWMapping()), null) { VID = 1240, PID = 58805 }.SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorEsportsimGTWNeat))
                    );
                    // As with Illumina, the extension is created from the module and the module
                    // alone is returned.
                    new LedSerialDeviceExtension(ledModule);
                    return ledModule;
                },
                Brand = Brands.BrandEsportsim,
                DetectionDescriptor = new USBRequest(1240, 58805)
            };
        }

        /// <summary>
        /// A new mapper is built on each call. LedRangeMap(0, 11) comes first, then eight
        /// ButtonMaps with indices 5, 4, 3, 0, 1, 2, 7, 6. That is each of 0 to 7 exactly once, so
        /// the button order differs from the index order.
        /// </summary>
        private IPhysicalMapper GetGTWMapping()
        {
            return new PhysicalMapper(
                    new LedRangeMap(0, 11),
                    new ButtonMap(5),
                    new ButtonMap(4),
                    new ButtonMap(3),
                    new ButtonMap(0),
                    new ButtonMap(1),
                    new ButtonMap(2),
                    new ButtonMap(7),
                    new ButtonMap(6)
                );
        }
    }
}
