/*
 * Builds the catalogue of supported hardware as a lazily produced sequence of DeviceDescriptor
 * records. Each record pairs a fixed type ID, display name, brand, instance cap and
 * legacy-settings flag with a factory lambda. GetDevices yields the descriptors one at a time in
 * source order, and the factories are only stored, so no device object is built until a caller
 * invokes one. Each factory returns a single BitmapDisplayDevice, a single LedModuleDevice, or a
 * CompositeDeviceInstance that bundles one of each. The only shared state is the set of static
 * brand strings and a local flag that marks two entries deprecated.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.AX206;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.CorsairNexus;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.MMF;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.SymProjects;
using System.Collections.Generic;

namespace SimHub.Plugins.Devices
{
    /// <summary>
    /// Implements IDeviceDescriptorsRegistry without instance state, so every call to GetDevices
    /// yields newly constructed descriptors carrying the same values. Each descriptor's Factory
    /// builds fresh device and settings objects whenever it is invoked instead of handing back a
    /// shared one.
    /// </summary>
    public class DevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// Brand labels assigned to the descriptors' Brand property. Several descriptors reuse one
        /// label, so changing a string here renames that brand for all of them at once. The OEM
        /// "Standard Led device" entries assign no brand and keep whatever default Brand has.
        /// </summary>
        private static readonly string BrandSymProjects = "SymProjects";
        private static readonly string BrandSRH = "SRH";
        private static readonly string BrandDalratra = "Dalratra";
        private static readonly string BrandLcdinfo = "Lcdinfo (USBD480)";
        private static readonly string BrandTuringSmartScreen = "Turing Smart Screen";
        private static readonly string BrandUnbranded = "Unbranded";
        private static readonly string BrandCorsair = "Corsair";
        private static readonly string BrandGridAlnonor = "Grid / ALNONOR";
        private static readonly string BrandBravitia = "Bravitia";
        private static readonly string Brand3DRAP = "3DRap";
        private static readonly string BrandVPG = "VPG Sim";
        private static readonly string BrandCubeControls = "Cube Controls";
        private static readonly string BrandPrecisionSimEngineering = "Precision Sim Engineering";
        private static readonly string BrandSimutec = "Simutec";
        private static readonly string BrandQuaronex = "QuaroNex";
        private static readonly string BrandRenvenexRacing = "Renvenex Racing";
        private static readonly string BrandInnato = "Innato";
        private static readonly string BrandAX206 = "AX206 (Generic)";
        private static readonly string BrandGomezSimIndustries = "Gomez Sim Industries";
        private static readonly string BrandSimCore = "SimCore";

        /// <summary>
        /// Written as an iterator, so the body runs only as the caller enumerates and pauses at
        /// each yield. A caller that stops early never constructs the later descriptors.
        /// Enumerating twice reruns the body and yields new descriptor objects, so callers should
        /// compare entries by DeviceTypeID rather than by reference. The order of the yields here
        /// is the order callers receive.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // This is always false here, so the two GSI entries below, which set IsDeprecated to
            // !isDebug, are always yielded as deprecated. Changing it to true would un-deprecate
            // both at once.
            bool isDebug = false;

            // Single-instance entry whose factory builds a GIMaxDevice with no arguments.
            // CanLoadLegacySettings is false, unlike the IFlag entry that follows.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "2230321F-8237-4455-B9F1-905FDD419F1D",
                MaximumInstances = 1,
                Name = "SymProjects GI Max",
                CanLoadLegacySettings = false,
                Factory = () =>
                {
                    return new GIMaxDevice();
                },
                Brand = BrandSymProjects
            };

            // Same shape as the GI Max entry, but with CanLoadLegacySettings set to true. The
            // factory again passes no settings object to the device.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "968994D6-D802-4E97-9127-6501EC5CF62D",
                MaximumInstances = 1,
                Name = "SymProjects IFlag",
                CanLoadLegacySettings = true,
                Factory = () =>
                {
                    return new SymProjectsIFlagDevice();
                },
                Brand = BrandSymProjects
            };


            // ParentDeviceTypeID equals this entry's own DeviceTypeID, and the SRH G-Force RGB LED
            // entry below points at the same value, so the two share one parent ID. Both also
            // construct LedModuleSettings with the same ProRaceLedsManager type and the same JSON
            // path, and differ only in the name argument.
            yield return new DeviceDescriptor()
            {
                ParentDeviceTypeID = "B315309B-CA7E-40B4-BC3E-CB69847DBDDA",
                DeviceTypeID = "B315309B-CA7E-40B4-BC3E-CB69847DBDDA",
                MaximumInstances = 1,
                Name = "SymProjects Pro-Race Micro",
                CanLoadLegacySettings = true,
                Factory = () =>
                {
                    return new LedModuleDevice(new LedModuleSettings<ProRaceLedsManager>("PluginsData\\Common\\ProRaceRGBLedsSettings.json", "PRO-RACE LEDS"));
                },
                Brand = BrandSymProjects
            };

            // Shares the parent ID, manager type and settings file of the Pro-Race Micro entry.
            // Only DeviceTypeID, Name, Brand and the second settings argument differ, so editing
            // the shared JSON path affects both entries.
            yield return new DeviceDescriptor()
            {
                ParentDeviceTypeID = "B315309B-CA7E-40B4-BC3E-CB69847DBDDA",
                DeviceTypeID = "4843FD73-CF53-461C-BE02-D04501C5D292",
                MaximumInstances = 1,
                CanLoadLegacySettings = true,
                Name = "SRH G-Force RGB LED",
                Factory = () =>
                {
                    return new LedModuleDevice(new LedModuleSettings<ProRaceLedsManager>("PluginsData\\Common\\ProRaceRGBLedsSettings.json", "SRH G-Force RGB LED"));
                },
                Brand = BrandSRH
            };
            
            // A MaximumInstances of 99 lets many such screens coexist, as with the USBD480 and OEM
            // entries. The factory returns a display-only device with default DALRATRASettings.
            // The escaped quotes in Name produce literal inch marks.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "E5D2A652-A53F-414C-88FE-BB92B59F3666",
                MaximumInstances = 99,
                CanLoadLegacySettings = false,
                Name = "Generic Dalratra Screen (4\",4.3\",5\",6.8\")",
                Factory = () =>
                {
                    return new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings());
                },
                Brand = BrandDalratra
            };

            // Uses the same self-referencing parent pattern as Pro-Race Micro: this touch variant
            // is its own parent, and the no-touch variant below names it as parent. Each factory
            // call creates a new settings object, so two instances never share one.
            yield return new DeviceDescriptor()
            {
                ParentDeviceTypeID = "ED9400F0-6765-4C49-9386-A5D6B7E42CD0",
                DeviceTypeID = "ED9400F0-6765-4C49-9386-A5D6B7E42CD0",
                MaximumInstances = 99,
                CanLoadLegacySettings = false,
                Name = "Generic USBD480 Screen with touch",
                Factory = () =>
                {
                    return new BitmapDisplayDevice<USBD480SettingsNoLeds>(new USBD480SettingsNoLeds());
                },
                Brand = BrandLcdinfo
            };

            // Differs from the touch entry only in ID, name and settings type.
            // USBD480SettingsNoLedsNoTouch is also the display half of several composite entries
            // below.
            yield return new DeviceDescriptor()
            {
                ParentDeviceTypeID = "ED9400F0-6765-4C49-9386-A5D6B7E42CD0",
                DeviceTypeID = "97B367A2-925D-457D-BBED-DF667E3A3918",
                MaximumInstances = 99,
                CanLoadLegacySettings = false,
                Name = "Generic USBD480 Screen without touch",
                Factory = () =>
                {
                    return new BitmapDisplayDevice<USBD480SettingsNoLedsNoTouch>(new USBD480SettingsNoLedsNoTouch());
                },
                Brand = BrandLcdinfo
            };

            // Capped at one instance, unlike the other generic screens, which allow 99. It is
            // display-only and uses default AX206Settings.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "41F367AE-011D-40A2-9B6F-233A56D7C4B4",
                MaximumInstances = 1,
                Name = "AX206 screen (3.5\")",
                CanLoadLegacySettings = false,
                Factory = () =>
                {
                    return new BitmapDisplayDevice<AX206Settings>(new AX206Settings());
                },
                Brand = BrandAX206
            };



            // Marked IsDeprecated but still yielded, so any filtering of deprecated entries is
            // left to whoever consumes the sequence.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "298E3DE7-C46A-4B2B-8A83-E10CDB0E62CE",
                MaximumInstances = 99,
                Name = "Generic MMF rendering",
                IsDeprecated = true,
                CanLoadLegacySettings = false,
                Factory = () =>
                {
                    // IsFixedOrientation is set through an object initializer, which runs after
                    // the GenericMMFSettings constructor and replaces any value that constructor
                    // assigned.
                    return new BitmapDisplayDevice<GenericMMFSettings>(new GenericMMFSettings() { IsFixedOrientation = true });
                },
                Brand = BrandUnbranded
            };

            // Turing screens cap at 4 instances, between the single-instance entries and the 99
            // allowed for the generic screens.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "F8F5C8CE-440D-47CD-9FF8-03ED633EDA70",
                MaximumInstances = 4,
                Name = "Turing Smart Screen (3.5\")",
                CanLoadLegacySettings = false,
                Factory = () =>
                {
                    return new BitmapDisplayDevice<TSSSettings>(new TSSSettings());
                },
                Brand = BrandTuringSmartScreen
            };


            // Capped at 5 instances. It is display-only and uses default CorsairNexusSettings.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "51D59E53-E4D5-4834-B686-7D49735FDAF7",
                MaximumInstances = 5,
                Name = "Corsair Nexus",
                CanLoadLegacySettings = false,
                Factory = () =>
                {
                    return new BitmapDisplayDevice<CorsairNexusSettings>(new CorsairNexusSettings());
                },
                Brand = BrandCorsair
            };

            // First composite entry. CompositeDeviceInstance receives a display device and an LED
            // module device, and both are built anew inside the lambda on every call. The LED
            // module uses the AlnoNorRaceXManager type with its own JSON path and the product name
            // as its second argument.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "778C61B5-3D82-4087-861B-07C697B44467",
                MaximumInstances = 1,
                Name = "Alnonor dash SD43-LED",
                CanLoadLegacySettings = true,
                Factory = () =>                
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<USBD480SettingsNoLedsNoTouch>(new USBD480SettingsNoLedsNoTouch()),
                        new LedModuleDevice(new LedModuleSettings<AlnoNorRaceXManager>("PluginsData\\Common\\AlnoNorRaceXManagerRGBLedsSettings.json", "Alnonor dash SD43-LED"))
                    ),
                Brand = BrandGridAlnonor
            };

            // The LED half uses BravitiaLedModuleSettings, which, unlike LedModuleSettings<T>,
            // takes two JSON paths plus a name. The display half is the same no-touch USBD480
            // setup used by the Alnonor dash.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "81F803F3-5BE9-43BF-AFCD-0457C7E1B19D",
                MaximumInstances = 1,
                Name = "Bravitia Wheel (GT/Formula)",
                CanLoadLegacySettings = true,
                Factory = () =>                
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<USBD480SettingsNoLedsNoTouch>(new USBD480SettingsNoLedsNoTouch()),
                        new LedModuleDevice(new BravitiaLedModuleSettings("PluginsData\\Common\\REXINGRGBLedsSettings.json", "PluginsData\\Common\\BRAVITIAButtonLedsSettings2.json", "BRAVITIA"))
                    ),
                Brand = BrandBravitia
            };

            // Composite of a USBD480 display and an LED module driven by PSELedsManager, with
            // legacy settings enabled. Its LED settings file differs from the one used by the LMX
            // entry, which uses PSELMXLedsManager.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "73B5E4D1-B93E-4518-9384-64C5B7A7A955",
                MaximumInstances = 1,
                Name = "Precision Sim Engineering DDU",
                CanLoadLegacySettings = true,
                Factory = () =>
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<USBD480SettingsNoLeds>(new USBD480SettingsNoLedsNoTouch()),
                        new LedModuleDevice(new LedModuleSettings<PSELedsManager>("PluginsData\\Common\\PSEBackplateRGBLedsSettings.json", "PRECISION SIM ENGENEERING DDU"))
                    ),
                Brand = BrandPrecisionSimEngineering
            };

            // Uses the three-argument LedModuleSettings constructor: the first argument is "-"
            // rather than a JSON path, and 18 is passed as the third argument. The display half is
            // a default DALRATRA screen, the same settings type as the generic Dalratra entry.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "8B34B154-9051-4D61-9837-E776CD89E1FD",
                MaximumInstances = 1,
                Name = "SymProjects DDU10",
                CanLoadLegacySettings = true,
                Factory = () =>
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings()),
                        new LedModuleDevice(new LedModuleSettings<SymProjectsDDU10Manager>("-", "SymProjects DDU10", 18))
                    ),
                Brand = BrandSymProjects
            };

            // OEM entry: IsOEM is set both on the descriptor and on the LedModuleSettings, and no
            // Brand is assigned. The factory uses a block body so it can set a property on the
            // device after constructing it.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "D8415EF5-1052-451F-916F-B286531AD0FE",
                MaximumInstances = 99,
                Name = "Standard Led device",
                CanLoadLegacySettings = false,
                IsOEM = true,
                Factory = () =>
                {
                    LedModuleDevice ledModuleDevice = new LedModuleDevice(new LedModuleSettings<OEMManager>("-", "Standard Led device") { IsOEM = true });
                    // Set after construction rather than through an initializer. The composite OEM
                    // entries below set the same property on the CompositeDeviceInstance instead
                    // of on the LED device.
                    ledModuleDevice.ShowSecondaryName = false;
                    return ledModuleDevice;
                },
            };

            // Composite OEM variant that pairs a DALRATRA display with the same OEM LED settings
            // as the plain Standard Led device, including its name string. Only DeviceTypeID and
            // Name distinguish it from that entry.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "4D631FFA-B696-4F4A-BF7C-A1F35621529D",
                MaximumInstances = 99,
                Name = "Standard Led device with DALRATRA screen",
                CanLoadLegacySettings = false,
                IsOEM = true,
                Factory = () =>
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings()),
                        new LedModuleDevice(new LedModuleSettings<OEMManager>("-", "Standard Led device") { IsOEM = true })
                    )
                    {
                        // Object initializer on the composite, applied after its constructor has
                        // received both child devices.
                        ShowSecondaryName = false
                    }
                    ,
            };

            // Same as the previous OEM composite, but with a USBD480 display built from
            // USBD480SettingsNoLeds instead of a DALRATRA one.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "EC6EA501-35F4-4009-9E46-B46A79A04CC1",
                MaximumInstances = 99,
                Name = "Standard Led device with USBD480 screen",
                CanLoadLegacySettings = false,
                IsOEM = true,
                Factory = () =>
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<USBD480Settings>(new USBD480SettingsNoLeds()),
                        new LedModuleDevice(new LedModuleSettings<OEMManager>("-", "Standard Led device") { IsOEM = true })
                    )
                    {
                        ShowSecondaryName = false
                    }
                    ,
            };

            // Branded product built on the OEM LED manager. VID and PID are set on the settings
            // through an initializer alongside the integer third argument, and the display
            // orientation is fixed. The SimCore and 3DRap entries below follow the same pattern
            // with other values.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "53A074B4-0458-4809-9248-9ABCC64D02E1",
                MaximumInstances = 1,
                Name = "Simutec SDU-2",
                CanLoadLegacySettings = false,
                Factory = () =>
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<USBD480SettingsNoLeds>(new USBD480SettingsNoLeds() { IsFixedOrientation = true }),
                        new LedModuleDevice(new LedModuleSettings<OEMManager>("-", "Simutec SDU-2", 18) { VID = 38201, PID = 5433 })
                    ),
                Brand = BrandSimutec
            };

            // OEMManager composite with its own VID/PID pair and 26 as its integer argument. The
            // display settings fix the orientation.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "667E29E2-9D36-40FF-8454-F04719C45765",
                MaximumInstances = 1,
                Name = "SimCore UD2-J",
                CanLoadLegacySettings = false,
                Factory = () =>
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings() { IsFixedOrientation = true }),
                        new LedModuleDevice(new LedModuleSettings<OEMManager>("-", "SimCore UD2-J", 26) { VID = 8737, PID = 8739 })
                    ),
                Brand = BrandSimCore
            };

            // Shares the VID with UD2-J but uses a different PID and integer argument. Otherwise
            // it has the same composite shape and fixed-orientation display.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "44A7E400-14E3-4291-AE1A-20FEE61AE32E",
                MaximumInstances = 1,
                Name = "SimCore DS5",
                CanLoadLegacySettings = false,
                Factory = () =>
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings() { IsFixedOrientation = true }),
                        new LedModuleDevice(new LedModuleSettings<OEMManager>("-", "SimCore DS5", 23) { VID = 8737, PID = 8738 })
                    ),
                Brand = BrandSimCore
            };

            // Display-only SimCore entry with default DALRATRA settings. Unlike the other SimCore
            // entries, it does not set IsFixedOrientation, so orientation stays at its default.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "47D17CED-E280-4BC9-B785-506A7F1B6FE3",
                MaximumInstances = 1,
                Name = "SimCore DS1-S",
                CanLoadLegacySettings = false,
                Factory = () =>
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings()),
                Brand = BrandSimCore
            };

            // Uses a product-specific LED manager type with 22 as its integer argument. The first
            // argument is an empty string, where most other entries pass "-" or a JSON path.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "C879557E-5DF0-48B6-888E-E3A8F96D49C3",
                MaximumInstances = 1,
                Name = "QUARONEX P1-Eau Rouge EVO / EVO Plus",
                CanLoadLegacySettings = false,
                Factory = () =>
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings() { IsFixedOrientation = true}),
                        new LedModuleDevice(new LedModuleSettings<QuaroNexP1EauRougeEVOManager>("", "QUARONEX P1-Eau Rouge EVO / EVO Plus", 22))
                    ),
                Brand = BrandQuaronex
            };

            // Sets Portrait on the display settings instead of IsFixedOrientation; it is the only
            // entry here that does so.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "9965BAB3-6AA4-44B2-9E86-97FC24F4A52E",
                MaximumInstances = 1,
                Name = "QUARONEX Arnage",
                CanLoadLegacySettings = false,
                Factory = () =>
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings() { Portrait = true}),
                        new LedModuleDevice(new LedModuleSettings<QuaroNexArnageManager>("", "QUARONEX Arnage", 20))
                    ),
                Brand = BrandQuaronex
            };

            // LMX counterpart of the PSE DDU entry, with the same brand and legacy-settings flag
            // but a different manager type and JSON path. Its display uses the no-touch USBD480
            // settings type for both the generic argument and the instance.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "9431945F-D0C8-4939-9012-E8478036CEBF",
                MaximumInstances = 1,
                CanLoadLegacySettings = true,
                Name = "Precision Sim Engineering LMX",
                Factory = () =>
                  new CompositeDeviceInstance(
                      new BitmapDisplayDevice<USBD480SettingsNoLedsNoTouch>(new USBD480SettingsNoLedsNoTouch()),
                      new LedModuleDevice(new LedModuleSettings<PSELMXLedsManager>("PluginsData\\Common\\PSELMXBackplateRGBLedsSettings.json", "PRECISION SIM ENGENEERING LMX"))
                  ),
                Brand = BrandPrecisionSimEngineering
            };

            // The LED settings come from the static LedModules.CubeControlsCSX3Factory helper
            // rather than an inline LedModuleSettings constructor. The same helper pattern is used
            // by the GSI GT-MAX, Cube F-PRO, VPG, and Grid by Alnonor Porsche and MPX entries.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "7FC7B5E8-EE3B-43F9-AA1F-1CC02CCD2818",
                MaximumInstances = 1,
                CanLoadLegacySettings = false,
                Name = "Cube Controls CSX3",
                Factory = () =>
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings() { IsFixedOrientation = true }),
                        new LedModuleDevice(LedModules.CubeControlsCSX3Factory())
                    ),
                Brand = BrandCubeControls
            };

            // IsDeprecated takes !isDebug, which is true because isDebug is false above. Listing
            // Brand before Factory only changes the order in which the initializer's setters run.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "F3D8503D-9234-4A44-B842-802C9A8552ED",
                MaximumInstances = 1,
                IsDeprecated = !isDebug,
                CanLoadLegacySettings = false,
                Name = "GSI GT-MAX 32",
                Brand = BrandGomezSimIndustries,
                Factory = () =>
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings() { IsFixedOrientation = true }),
                        new LedModuleDevice(LedModules.GSIGTMaxFactory())
                    ),
            };

            // Second entry tied to isDebug. Unlike GT-MAX, it builds its settings inline with
            // GSIFormulaProEliteManager and 16 as its integer argument.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "7DDA28D7-70B8-4AD5-9A62-ED4F7E011EBA",
                MaximumInstances = 1,
                CanLoadLegacySettings = false,
                IsDeprecated = !isDebug,
                Name = "GSI Formula Pro Elite",
                Brand = BrandGomezSimIndustries,
                Factory = () =>
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings() { IsFixedOrientation = true }),
                        new LedModuleDevice(new LedModuleSettings<GSIFormulaProEliteManager>("-", "GSI Formula Pro Elite", 16))
                    ),
            };

            // Innato wheel: a composite of a USBD480 display and an LED module that reads
            // InnatoSteeringWheelsSettings.json. Each Innato entry uses its own manager type and
            // JSON file.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "86AE9014-6D14-4FEC-B3B0-59501B9FED1D",
                MaximumInstances = 1,
                Name = "Innato LMP2",
                CanLoadLegacySettings = false,
                Factory = () =>
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<USBD480SettingsNoLeds>(new USBD480SettingsNoLedsNoTouch()),
                        new LedModuleDevice(new LedModuleSettings<Innato_LMP2_LedsManager>("PluginsData\\Common\\InnatoSteeringWheelsSettings.json", "Innato LMP2"))
                    ),
                Brand = BrandInnato
            };

            // Innato DDU pairs a default DALRATRA display with the DDU LED manager and its own
            // settings file.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "53C2B08B-23E0-495A-9F5D-A0B9DABBB0D7",
                MaximumInstances = 1,
                Name = "Innato DDU",
                CanLoadLegacySettings = false,
                Factory = () =>
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings()),
                        new LedModuleDevice(new LedModuleSettings<Innato_DDU_LedsManager>("PluginsData\\Common\\InnatoDDUSettings.json", "Innato DDU"))
                    ),
                Brand = BrandInnato
            };

            // LED-only Innato entry with no display, so the factory returns the LedModuleDevice
            // directly instead of wrapping it in a composite.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "9B2E91AE-904C-4538-A9A6-1B480897F9BD",
                MaximumInstances = 1,
                Name = "Innato GT30 Panel",
                CanLoadLegacySettings = false,
                Factory = () =>
                        new LedModuleDevice(new LedModuleSettings<Innato_GT30Panel_LedsManager>("PluginsData\\Common\\InnatoGT30PanelSettings.json", "Innato GT30 Panel")),
                Brand = BrandInnato
            };

            // Composite with a fixed-orientation display and inline LED settings: "-" in place of
            // a path, and 21 as the integer argument.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "3799FBB8-51F3-4329-A759-13C3976D6612",
                MaximumInstances = 1,
                Name = "Renvenex Racing 4\"/5\" Dashboard",
                CanLoadLegacySettings = false,
                Factory = () =>
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings() { IsFixedOrientation = true }),
                        new LedModuleDevice(new LedModuleSettings<Renvenex45DashboardManager>("-", "Renvenex Racing 4\"/5\" Dashboard", 21))
                    ),
                Brand = BrandRenvenexRacing
            };

            // LED-only entry whose settings come from LedModules.CubeControlsFProFactory. It
            // shares the Cube Controls brand with the CSX3 composite.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "CFBC3693-4A0B-4F52-BCEE-E79F26E14B5C",
                MaximumInstances = 1,
                Name = "Cube Controls F-PRO",
                CanLoadLegacySettings = false,
                Factory = () =>
                        new LedModuleDevice(LedModules.CubeControlsFProFactory()),
                Brand = BrandCubeControls
            };


            // LED-only VPG entry whose settings are built by LedModules.VPGFactory.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "4CEA18F8-FB91-459B-B280-13551CD0BE34",
                MaximumInstances = 1,
                Name = "VPG Sim Stealth",
                CanLoadLegacySettings = false,
                Factory = () =>
                        new LedModuleDevice(LedModules.VPGFactory()),
                Brand = BrandVPG
            };

            // The only entry that sets FlipDisplay. It also sets IsFixedOrientation to false
            // explicitly instead of leaving it unset.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "C7E8EFAC-0428-4BAA-9D95-81F01C07F86B",
                MaximumInstances = 1,
                Name = "VPG VRSPG Pro",
                CanLoadLegacySettings = false,
                Factory = () => 
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings() { IsFixedOrientation = false, FlipDisplay = true}),
                        new LedModuleDevice(LedModules.VPGVRSPGProFactory())
                    ),
                Brand = BrandVPG
            };

            // LED-only entry that loads legacy settings and sets IsDeprecated to false explicitly.
            // Its manager and JSON file are separate from the RaceX ones used by the SD43 dash.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "020DB70F-5B0E-4D3D-9C26-09CFDDB0D224",
                MaximumInstances = 1,
                Name = "GRID BY ALNONOR",
                CanLoadLegacySettings = true,
                IsDeprecated = false,
                Factory = () =>
                        new LedModuleDevice(new LedModuleSettings<AlnoNorUniversalManager>("PluginsData\\Common\\AlnoNorUniversalRGBLedsSettings.json", "GRID BY ALNONOR")),
                Brand = BrandGridAlnonor
            };

            // The only entry whose display uses NoTouchDALRATRASettings instead of
            // DALRATRASettings. Its LED settings come from a LedModules helper.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "2496539C-AAAD-4A6F-807C-B4F91784DE89",
                MaximumInstances = 1,
                Name = "GRID BY ALNONOR Porsche 911 RSR",
                CanLoadLegacySettings = true,
                Factory = () =>
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<NoTouchDALRATRASettings>(new NoTouchDALRATRASettings() { IsFixedOrientation = true }),
                        new LedModuleDevice(LedModules.GridByAlnonorPorsche911RSRFactory())
                    ),
                Brand = BrandGridAlnonor
            };

            // LED-only entry with CanLoadLegacySettings false, unlike the other Grid by Alnonor
            // entries, which set it to true.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "D897A01D-65E7-4213-B808-E0DCA1517DC8",
                MaximumInstances = 1,
                Name = "GRID BY ALNONOR MPX",
                CanLoadLegacySettings = false,
                Factory = () =>
                        new LedModuleDevice(LedModules.GridByAlnonorMPXFactory()),
                Brand = BrandGridAlnonor
            };


            // Display-only entry capped at 4 instances. USBD480SettingsNoTouch is given a JSON
            // path in its constructor, the only display settings here built with one, while the
            // generic argument is USBD480Settings.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "83BBEC0B-BED2-4086-844C-8E1E49B52930",
                MaximumInstances = 4,
                Name = "SRH G-Force LCD Pro",
                CanLoadLegacySettings = true,
                Factory = () =>                
                        new BitmapDisplayDevice<USBD480Settings>(new USBD480SettingsNoTouch("PluginsData\\Common\\GforceProRGBLedsSettings.json")),
                Brand = BrandSRH
            };

            // Final item yielded, after which the iterator ends and enumeration completes. It
            // follows the OEMManager composite pattern of the Simutec and SimCore entries, with
            // its own VID/PID pair and 19 as the integer argument.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "9C234BAE-EA7B-4160-A6F9-EBAA6F0BF648",
                MaximumInstances = 1,
                Name = "3DRap Viri",
                CanLoadLegacySettings = false,
                Factory = () =>
                    new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings()),
                        new LedModuleDevice(new LedModuleSettings<OEMManager>("-", "3DRap Viri", 19) { VID = 3265, PID = 5 })
                    ),
                Brand = Brand3DRAP
            };
        }
    }
    
}
