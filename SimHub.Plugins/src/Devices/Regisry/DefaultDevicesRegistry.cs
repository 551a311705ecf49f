/*
 * Declares the built-in catalogue of device types. GetDevices lazily yields one DeviceDescriptor
 * per type, each with a fixed GUID string, a brand, a cap on instances and a Factory delegate that
 * builds a fresh device object only when invoked. Most entries are bitmap screens or LED modules.
 * Several combine the two by driving the LEDs through the screen they are built alongside.
 * Optional USB requests, variant fields and parent IDs tie related entries together. Some entries
 * set no USB request at all.
 */
using System.Collections.Generic;
// using LanleLio.Drivers;
// using LanleLio.Model;
// using LanleLio.Model.Connections;
// using LanleLio.Reports.Led;
// using LanleLio.Reports.Monitoring;
using GameReaderCommon;
// using Microsoft.WindowsAPICodePack.Shell;
// using ProSwitchPanel.Utils;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.InterHaptics;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.AX206;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
using SimHub.Plugins.OutputPlugins.GraphicalDash.DeviceDashWeb;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.MMF;
using SimHub.Plugins.OutputPlugins.GraphicalDash.MonitorDevice;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
// using SimHub.Plugins.OutputPlugins.GraphicalDash.TSS;
using SimHub.Plugins.OutputPlugins.GraphicalDash.TurnDDU;

namespace SimHub.Plugins.Devices.Regisry
{
	/// <summary>
	/// Holds no state, so every instance yields an identical list.
	/// </summary>
	public class DefaultDevicesRegistry : IDeviceDescriptorsRegistry
	{
		/// <summary>
		/// An iterator: each enumeration creates new descriptor objects in this fixed order. No
		/// device is constructed until a caller invokes a Factory, and each invocation builds a
		/// separate device.
		/// </summary>
		public IEnumerable<DeviceDescriptor> GetDevices()
		{
			//SRH GForce RGB (only)
			yield return new DeviceDescriptor()
			{
				ParentDeviceTypeID = "B315309B-CA7E-40B4-BC3E-CB69847DBDDA",
				DeviceTypeID = "4843FD73-CF53-461C-BE02-D04501C5D292",
				MaximumInstances = 1,
				Name = "SRH G-Force RGB LED",
				Factory = () =>
				{
					// The relative JSON path, the display name and the trailing 9 are handed to
					// the settings constructor unchanged.
					return new LedModuleDevice(new LedModuleSettings<ProRaceLedsManager>("PluginsData\\Common\\ProRaceRGBLedsSettings.json", "SRH G-Force RGB LED", 9));
				},
				Brand = Brands.BrandSRH,
				DetectionDescriptor = new USBRequest(1240, 61917)
			};

			//Monitor
			yield return new DeviceDescriptor()
			{
				DeviceTypeID = "153CC152-03BF-432B-A1C3-B7496DC6799E",
				MaximumInstances = 99,
				IsGeneric = true,
				Name = "Generic Monitor (HDMI, DP ...)",
				Factory = () => { return new DashMonitorDevice(); },
				Brand = Brands.BrandGeneric,
				HasPowerSettings = false,
				CanExportAsPreset = true,
			};

			//Web dash
			yield return new DeviceDescriptor()
			{
				DeviceTypeID = "13409C5B-5B24-4E12-8D87-CA044BFED300",
				MaximumInstances = 99,
				Name = "Web device slot (Phone, tablet, app ...)",
				Factory = () => { return new WebDashDevice(); },
				Brand = Brands.BrandGeneric,
				HasPowerSettings = false
			};

			//Dalratra
			yield return new DeviceDescriptor()
			{
				DeviceTypeID = "E5D2A652-A53F-414C-88FE-BB92B59F3666",
				MaximumInstances = 99,
				Name = "Generic Dalratra Screen (4\",4.3\",5\",6.8\",10\",Round)",
				IsGeneric = true,
				Factory = () => { return new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings()); },
				Brand = Brands.BrandDalratra,
				CanExportAsPreset = true,
				DetectionDescriptor = new USBRequest(51314, 4100),
				ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenStandalone,
			};
			// Shares its USB detection request with the plain Dalratra entry, so a detected Dalratra
			// screen can match either descriptor.
			yield return new DeviceDescriptor()
			{
				DeviceTypeID = "E2872256-B661-4D52-8A40-ABDD337F69D0",
				MaximumInstances = 99,
				Name = "Generic Dalratra Screen with I2C LEDs",
				IsGeneric = true,
				IsOEM = true,
				Factory = () =>
				{
					// The screen is created first because the LED manager on the next line is
					// built around this same object.
					var screen = new BitmapDisplayDevice<DALRATRASettings>(new LedsDALRATRASettings());
					// The LED module gets its output through a BitmapDisplayLedsManager wrapping
					// the screen above, and DisablePrimary is applied to the module before it is
					// combined.
					var leds = (new LedModuleDevice(new GenericScreenThroughLedModuleSettings("Dalratra LEDS", 120, 0, 0, null, null, new BitmapDisplayLedsManager(screen))).DisablePrimary());
					// The composite returns screen and LEDs as one instance, so a single Factory
					// call yields both parts, sharing the screen.
					return new CompositeDeviceInstance(screen, leds);
				},
				DetectionDescriptor = new USBRequest(51314, 4100),
				Brand = Brands.BrandDalratra,
				CanExportAsPreset = true,
				ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenStandalone,
			};

