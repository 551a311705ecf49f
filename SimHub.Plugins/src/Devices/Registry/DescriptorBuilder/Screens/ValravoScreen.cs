/*
 * Describes a screen identified by manufacturer and product IDs. The two IDs drive automatic
 * detection, are passed to the LCD settings that Create builds, and key a lazily scanned list of
 * matching devices. Changing either ID drops that list so the next read rescans, while Rescan
 * refreshes the cached list in place.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.Valravo;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens
{
    /// <summary>
    /// Valravo screen. It is found by manufacturer and product identifiers through
    /// ValravoDeviceScanner rather than by a USB screen request, and it is never associated with a
    /// USB hub.
    /// </summary>
    public class ValravoScreen : USBScreenDescriptorBase
    {
        private ObservableCollection<ValravoDeviceMatch> detectedDevices;
        private string manufacturerId;
        private string productId;
        /// <summary>
        /// This default prompt is shown until something assigns InformationMessage, such as
        /// ScreenFeature moving over a legacy root-level message.
        /// </summary>
        private string informationMessage = "Please run Valravo Tuner";

        [JsonIgnore]
        public override ScreenModel ScreenModel => ScreenModel.Valravo;

        [JsonIgnore]
        public override bool HasLedsPassThrough => true;

        [JsonIgnore]
        public override bool SupportsUsbHubAssociation => false;

        public override bool CanHaveMultipleInstances() => true;

        /// <summary>
        /// Both IDs must be non-blank: ManufacturerId "1234" with ProductId " " is not detectable.
        /// </summary>
        public override bool CanBeDetectedAutomatically() =>
            !string.IsNullOrWhiteSpace(ManufacturerId) && !string.IsNullOrWhiteSpace(ProductId);

        /// <summary>
        /// The IDs and the pass-through count go straight to the settings constructor, and
        /// ForceDefaults is set as on DalratraScreen and SyvatiaScreen.
        /// </summary>
        internal override CompositableDeviceInstance Create(int screenLedsPassThrough) =>
            new BitmapDisplayDevice<ValravoLCDSettings>(
                new ValravoLCDSettings(ManufacturerId, ProductId, screenLedsPassThrough, null)
                {
                    ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation,
                    IsFixedOrientation = LockRotation,
                    ForceDefaults = true
                });

        public override string InformationMessage
        {
            get => informationMessage;
            set
            {
                if (string.Equals(informationMessage, value)) return;
                informationMessage = value;
                NotifyPropertyChanged(nameof(InformationMessage));
            }
        }

        public string ManufacturerId
        {
            get => manufacturerId;
            set
            {
                // string.Equals is ordinal here, so changing only the letter case still counts as
                // a change and clears the cached list.
                if (string.Equals(manufacturerId, value)) return;
                manufacturerId = value;
                // The cached list is dropped, so bindings re-reading DetectedDevices get match
                // flags computed with the new ID.
                detectedDevices = null;
                NotifyPropertyChanged(nameof(DetectedDevices));
                NotifyPropertyChanged(nameof(ManufacturerId));
            }
        }

        public string ProductId
        {
            get => productId;
            set
            {
                if (string.Equals(productId, value)) return;
                productId = value;
                detectedDevices = null;
                NotifyPropertyChanged(nameof(DetectedDevices));
                NotifyPropertyChanged(nameof(ProductId));
            }
        }

        /// <summary>
        /// The first read performs a scan and caches the result until an ID changes. The
        /// descriptor's pass-through state is read only at scan time, and it counts as false when
        /// no Descriptor is bound.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<ValravoDeviceMatch> DetectedDevices =>
            detectedDevices ?? (detectedDevices = ValravoDeviceScanner.Scan(
                ManufacturerId, ProductId, true,
                Descriptor?.IsScreenPassThroughLeds() ?? false));

        /// <summary>
        /// Because DetectedDevices is read first, a Rescan after an ID change scans and then
        /// refreshes. The cached collection is handed to Refresh, so detectedDevices keeps the same
        /// instance.
        /// </summary>
        public void Rescan() =>
            ValravoDeviceScanner.Refresh(
                DetectedDevices, ManufacturerId, ProductId, true,
                Descriptor?.IsScreenPassThroughLeds() ?? false);

        public override ScreenUSBRequest GetScreenDetection(bool standalone) => null;
    }
}
