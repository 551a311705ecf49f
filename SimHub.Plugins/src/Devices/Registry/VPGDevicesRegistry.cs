/*
 * Supplies the fixed catalogue of one brand's wheel and display hardware. Each descriptor pairs a
 * USB vendor and product ID, used for detection, with a factory lambda that builds the device only
 * when it is invoked. GetDevices yields the descriptors in order. The three private helpers build
 * the button-group LED mappers that the protocol managers inside those factories use. Nothing is
 * stored between calls, so each enumeration and each factory call creates fresh objects.
 */
using LanleLio.Mapper;
using LanleLio.Reports;
using GameReaderCommon;
using SimHub.Plugins.Devices.Regisry;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SimHub.Plugins.Devices.Registry
{
    /// <summary>
    /// Has no fields, so instances are interchangeable and GetDevices can be enumerated any number
    /// of times.
    /// </summary>
    class VPGDevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// Iterator method: descriptors are created one at a time as the caller enumerates, and no
        /// device object exists until a descriptor's Factory is called. It yields six descriptors;
        /// the first relies entirely on LedModules.VPGFactory for its LED settings.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            /**************************/
            // VPG PRODUCTS//
            /************************/
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "4CEA18F8-FB91-459B-B280-13551CD0BE34",
                MaximumInstances = 1,
                Name = "VPG Sim Stealth",
                Factory = () => new LedModuleDevice(LedModules.VPGFactory()),
                Brand = Brands.BrandVPG,
                DetectionDescriptor = new USBRequest(8137, 33538)
            };

            // Mustang wheel: 13 buttons, each defaulting to white, one per group in
            // GetVPGMustangMapping. Those groups hold 10×4 + 3×12 = 76 LEDs, which equals
            // RawLedCount. VID/PID appear both in the options and in DetectionDescriptor, so a
            // change must be made in both places.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "CE160D71-C1AB-49AA-9F02-4CB667DE4328",
                MaximumInstances = 1,
                Name = "VPG Mustang GT3",
                Factory = () => new LedModuleDevice(
                    new LedModuleSettings<StandardProtocolManager>(new LedModuleOptions { DeviceName = "VPG Mustang GT3", 
                        ButtonsCount = 13, 
                        DefaultButtonsColor = Enumerable.Repeat(Color.White, 13).ToArray(),
                        DefaultButtonsColorEditorType = typeof(DefaultColorsEditorVPGMustangGT3),
                        RawLedCount = 76,
                        LedDriver = new StandardProtocolManager(GetVPGMustangMapping()), VID = 8137, PID = 33491 })),
                Brand = Brands.BrandVPG,
                DetectionDescriptor = new USBRequest(8137, 33491)
            };
            // Composite of a bitmap display and an LED module, with the display flipped and not
            // locked to the legacy fixed orientation. The LED split 3,10,3 covers 16 LEDs.
            // ScreenDetectionDescriptor lets the screen part be found separately from the USB LED
            // device.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "C7E8EFAC-0428-4BAA-9D95-81F01C07F86B",
                MaximumInstances = 1,
                Name = "VPG VRSPG Pro",
                Factory = () => new CompositeDeviceInstance(
                    new BitmapDisplayDevice<DALRATRASettings>(
                        new DALRATRASettings(null)
                        {
                            IsFixedOrientationLegacy = false, FlipDisplay = true
                        }
                        ),
                    new LedModuleDevice(LedModules.VPGVRSPGProFactory()).SetLedSplit(new LedSplit(new int[] { 3,10,3 }))),
                Brand = Brands.BrandVPG,
                DetectionDescriptor = new USBRequest(8137, 33539),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenHubUnclassified
            };
            // Primary, recommended member of the VPGT variant group; it names itself as both
            // parent and group. The 16 default colours match the 16 groups in GetVPGTMapping.
            // Those groups total 12×4 + 4×12 = 96 LEDs, the same as the constructor's last
            // argument. It shares product ID 33540 with the Advanced variant below.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "3E1B147F-2D65-4404-9347-958BCB3F6DA8",
                ParentDeviceTypeID = "3E1B147F-2D65-4404-9347-958BCB3F6DA8",
                VariantGroup = "3E1B147F-2D65-4404-9347-958BCB3F6DA8",
                PrimaryVariant = true,
                IsRecommendedVariant = true,
                VariantDescription = Brands.SimpleVariant,
                MaximumInstances = 1,
                Name = "VPG VPGT",
                Factory = () => new LedModuleDevice(
                    new LedModuleSettings<StandardProtocolManager>("VPG VPGT", 0, 16, -1, new Color[] {  Color.FromArgb(128,0,128),   Color.FromArgb(127,255,0),    Color.FromArgb(245,245,245),     Color.FromArgb(255,0,0),    Color.FromArgb(255,165,0),    Color.FromArgb(238,130,238),     Color.FromArgb(255,0,0),
                    Color.FromArgb(0,255,255),    Color.FromArgb(245,245,245),    Color.FromArgb(255,255,0),    Color.FromArgb(0,255,255),    Color.FromArgb(238,130,238),   Color.FromArgb(125,0,0),    Color.FromArgb(0,125,0),     Color.FromArgb(245,245,245),     Color.FromArgb(0,0,125)
                    }, null, new StandardProtocolManager(GetVPGTMapping()), 96) { VID = 8137, PID = 33540 }.SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorVPGVPGT))),
                Brand = Brands.BrandVPG,
                DetectionDescriptor = new USBRequest(8137, 33540)
            };
            
            // Porsche wheel: 14 buttons with 14 default colours.
            // GetVPGPorsche911CupSimWheelMapping totals 66 LEDs, matching RawLedCount. The driver
            // also sends a 64-byte telemetry report as soon as possible. Its fields are a 0x71
            // marker, running and paused flags, the gear as Int16, a float computed as SpeedKmh ×
            // 3.6, RPM as a float, a 0x2 marker, then ignition and engine-started flags. Each
            // field is a lambda, so it reads LastData when invoked. When data is missing, the
            // fields fall back to 0 or gear "N".
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "C8591892-CEF3-41D1-A4E3-31A14FE24026",
                MaximumInstances = 1,
                Name = "VPG Porsche 911 Cup Sim Wheel",
                Factory = () => new LedModuleDevice(
                    new LedModuleSettings<StandardHIDLedManager>(new LedModuleOptions
                        {
                            DeviceName = "VPG Porsche 911 Cup Sim Wheel",
                            ButtonsCount = 14,
                            DefaultButtonsColor =
                                new[]
                                {
                                    Color.FromArgb(0, 0, 128),
                                    Color.FromArgb(50, 205, 50),
                                    Color.FromArgb(238, 130, 238),
                                    Color.FromArgb(255, 0, 0),
                                    Color.FromArgb(128, 0, 128),
                                    Color.FromArgb(255, 0, 0),
                                    Color.FromArgb(0, 0, 128),
                                    Color.FromArgb(255, 255, 0),
                                    Color.FromArgb(238, 130, 238),
                                    Color.FromArgb(128, 0, 128),
                                    Color.FromArgb(255, 0, 0),
                                    Color.FromArgb(240, 248, 255),
                                    Color.FromArgb(0, 0, 128),
                                    Color.FromArgb(245, 245, 245)
                                },
                            VID = 5824,
                            PID = 33492,
                            RawLedCount = 66,
                            LedDriver =
                                new StandardHIDLedManager(
                                    8137, 33492,
                                    GetVPGPorsche911CupSimWheelMapping(), 
                                    64, 104, 0x00FF00,119, true,
                                    new List<IReportProvider>
                                    {
                                        new ReportBuilderProvider{FrequencyMode = ReportFrequency.Asap, ReportLength = 64}
                                            .AddConst(0x71)
                                            .AddByte(() => (byte) ((PluginManager.Instance.LastData?.GameRunning ?? false) ? 1 : 0))
                                            .AddByte(() => (byte) ((PluginManager.Instance.LastData?.GamePaused ?? false) ? 1 : 0))
                                            .AddInt16(() => (short) GameManagerBaseMaths.GearToInt(PluginManager.Instance.LastData?.NewData?.Gear ?? "N"))
                                            .AddFloat(() =>(float)( (PluginManager.Instance.LastData?.NewData?.SpeedKmh??0) * 3.6))
                                            .AddFloat(() => (float)(PluginManager.Instance.LastData?.NewData?.Rpms ?? 0))
                                            .AddConst(0x2)
                                            .AddByte(() => (byte) ((PluginManager.Instance.LastData?.NewData?.EngineIgnitionOn ?? 0) == 1 ? 1 : 0))
                                            .AddByte(() => (byte) ((PluginManager.Instance.LastData?.NewData?.EngineStarted ?? 0) == 1 ? 1 : 0))
                                    },
                                    echoGetFeatureRequestToOutput: false),
                            DefaultButtonsColorEditorType = typeof(DefaultColorsEditorVPGPorsche911CupSimWheel)
                        })),
                Brand = Brands.BrandVPG,
                DetectionDescriptor = new USBRequest(8137, 33492)
            };
            
            // Deprecated, non-primary Advanced variant in the VPGT group, detected by the same
            // 8137/33540 IDs as the simple variant. It passes no default colours and uses a
            // NeutralLedsMapper instead of a button-group mapping, keeping the 96 LED count.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "DB25B0DF-C818-4488-BC97-62DCEF13CFCF",
                ParentDeviceTypeID = "3E1B147F-2D65-4404-9347-958BCB3F6DA8",
                VariantGroup = "3E1B147F-2D65-4404-9347-958BCB3F6DA8",
                PrimaryVariant = false,
                IsRecommendedVariant = false,
                VariantDescription = Brands.AdvancedVariant,
                IsDeprecated = true,
                MaximumInstances = 1,
                Name = "VPG VPGT Advanced",
                Factory = () => new LedModuleDevice(
                    new LedModuleSettings<StandardProtocolManager>("VPG VPGT", 96, -1, -1, null, null, new StandardProtocolManager(new NeutralLedsMapper()), null) { VID = 8137, PID = 33540 }),
                Brand = Brands.BrandVPG,
                DetectionDescriptor = new USBRequest(8137, 33540)
            };
        }

        /// <summary>
        /// Builds a new mapper on each call for the Porsche wheel's 14 button groups. Groups 11 and
        /// 13 are listed before 10 and 12, not in index order.
        /// </summary>
        IPhysicalMapper GetVPGPorsche911CupSimWheelMapping()
        {
            // Traced total: groups 0 to 9 give 10×4 = 40, groups 11 and 13 give 1 each, and groups
            // 10 and 12 give 12 each, so 40 + 2 + 24 = 66 LEDs.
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
                new ButtonGroupMap(11, 1),
                new ButtonGroupMap(10, 12),
                new ButtonGroupMap(13, 1),
                new ButtonGroupMap(12, 12)
            });
        }
        
        /// <summary>
        /// Builds a new mapper on each call for the Mustang wheel's 13 button groups, listed in
        /// ascending index order.
        /// </summary>
        IPhysicalMapper GetVPGMustangMapping()
        {
            // Groups 0 to 9 take 4 LEDs each (40) and groups 10 to 12 take 12 each (36), for 76 in
            // total.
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
                new ButtonGroupMap(10, 12),
                new ButtonGroupMap(11, 12),
                new ButtonGroupMap(12, 12)
            });
        }
        
        /// <summary>
        /// Builds a new mapper on each call for the VPGT's 16 button groups, one per default colour
        /// in its descriptor.
        /// </summary>
        IPhysicalMapper GetVPGTMapping()
        {
            // Groups 0 to 11 take 4 LEDs each (48) and groups 12 to 15 take 12 each (48), for the
            // 96 LEDs passed to the VPGT settings.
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
                new ButtonGroupMap(12, 12),
                new ButtonGroupMap(13, 12),
                new ButtonGroupMap(14, 12),
                new ButtonGroupMap(15, 12)
            });
        }
    }
}