			//USBD480
			yield return new DeviceDescriptor()
			{
				ParentDeviceTypeID = "ED9400F0-6765-4C49-9386-A5D6B7E42CD0",
				DeviceTypeID = "ED9400F0-6765-4C49-9386-A5D6B7E42CD0",
				MaximumInstances = 99,
				IsGeneric = true,
				Name = "Generic USBD480 Screen with touch",
				Factory = () => { return new BitmapDisplayDevice<USBD480SettingsNoLeds>(new USBD480SettingsNoLeds()); },
				Brand = Brands.BrandLcdinfo,
				CanExportAsPreset = true
			};

			//USBD480 NX
			yield return new DeviceDescriptor()
			{
				DeviceTypeID = "B675256F-B01D-453A-92C6-A4C703C3B76B",
				MaximumInstances = 99,
				IsGeneric = true,
				Name = "Generic USBD480 NX Screen",
				Factory = () => { return new BitmapDisplayDevice<USBD480NXSettings>(new USBD480NXSettings()); },
				Brand = Brands.BrandLcdinfo,
				CanExportAsPreset = true,
				DetectionDescriptor = new USBRequest(5824, 2215),
				PrimaryVariant = true,
				VariantGroup = "USBD480 NX",
				VariantDescription = "USBD480 NX without built in leds",
				CanSkipVariant = false
			};
			// Shares its VariantGroup and USB request with the entry above, has PrimaryVariant
			// false, and names that entry's DeviceTypeID as its parent. CanSkipVariant is false on
			// both.
			yield return new DeviceDescriptor()
			{
				ParentDeviceTypeID = "B675256F-B01D-453A-92C6-A4C703C3B76B",
				DeviceTypeID = "574FF42C-BB45-45FC-B09C-0EC40FC0780B",
				MaximumInstances = 99,
				IsGeneric = true,
				Name = "Generic USBD480 NX Screen with leds",
				Factory = () =>
				{
					// Same screen-then-LEDs pattern as the earlier combined entry, here with the
					// LED-capable settings class for the screen.
					var screen = new BitmapDisplayDevice<LedsUSBD480NXSettings>(new LedsUSBD480NXSettings());
					var leds = (new LedModuleDevice(new GenericScreenThroughLedModuleSettings("USBD480 NX LEDS", 120, 0, 0, null, null, new BitmapDisplayLedsManager(screen))).DisablePrimary());
					return new CompositeDeviceInstance(screen, leds);
				},
				Brand = Brands.BrandLcdinfo,
				CanExportAsPreset = true,
				PrimaryVariant = false,
				VariantGroup = "USBD480 NX",
				VariantDescription = "USBD480 NX with built in leds",
				CanSkipVariant = false,
				DetectionDescriptor = new USBRequest(5824, 2215)
			};

