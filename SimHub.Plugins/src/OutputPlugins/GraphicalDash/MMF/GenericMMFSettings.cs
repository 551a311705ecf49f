/*
 * Holds settings for a generic bitmap display whose brightness runs from 0 to 7 and starts at 7.
 * The display can be bound to a specific ID and is driven by a RemoteGenericMMFManager built with
 * these settings.
 */
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.DataProperty.UI;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Leds;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.MMF
{
    public class GenericMMFSettings : BitmapDisplaySettings<GenericMMFSettings>
    {
        [JsonIgnore]
        public override int MaxBrightness
        {
            get;
        } = 7;

        private int brightnessSteps = 1;

        public GenericMMFSettings()
        {
            // Brightness starts equal to MaxBrightness, so a new device begins at full brightness.
            Brightness = 7;
            EnableDithering = false;
        }

        [JsonIgnore]
        public override bool CanShift => false;

        public override bool CanAttachToASpecificId => true;

        [JsonIgnore]
        public override bool RequireDriver => false;

        [JsonIgnore]
        public override bool SupportsTouch => false;

        public override int BrightnessSteps
        {
            get => brightnessSteps;
            set
            {
                // qcb runs only when the value differs, so assigning the same step count twice
                // triggers nothing.
                if (brightnessSteps != value)
                {
                    brightnessSteps = value;
                    qcb(bvm.BrightnessSteps);
                }
            }
        }

        public override BitmapDisplayBase CreateManagerInstance() => new RemoteGenericMMFManager(this);

        /// <summary>
        /// Returns an empty sequence, so no IDs are offered from here.
        /// </summary>
        public override IEnumerable<string> GetIdList() { yield break; }
    }
}
