/*
 * Settings for Valravo screens. They hold the manufacturer and product ids to match and a stored
 * LED count, with capability flags excluded from JSON. HardwareLEDs prefers the count the
 * connected screen reports over the stored one, while HasHardwareLEDs reads only the stored count.
 * The manager runs in an external process.
 */
using System;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.Valravo
{
    /// <summary>
    /// Settings for Valravo screens; their LED count is fixed by the hardware, not chosen by the
    /// user.
    /// </summary>
    public class ValravoLCDSettings : BitmapDisplaySettings<ValravoLCDSettings>
    {
        [JsonIgnore]
        public override int MaximumSupportedFramerate { get; } = 60;

        private string manufacturerId;
        private string productId;
        /// <summary>
        /// The stored count is 20 unless a constructor passes another value. HardwareLEDs returns
        /// it while AvailableLedCount is 0 or less.
        /// </summary>
        private int hardwareLeds = 20;

        /// <summary>
        /// Chains to the full constructor with null ids and 20 LEDs.
        /// </summary>
        public ValravoLCDSettings(string fileName = null) : this(null, null, 20, fileName)
        {
        }

        public ValravoLCDSettings(string manufacturerId, string productId, int hardwareLeds, string fileName = null) : base(fileName)
        {
            ManufacturerId = manufacturerId;
            ProductId = productId;
            this.hardwareLeds = hardwareLeds;

            // Dithering is turned on and shown, which is the opposite of the Simagic settings.
            EnableDithering = true;
            ShowDithering = true;
        }
        public string ManufacturerId
        {
            get => manufacturerId;
            set
            {
                // The comparison is ordinal, so ids that differ only in case count as a change and
                // raise PropertyChanged. ProductId follows the same rule.
                if (string.Equals(manufacturerId, value, StringComparison.Ordinal)) return;
                manufacturerId = value;
                OnPropertyChanged(nameof(ManufacturerId));
            }
        }
        public string ProductId
        {
            get => productId;
            set
            {
                if (string.Equals(productId, value, StringComparison.Ordinal)) return;
                productId = value;
                OnPropertyChanged(nameof(ProductId));
            }
        }

        /// <summary>The LED count the connected screen reports (0 until one is connected).</summary>
        [JsonIgnore]
        public int AvailableLedCount { get; set; }

        // LEDs are fixed by hardware
        public override bool HardwareLEDsConfigurable => false;

        public override int HardwareLEDs
        {
            // Example: with 20 stored and a screen that reports 16, the getter returns 16. Before
            // any report, AvailableLedCount is 0 and the getter returns 20.
            get => AvailableLedCount > 0 ? AvailableLedCount : hardwareLeds;
            set
            {
                // The setter compares against and writes the stored field. While AvailableLedCount
                // is above 0, the getter does not read that field.
                if (hardwareLeds == value) return;
                hardwareLeds = value;
                // HasHardwareLEDs is notified as well because it is derived from the same stored
                // field.
                OnPropertyChanged(nameof(HasHardwareLEDs));
                OnPropertyChanged(nameof(HardwareLEDs));
            }
        }
        /// <summary>
        /// Since this reads the stored field, a stored value of 0 gives false even when a screen
        /// has reported LEDs.
        /// </summary>
        [JsonIgnore]
        public override bool HasHardwareLEDs => hardwareLeds > 0;

        [JsonIgnore]
        public override int LedsUpdateDivisor => 2;

        [JsonIgnore]
        public override bool RequireDriver => true;

        [JsonIgnore]
        public override bool CanAttachToASpecificId => true;

        [JsonIgnore]
        public override bool CanDoPartialDraws => false;

        [JsonIgnore]
        public override bool SupportsTouch => false;

        [JsonIgnore]
        public override bool UseVirtualBrightness => true;

        /// <summary>
        /// Like ForceRender in the Simagic settings, this has no JsonIgnore and is written with the
        /// saved settings.
        /// </summary>
        public override bool ForceRender => true;

        public override BitmapDisplayBase CreateManagerInstance()
        {
            // Valravo managers always run in an external process, as the base Simagic settings do.
            return new RemoteValravoLCDManager(this) { UseExternalProcess = true };
        }
    }
}
