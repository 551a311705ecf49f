/*
 * Works out which steering wheel is attached to a composite device made of a bitmap display and an
 * LED module, and exposes it as the device's current model, automatic name and icon. On each data
 * update, DataUpdate takes the model reported by the display's memory-mapped manager, lets a named
 * shared-memory section override it when that section can be read, and looks the result up in a
 * fixed table of known wheels. The match is stored through CurrentModel, whose setter raises
 * change notifications for the model and the icon. Icon then prefers a PNG named after the matched
 * entry's Id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Windows.Media.Imaging;
using SimHub.BitmapDisplay.MMF.Asetek.Models;
using SimHub.Plugins.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;

namespace SimHub.Plugins
{
    /// <summary>
    /// Composite device instance that combines an Asetek MMF display with an LED module device
    /// and detects the connected steering wheel model.
    /// </summary>
    public class AsetekCompositeDeviceInstance : CompositeDeviceInstance
    {      
        /// <summary>
        /// Steering wheel identifier with asset information
        /// </summary>
        public class SteeringWheelIdentifier2
        {
            /// <summary>
            /// DeviceClass, DeviceManufacturer and SteeringWheelType together form the lookup key
            /// in DataUpdate; every table entry has a distinct combination, so at most one entry
            /// can match.
            /// </summary>
            public SimDeviceClass DeviceClass;

            public SimDeviceManufacturer DeviceManufacturer;

            public SimDeviceWheelType SteeringWheelType;

            public KnownModels Logo;

            /// <summary>
            /// Used both as the device's automatic name and as the file name of its logo PNG in
            /// Icon.
            /// </summary>
            public string Id;
        }
        public List<SteeringWheelIdentifier2> WheelIdentifiers { get; }

        /// <summary>
        /// Initializes a new instance of AsetekCompositeDeviceInstance
        /// </summary>
        /// <param name="devices">The devices to composite together</param>
        public AsetekCompositeDeviceInstance(params CompositableDeviceInstance[] devices) : base(devices)
        {
            // The table is built once per instance; DataUpdate takes the first entry whose three
            // key fields match.
            WheelIdentifiers = new List<SteeringWheelIdentifier2>()
            {
                new SteeringWheelIdentifier2()
                {
                    DeviceClass = SimDeviceClass.WheelBase,
                    DeviceManufacturer = SimDeviceManufacturer.TonyKanaanTCK,
                    SteeringWheelType = SimDeviceWheelType.Round,
                    Logo = KnownModels.WheelTonyKanaan,
                    Id = "E4C18C68-6D55-4401-B548-A7672F2FFDD6"
                },
                new SteeringWheelIdentifier2()
                {
                    DeviceClass = SimDeviceClass.Monitor,
                    DeviceManufacturer = SimDeviceManufacturer.Asetek,
                    SteeringWheelType = SimDeviceWheelType.Round,
                    Logo = KnownModels.Invicta,
                    Id = "09403353-818D-4A3E-9798-1BEE16059334"
                },
                new SteeringWheelIdentifier2()
                {
                    DeviceClass = SimDeviceClass.WheelBase,
                    DeviceManufacturer = SimDeviceManufacturer.Asetek,
                    SteeringWheelType = SimDeviceWheelType.GT,
                    Logo = KnownModels.ForteGT,
                    Id = "F0B157C4-B210-4200-A481-DFC7085E13CD"
                },
                new SteeringWheelIdentifier2()
                {
                    DeviceClass = SimDeviceClass.WheelBase,
                    DeviceManufacturer = SimDeviceManufacturer.Asetek,
                    SteeringWheelType = SimDeviceWheelType.Round,
                    Logo = KnownModels.ForteSmall,
                    Id = "E3A38EDC-0E46-4F49-B8DE-F48A992BAE4C"
                },
                new SteeringWheelIdentifier2()
                {
                    DeviceClass = SimDeviceClass.WheelRim,
                    DeviceManufacturer = SimDeviceManufacturer.Asetek,
                    SteeringWheelType = SimDeviceWheelType.GT,
                    Logo = KnownModels.LaPrimaGT,
                    Id = "72826A28-EEAE-4075-9231-C769EFA63279"
                },
                new SteeringWheelIdentifier2()
                {
                    DeviceClass = SimDeviceClass.WheelRim,
                    DeviceManufacturer = SimDeviceManufacturer.Asetek,
                    SteeringWheelType = SimDeviceWheelType.Round,
                    Logo = KnownModels.LaPrimaSmall,
                    Id = "F4CC49F5-755C-4F69-908F-0F2D262EA4F1"
                },
            };
        }

        /// <summary>
        /// Called on each game data update
        /// </summary>
        /// <param name="pluginManager">SimHub plugin manager instance</param>
        /// <param name="data">Current game data</param>
        public override void DataUpdate(PluginManager pluginManager, ref GameReaderCommon.GameData data)
        {
            base.DataUpdate(pluginManager, ref data);

            // Device order matters here: the first composited device supplies the bitmap display
            // and the second receives the detection reset if it is an LED module; Devices[1] needs
            // at least two devices.
            var rootInstance = Devices.First() as IExternalDisplay;
            var paddles = this.Devices[1] as LedModuleDevice;
            // A null here, including when the display manager is of another type, leaves found
            // null, which clears CurrentModel and AutomaticName below.
            var model = (rootInstance.BitmapDisplayInstance as RemoteAsetekMMFManager)?.CurrentModel;

            SteeringWheelIdentifier2 found = null;

            if (model != null)
            {
                paddles?.ResetDetection();
                try
                {
                    // Opening fails when no other process has created this section; the empty
                    // catch then keeps the model from the display manager instead of abandoning
                    // detection.
                    using (MemoryMappedFile f = MemoryMappedFile.OpenExisting("Local\\RaceHubXSimHub", MemoryMappedFileRights.ReadWrite))
                    {
                        unsafe
                        {
                            // Only the metadata header is mapped, as a view from offset 0 sized to
                            // the struct, so the acquired pointer addresses the struct's first
                            // byte.
                            int len = sizeof(SimHubMmfMeta);

                            using (MemoryMappedViewAccessor metaViewAccessor = f.CreateViewAccessor(0, len,MemoryMappedFileAccess.ReadWrite))
                            {
                                byte* viewHandlePointer = null;
                                // AcquirePointer adds a reference to the view handle; the finally
                                // releases it even if reading the struct throws, so the handle can
                                // be freed when the accessor is disposed.
                                metaViewAccessor.SafeMemoryMappedViewHandle.AcquirePointer(ref viewHandlePointer);
                                try
                                {
                                    SimHubMmfMeta* pMeta = (SimHubMmfMeta*)viewHandlePointer;

                                    model = pMeta->SteeringWheelIdentifier;
                                }
                                finally
                                {
                                    metaViewAccessor.SafeMemoryMappedViewHandle.ReleasePointer();
                                }
                            }
                        }
                    }
                }
                catch { }

                // Example: a model reporting WheelRim with the matching manufacturer and GT
                // returns the fifth table entry; a combination absent from the table yields null.
                found = WheelIdentifiers
                    .FirstOrDefault(i => i.DeviceManufacturer == model.Value.DeviceManufacturer
                                  && i.DeviceClass == model.Value.DeviceClass
                                  && i.SteeringWheelType == model.Value.SteeringWheelType);
            }

            // found is always null or an element of WheelIdentifiers, so detecting the same wheel
            // again passes the same reference and the setter's check suppresses repeated
            // notifications.
            CurrentModel = found;
            AutomaticName = CurrentModel?.Id?.ToString();
        }

        private SteeringWheelIdentifier2 _currentModel;
        public SteeringWheelIdentifier2 CurrentModel
        {
            get => _currentModel;
            set
            {
                // SteeringWheelIdentifier2 does not override Equals, so this compares references;
                // Icon is notified as well because its value is computed from CurrentModel.
                if (Equals(_currentModel, value))
                    return;

                _currentModel = value;
                OnPropertyChanged(DevicePropertyNames.Icon);
                OnPropertyChanged(DevicePropertyNames.CurrentModel);
            }
        }

        public override byte[] CustomPicture
        {
            get
            {
                return base.CustomPicture;
            }
        }

        public override BitmapImage Icon
        {
            get
            {
                // A custom picture takes precedence over the model logo; the relative path, e.g.
                // DevicesLogos\<Id>.png, resolves against the process's current directory.
                if (CurrentModel != null && CustomPicture == null)
                {
                    string str = "DevicesLogos\\" + CurrentModel.Id + ".png";
                    if (File.Exists(str))
                    {
                        FileInfo fileInfo = new FileInfo(str);
                        // The file is checked and a new image built on every read; the full path
                        // is used because Uri needs an absolute path here.
                        return new BitmapImage(new Uri(fileInfo.FullName));
                    }
                }
                return base.Icon;
            }
        }
    }
}
