/*
 * Treats a display sub-device and an LED sub-device as one wheel device, and works out on each
 * data update which wheel model is attached. The model comes from the display's bitmap manager.
 * When possible it is replaced by the identifier held in the header of a named shared-memory
 * block. It is then matched against a fixed table of six entries, and the match sets CurrentModel,
 * the automatic name and the icon.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Windows.Media.Imaging;
using GameReaderCommon;
using SimHub.BitmapDisplay.MMF.Asetek.Models;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;

namespace SimHub.Plugins.Devices;

public class AsetekCompositeDeviceInstance : CompositeDeviceInstance
{
    private SteeringWheelIdentifier2? _CurrentModel;

    /// <summary>
    /// Every entry has a different combination of class, manufacturer and wheel type, so at most
    /// one entry can match a reported model. Id is used both as the automatic name and as the logo
    /// file name.
    /// </summary>
    public AsetekCompositeDeviceInstance(params CompositableDeviceInstance[] devices) : base(devices)
    {
        WheelIdentifiers = new List<SteeringWheelIdentifier2>
        {
            new()
            {
                DeviceClass = SimDeviceClass.SIM_DEVICECLASS_STEERING,
                DeviceManufacturer = SimDeviceManufacturer.SIM_MFR_JALNERIO,
                SteeringWheelType = SimDeviceWheelType.SIM_DEVICETYPE_WHEEL_FORMULA,
                Logo = KnownModels.WheelTonyKanaan,
                Id = "E4C18C68-6D55-4401-B548-A7672F2FFDD6"
            },
            new()
            {
                DeviceClass = SimDeviceClass.SIM_DEVICECLASS_UNKNOWN,
                DeviceManufacturer = SimDeviceManufacturer.SIM_MFR_UNKNOWN,
                SteeringWheelType = SimDeviceWheelType.SIM_DEVICETYPE_WHEEL_FORMULA,
                Logo = KnownModels.Invicta,
                Id = "09403353-818D-4A3E-9798-1BEE16059334"
            },
            new()
            {
                DeviceClass = SimDeviceClass.SIM_DEVICECLASS_STEERING,
                DeviceManufacturer = SimDeviceManufacturer.SIM_MFR_UNKNOWN,
                SteeringWheelType = SimDeviceWheelType.SIM_DEVICETYPE_WHEEL_ROUND,
                Logo = KnownModels.ForteGT,
                Id = "F0B157C4-B210-4200-A481-DFC7085E13CD"
            },
            new()
            {
                DeviceClass = SimDeviceClass.SIM_DEVICECLASS_STEERING,
                DeviceManufacturer = SimDeviceManufacturer.SIM_MFR_UNKNOWN,
                SteeringWheelType = SimDeviceWheelType.SIM_DEVICETYPE_WHEEL_FORMULA,
                Logo = KnownModels.ForteSmall,
                Id = "E3A38EDC-0E46-4F49-B8DE-F48A992BAE4C"
            },
            new()
            {
                DeviceClass = SimDeviceClass.SIM_DEVICECLASS_COCKPIT,
                DeviceManufacturer = SimDeviceManufacturer.SIM_MFR_UNKNOWN,
                SteeringWheelType = SimDeviceWheelType.SIM_DEVICETYPE_WHEEL_ROUND,
                Logo = KnownModels.LaPrimaGT,
                Id = "72826A28-EEAE-4075-9231-C769EFA63279"
            },
            new()
            {
                DeviceClass = SimDeviceClass.SIM_DEVICECLASS_COCKPIT,
                DeviceManufacturer = SimDeviceManufacturer.SIM_MFR_UNKNOWN,
                SteeringWheelType = SimDeviceWheelType.SIM_DEVICETYPE_WHEEL_FORMULA,
                Logo = KnownModels.LaPrimaSmall,
                Id = "F4CC49F5-755C-4F69-908F-0F2D262EA4F1"
            }
        };
    }

    public override unsafe void DataUpdate(PluginManager pluginManager, ref GameData data)
    {
        // The base update runs first and forwards the update to the sub-devices; the model lookup
        // below is added on top of it.
        base.DataUpdate(pluginManager, ref data);

        // This relies on list order: the first sub-device is read as the display and the second as
        // the LED module. Devices[1] throws if fewer than two sub-devices were passed in.
        IExternalDisplay? display = Devices.First() as IExternalDisplay;
        LedModuleDevice? led = Devices[1] as LedModuleDevice;

        // This is null when the display's bitmap manager is not the remote shared-memory manager
        // or has no model yet. In that case ident stays null, and the model and name are cleared.
        SteeringWheelIdentifier? currentModel =
            (display.BitmapDisplayInstance as RemoteAsetekMMFManager)?.CurrentModel;

        SteeringWheelIdentifier2? ident = null;
        if (currentModel is not null)
        {
            // LED detection is reset on every update while a model is reported, not only when the
            // model changes.
            led?.ResetDetection();
            // The identifier in the shared-memory header takes priority. If the block is missing
            // or cannot be opened, the empty catch keeps the manager's value.
            try
            {
                using MemoryMappedFile memory = MemoryMappedFile.OpenExisting("Local\\RaceHubXSimHub",
                    MemoryMappedFileRights.ReadWrite);
                // Only the header struct at offset 0 is mapped, with its size taken from sizeof,
                // which is why the method is unsafe.
                int size = sizeof(SimHubMmfMeta);
                using MemoryMappedViewAccessor accessor = memory.CreateViewAccessor(0, size);
                byte* pointer = null;
                // The acquired pointer must be released in the finally below, so that the view
                // handle's reference is dropped even if the read throws.
                accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);
                try
                {
                    SimHubMmfMeta* item = (SimHubMmfMeta*)pointer;
                    currentModel = item->SteeringWheelIdentifier;
                }
                finally
                {
                    accessor.SafeMemoryMappedViewHandle.ReleasePointer();
                }
            }
            catch
            {
            }

            SteeringWheelIdentifier model = currentModel.Value;
            // Only the three enum fields are compared; Logo and Id are ignored. Example: steering
            // class, unknown manufacturer and round type selects the third entry, while a
            // combination not in the table gives null.
            ident = WheelIdentifiers.FirstOrDefault(i =>
                i.DeviceManufacturer == model.DeviceManufacturer
                && i.DeviceClass == model.DeviceClass
                && i.SteeringWheelType == model.SteeringWheelType);
        }

        CurrentModel = ident;
        AutomaticName = CurrentModel?.Id;
    }


    public SteeringWheelIdentifier2? CurrentModel
    {
        get => _CurrentModel;
        set
        {
            // Equality here is by reference, because the nested class does not override Equals.
            // Selecting the same table entry again on each update therefore raises no
            // notifications. Icon is notified as well because it is derived from the model.
            if (Equals(_CurrentModel, value)) return;
            _CurrentModel = value;
            OnPropertyChanged(nameof(Icon));
            OnPropertyChanged(nameof(CurrentModel));
        }
    }

    public override byte[] CustomPicture => base.CustomPicture;

    public override BitmapImage? Icon
    {
        get
        {
            if (CurrentModel != null && CustomPicture == null)
            {
                // The path is relative, so File.Exists resolves it against the current directory.
                // FullName gives the absolute path the Uri needs. A new image is built on each
                // read.
                string path = "DevicesLogos\\" + CurrentModel.Id + ".png";
                if (File.Exists(path))
                {
                    return new BitmapImage(new Uri(new FileInfo(path).FullName));
                }
            }

            return base.Icon;
        }
    }

    public List<SteeringWheelIdentifier2> WheelIdentifiers { get; }

    /// <summary>
    /// The first three fields are the match keys; Logo and Id are carried along with them.
    /// </summary>
    public class SteeringWheelIdentifier2
    {
        public SimDeviceClass DeviceClass;
        public SimDeviceManufacturer DeviceManufacturer;
        public SimDeviceWheelType SteeringWheelType;

        public KnownModels Logo;
        public string Id;
    }
}