			//USBD480
			yield return new DeviceDescriptor()
			{
				ParentDeviceTypeID = "ED9400F0-6765-4C49-9386-A5D6B7E42CD0",
				DeviceTypeID = "97B367A2-925D-457D-BBED-DF667E3A3918",
				MaximumInstances = 99,
				IsGeneric = true,
				Name = "Generic USBD480 Screen without touch",
				Factory = () => { return new BitmapDisplayDevice<USBD480SettingsNoLedsNoTouch>(new USBD480SettingsNoLedsNoTouch()); },
				Brand = Brands.BrandLcdinfo,
				CanExportAsPreset = true
			};

			//AX206
			yield return new DeviceDescriptor()
			{
				DeviceTypeID = "41F367AE-011D-40A2-9B6F-233A56D7C4B4",
				MaximumInstances = 99,
				IsGeneric = false,
				Name = "AX206 screen (3.5\") / SmartCool (3.5\", 5\")",
				Factory = () => { return new BitmapDisplayDevice<AX206Settings>(new AX206Settings()); },
				Brand = Brands.BrandAX206,
				CanExportAsPreset = true,
				DetectionDescriptors = new List<USBRequest>() { new USBRequest(6408, 258), new USBRequest(10837, 39312) }
			};

			//Special MMF 1.0
			yield return new DeviceDescriptor()
			{
				DeviceTypeID = "298E3DE7-C46A-4B2B-8A83-E10CDB0E62CE",
				MaximumInstances = 99,
				Name = "Special : Generic MMF rendering",
				IsOEM = true,
				Factory = () => { return new BitmapDisplayDevice<GenericMMFSettings>(new GenericMMFSettings() { IsFixedOrientationLegacy = true }); },
				Brand = Brands.BrandUnbranded,
			};

			//Special MMF 2.0
			yield return new DeviceDescriptor()
			{
				DeviceTypeID = "E18386A6-CB5C-4C8B-82C5-98D1889CCE18",
				MaximumInstances = 99,
				Name = "Special : Generic MMF rendering V2",
				IsOEM = true,
				Factory = () => { return new BitmapDisplayDevice<GenericMMFSettingsV2>(new GenericMMFSettingsV2() { IsFixedOrientationLegacy = true }); },
				Brand = Brands.BrandUnbranded,
			};

			//Asetek
			yield return new DeviceDescriptor()
			{
				DeviceTypeID = "34DDD03F-3B2B-4CA2-9193-455C5D98557E",
				MaximumInstances = 1,
				Name = "Asetek RaceHub LEDs and display",
				IsDeprecated = false,
				IsOEM = false,
				Factory = () =>
				{
					// IsFixedOrientationLegacy is set to true, as in the two MMF entries.
					var screen = new BitmapDisplayDevice<AsetekMMFSettings>(new AsetekMMFSettings() { IsFixedOrientationLegacy = true });
					var leds = (new LedModuleDevice(new GenericScreenThroughLedModuleSettings("Asetek RaceHub LEDs and display", 21, 0, 0, null, null, new BitmapDisplayLedsManager(screen))).DisablePrimary());
					// Uses its own composite class instead of CompositeDeviceInstance, and
					// MaximumInstances is 1 for this entry.
					return new AsetekCompositeDeviceInstance(screen, leds);
				},
				Brand = Brands.BrandAsetek,
				DetectionDescriptor = new USBRequest(9267, 62464),
			};

			//TurnDDU
			yield return new DeviceDescriptor()
			{
				DeviceTypeID = "4E7DFB44-989C-4279-848F-6CF7E096E73F",
				MaximumInstances = 99,
				Name = "Turn Racing TDU5",
				IsDeprecated = false,
				IsOEM = false,
				Factory = () =>
				{
					var screen = new BitmapDisplayDevice<TurnTDUSettings>(new TurnTDUSettings() { IsFixedOrientationLegacy = true });
					// The LedSplit parts add up to 3 + 14 + 3 = 20, the same count passed as the
					// second settings argument. SetLedSplit is chained before DisablePrimary on
					// the same module.
					var leds = (new LedModuleDevice(new GenericScreenThroughLedModuleSettings("Turn Racing TDU5", 20, 0, 0, null, null, new BitmapDisplayLedsManager(screen))).SetLedSplit(new LedSplit(3,14,3)).DisablePrimary());
					return new CompositeDeviceInstance(screen, leds);
				},
				Brand = Brands.BrandTurn,
			};

