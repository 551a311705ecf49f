/*
 * Holds settings for a second generic bitmap display variant with a 0 to 100 brightness scale and
 * touch support. Its RemoteGenericMMFManagerV2 is created with UseExternalProcess set to false.
 * Brightness steps and the empty ID list behave as in the other MMF settings.
 */
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.DataProperty.UI;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Leds;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.MMF
{
    public class GenericMMFSettingsV2 : BitmapDisplaySettings<GenericMMFSettingsV2>
    {
        [JsonIgnore]
        public override int MaxBrightness
        {
            get;
        } = 100;

        private int brightnessSteps = 1;

        public GenericMMFSettingsV2()
        {
            Brightness = 255;
            EnableDithering = false;
        }

        [JsonIgnore]
        public override bool CanShift => false;

        public override bool CanAttachToASpecificId => true;

        [JsonIgnore]
        public override bool RequireDriver => false;

        /// <summary>
        /// Returns true, unlike the first generic variant, so this display reports touch support.
        /// </summary>
        [JsonIgnore]
        public override bool SupportsTouch => true;

        public override int BrightnessSteps
        {
            get => brightnessSteps;
            set
            {
                // Only a changed value is stored and reported through qcb with
                // bvm.BrightnessSteps.
                if (brightnessSteps != value)
                {
                    brightnessSteps = value;
                    qcb(bvm.BrightnessSteps);
                }
            }
        }

        /// <summary>
        /// The manager receives this settings object and is told not to use an external process.
        /// </summary>
        public override BitmapDisplayBase CreateManagerInstance() => new RemoteGenericMMFManagerV2(this)
        {
            UseExternalProcess = false
        };

        public override IEnumerable<string> GetIdList() { yield break; }
    }
}
