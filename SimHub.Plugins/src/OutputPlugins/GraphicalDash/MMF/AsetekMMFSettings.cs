/*
 * Describes a fixed bitmap display driven by RemoteAsetekMMFManager. The settings hardcode 21
 * hardware LEDs that cannot be configured, a refresh limit of 60 with no framerate change, no
 * dithering and virtual brightness on a 0 to 100 scale. CreateManagerInstance passes this object
 * to the manager with UseExternalProcess set to false.
 */
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.DataProperty.UI;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Leds;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.MMF
{
    public class AsetekMMFSettings : BitmapDisplaySettings<AsetekMMFSettings>
    {
        [JsonIgnore]
        public override int MaxBrightness
        {
            get;
        } = 100;

        private int brightnessSteps = 1;

        /// <summary>
        /// The constructor sets hardware values that the overrides below then lock. HardwareLEDs is
        /// set to 21 while HardwareLEDsConfigurable returns false, and dithering is both disabled
        /// and hidden.
        /// </summary>
        public AsetekMMFSettings()
        {
            EnableDithering = false;
            HardwareLEDs = 21;
            CanChangeFramerate = false;
            ShowDithering = false;
        }

        [JsonIgnore]
        public override bool CanShift => false;

        public override int RefreshRateLimit => 60;

        public override bool HardwareLEDsConfigurable => false;

        public override bool CanAttachToASpecificId => false;

        [JsonIgnore]
        public override bool RequireDriver => false;

        [JsonIgnore]
        public override bool SupportsTouch => false;

        public override bool UseVirtualBrightness => true;

        public override int BrightnessSteps
        {
            get => brightnessSteps;
            // Only a real change stores the value and calls qcb with bvm.BrightnessSteps.
            // Assigning the current value again does nothing.
            set
            {
                if (brightnessSteps != value)
                {
                    brightnessSteps = value;
                    qcb(bvm.BrightnessSteps);
                }
            }
        }

        [JsonIgnore]
        public override bool ForceRender => true;

        [JsonIgnore]
        public override bool HasHardwareLEDs => true;

        public override BitmapDisplayBase CreateManagerInstance() => new RemoteAsetekMMFManager(this)
        {
            UseExternalProcess = false
        };

        /// <summary>
        /// Yields nothing, so the ID list is always empty, matching CanAttachToASpecificId being
        /// false.
        /// </summary>
        public override IEnumerable<string> GetIdList() { yield break; }
    }
}
