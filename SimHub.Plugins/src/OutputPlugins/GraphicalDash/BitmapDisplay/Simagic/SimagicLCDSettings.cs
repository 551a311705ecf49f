/*
 * Base settings shared by the Simagic LCD models. Capability flags marked JsonIgnore describe the
 * hardware: a 60 fps cap, a driver requirement, touch support, no partial draws and virtual
 * brightness. The subclasses override TargetProductId, ExcludedProductIds, HasHardwareLEDs and
 * CreateManagerInstance to pick a specific model and manager.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using System;
using System.Collections.Generic;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.Simagic
{
    public class SimagicLCDSettings : BitmapDisplaySettings<SimagicLCDSettings>
    {
        [JsonIgnore]
        public override int MaximumSupportedFramerate { get; } = 60;

        /// <summary>
        /// These default USB ids are saved with the settings and can be changed only from inside
        /// this assembly, through the internal setters.
        /// </summary>
        private int productId = 0x1005;
        private int vendorId = 0xC873;
        /// <summary>
        /// Dithering is off and hidden for every Simagic model. Subclasses pass 0 or 21 as the LED
        /// count.
        /// </summary>
        public SimagicLCDSettings(string fn = null, int hardwareLeds = 21) : base(fn)
        {
            EnableDithering = false;
            ShowDithering = false;
            HardwareLEDs = hardwareLeds;
        }

        [JsonIgnore]
        public override int LedsUpdateDivisor => 2;

        [JsonIgnore]
        public override bool HasHardwareLEDs => true;

        [JsonIgnore]
        public override bool RequireDriver => true;

        [JsonIgnore]
        public override bool CanAttachToASpecificId => true;

        [JsonIgnore]
        public override bool CanDoPartialDraws => false;

        [JsonIgnore]
        public override bool SupportsTouch => true;
        /// <summary>
        /// ForceRender has no JsonIgnore, so Json.NET writes it out with the saved settings.
        /// </summary>
        public override bool ForceRender => true;

        [JsonIgnore]
        public override bool UseVirtualBrightness => true;

        /// <summary>
        /// Only this base class and the AirLink-less subclasses differ here: the base runs its
        /// manager in an external process, while each subclass shown runs in-process.
        /// </summary>
        public override BitmapDisplayBase CreateManagerInstance()
        {
            return new RemoteSimagicLCDManager(this) { UseExternalProcess = true };
        }

        // Optional metadata to filter the target display connection.
        [JsonIgnore]
        public virtual int TargetProductId => 0;

        /// <summary> A collection of Product IDs to exclude from enumeration. </summary>
        [JsonIgnore]
        public virtual IReadOnlyCollection<int> ExcludedProductIds => Array.Empty<int>();

        public int ProductId
        {
            get => productId;
            internal set
            {
                // An equal value returns early, so PropertyChanged fires only on a real change;
                // VendorId follows the same rule.
                if (productId == value) return;
                productId = value;
                OnPropertyChanged(nameof(ProductId));
            }
        }
        public int VendorId
        {
            get => vendorId;
            internal set
            {
                if (vendorId == value) return;
                vendorId = value;
                OnPropertyChanged(nameof(VendorId));
            }
        }
    }
}