			//SmartScreen
			yield return new DeviceDescriptor()
			{
				DeviceTypeID = "F8F5C8CE-440D-47CD-9FF8-03ED633EDA70",
				MaximumInstances = 4,
				Name = "Turing Smart Screen (3.5\")",
				Factory = () => { return new BitmapDisplayDevice<TSSSettings>(new TSSSettings()); },
				Brand = Brands.BrandTuringSmartScreen,
			};

			//ThermalTake
			yield return new DeviceDescriptor()
			{
				DeviceTypeID = "3B8AA3FD-B1CB-4C02-A2C7-6188B081D8D1",
				MaximumInstances = 5,
				Name = "Thermaltake LCD Panel Kit",
				Factory = () => { return new BitmapDisplayDevice<SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.CorsairNexus.ThermalTakeLCDSettings>(new SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.CorsairNexus.ThermalTakeLCDSettings()); },
				Brand = Brands.BrandThermaltake,
				DetectionDescriptor = new USBRequest(9802, 9021)
			};

			//Corsair Nexus
			yield return new DeviceDescriptor()
			{
				DeviceTypeID = "51D59E53-E4D5-4834-B686-7D49735FDAF7",
				MaximumInstances = 5,
				Name = "Corsair Nexus",
				Factory = () => { return new BitmapDisplayDevice<SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.CorsairNexus.CorsairNexusSettings>(new SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.CorsairNexus.CorsairNexusSettings()); },
				Brand = Brands.BrandCorsair,
				DetectionDescriptor = new USBRequest(6940, 7054)
			};

			// Sets no parent or variant fields: a single USB request and at most one instance.
			yield return new DeviceDescriptor()
			{
				DeviceTypeID = "F3146982-3A65-463F-9448-E0F7B2695DDA",
				MaximumInstances = 1,
				Name = "Razer Sensa HD Haptics",
				Factory = () =>
				{
					// Takes no constructor arguments. The output manager type appears both
					// directly and inside the settings type argument, which keeps the two generic
					// parameters matched.
					return new ShakeItV3DeviceInstance<InterhapticsOutputManager, ShakeItDeviceSettings<InterhapticsOutputManager>>();
				},
				Brand = Brands.BrandRazer,
				DetectionDescriptor = new USBRequest(5426, 3909)
			};

			//SRH GForce LCD Pro
			yield return new DeviceDescriptor()
			{
				DeviceTypeID = "83BBEC0B-BED2-4086-844C-8E1E49B52930",
				MaximumInstances = 4,
				Name = "SRH G-Force LCD Pro",
				Factory = () =>
				{
					// The settings object built here must be assignable to the USBD480Settings
					// type argument, and it receives its own JSON path.
					return new BitmapDisplayDevice<USBD480Settings>(new USBD480SettingsNoTouch("PluginsData\\Common\\GforceProRGBLedsSettings.json"));
				},
				Brand = Brands.BrandSRH,
			};

			//Test HID
			yield return new DeviceDescriptor()
			{
				DeviceTypeID = "CE08230B-485E-42F7-B0C1-BF5EAD0A7C94",
				MaximumInstances = 4,
				Name = "Standard HID Test",
				IsDeprecated = true,
				Factory = () =>
				{
					// IsDeprecated is set on this entry. The LED count and the driver are both set
					// in one LedModuleOptions object, and the settings type argument names the
					// same driver class.
					return new LedModuleDevice(new LedModuleSettings<StandardHIDLedManager>(new LedModuleOptions()
					{
						LedCount = 128,
						LedDriver = new StandardHIDLedManager(11914, 4179, null, 64, 104)
					}));
				},
				Brand = Brands.BrandGeneric
			};
		}
	}
}
