/*
 * Registers three 3DRap devices through the GetDevices iterator. Viri pairs a DalraTra screen with
 * a 19-LED module, while Vota and Roger are LED-module devices that carry a button mapping. Each
 * descriptor allows one instance and is detected by USB vendor 0x0CC1 with its own product id of
 * 5, 6 or 9. The same pair is also set on that device's LED module settings, so the two must
 * agree.
 */
using LanleLio.Mapper;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Collections.Generic;

namespace SimHub.Plugins.Devices.Regisry
{
    /// <summary>
    /// Holds no state; its devices are reachable only through GetDevices.
    /// </summary>
    public class ThreeDRapDevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// As an iterator, this builds each descriptor only when a caller enumerates to it; the
        /// factory lambdas inside run later, only when invoked.
        /// </summary>
        [DeviceDescriptorsProvider]
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // Viri pairs a DalraTra screen with a 19 LED strip. The split 4 + 11 + 4 adds up to 19
            // and should keep matching the LED count when either one changes.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "9C234BAE-EA7B-4160-A6F9-EBAA6F0BF648",
                MaximumInstances = 1,
                Name = "3DRap Viri",
                Factory = () => new CompositeDeviceInstance(
                    new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings()),
                     new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>("-", "3DRap Viri", 19) { VID = 0x0CC1, PID = 5 }.SetLedSplit(
                        new LedSplit(new[] {
                            4, 11, 4
                        })))
                    ),
                Brand = Brands.Brand3DRAP, //this will pickup the logo
                DetectionDescriptor = new USBRequest(vid: 0x0CC1, pid: 0x5, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenHubUnclassified
            };
            // The three numbers sit where the Renvenex registry names LedCount, FADECSpeedLimit
            // and FADECLowFuelLimit, here -1, 7 and -1. There are seven colours, as many as the
            // entries GETVotaMapping returns.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "BE3911F9-B764-4D35-B98E-A103A51E9DD8",
                MaximumInstances = 1,
                Name = "3DRap Vota",
                Factory = () =>
                   new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>
                       ("3DRap Vota",
                       -1, 7, -1,
                       new[] { System.Drawing.Color.FromArgb(0, 173, 0),
                           System.Drawing.Color.FromArgb(0, 173, 0),
                           System.Drawing.Color.FromArgb(0, 173, 0),
                           System.Drawing.Color.FromArgb(255, 0, 0),
                           System.Drawing.Color.FromArgb(255, 0, 0),
                           System.Drawing.Color.FromArgb(255, 0, 0),
                           System.Drawing.Color.FromArgb(153, 153, 153)}, null,
                           new StandardProtocolManager(GETVotaMapping()))
                   {
                       // These repeat the vendor and product id of the detection request below.
                       VID = 0x0CC1, PID = 6
                   }.SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditor3DRapVota)))
                ,
                DetectionDescriptor = new USBRequest(vid: 0x0CC1, pid: 0x6, false),
                Brand = Brands.Brand3DRAP, //this will pickup the logo
            };
            // Built like Vota, but all seven colours are the single value (0, 131, 160).
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "AA8C0A07-E81F-460D-929A-378F7F6DFC92",
                MaximumInstances = 1,
                Name = "3DRap Roger",
                Factory = () =>
                   new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>
                       ("3DRap Roger",
                       -1, 7, -1,
                       new[] { System.Drawing.Color.FromArgb(0, 131, 160),
                           System.Drawing.Color.FromArgb(0, 131, 160),
                           System.Drawing.Color.FromArgb(0, 131, 160),
                           System.Drawing.Color.FromArgb(0, 131, 160),
                           System.Drawing.Color.FromArgb(0, 131, 160),
                           System.Drawing.Color.FromArgb(0, 131, 160),
                           System.Drawing.Color.FromArgb(0, 131, 160)}, null,
                           new StandardProtocolManager(GETRogerMapping()))
                   {
                       // PID 9 must match the detection request; the margin is a WPF Thickness of
                       // left -120, top -200, right -120, bottom -180 for the colour editor's
                       // focus area.
                       VID = 0x0CC1, PID = 9
                   }.SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditor3DRapRoger))
                   .SetDefaultButtonsColorEditorFocusAreaMargin(new System.Windows.Thickness(-120, -200, -120, -180)))
                ,
                DetectionDescriptor = new USBRequest(vid: 0x0CC1, pid: 0x9, false),
                Brand = Brands.Brand3DRAP, //this will pickup the logo
            };
        }
        /// <summary>
        /// Entries are numbered 0, 1, 2, 5, 4, 3, 6, so against straight order the fourth and sixth
        /// swap; each call returns a new mapper.
        /// </summary>
        private static PhysicalMapper GETVotaMapping()
        {
            return new PhysicalMapper(
                new ButtonMap(0),
                new ButtonMap(1),
                new ButtonMap(2),
                new ButtonMap(5),
                new ButtonMap(4),
                new ButtonMap(3),
                new ButtonMap(6)
                );
        }
        /// <summary>
        /// Repeats GETVotaMapping's order entry for entry, as a separate instance on each call.
        /// </summary>
        private static PhysicalMapper GETRogerMapping()
        {
            return new PhysicalMapper(
                new ButtonMap(0),
                new ButtonMap(1),
                new ButtonMap(2),
                new ButtonMap(5),
                new ButtonMap(4),
                new ButtonMap(3),
                new ButtonMap(6)
                );
        }
    }
}
