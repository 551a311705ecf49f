/*
 * Holds settings for a third generic bitmap display variant whose touch support, sub-family and
 * LED count are fixed per instance by the constructor. The LED properties derive from LedsCount:
 * HardwareLEDs mirrors it, HasHardwareLEDs is true only when it is above zero, and
 * HardwareLEDsConfigurable is false. The manager is RemoteGenericMMFManagerV3, created with
 * UseExternalProcess set to false.
 */
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.DataProperty.UI;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Leds;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.MMF
{
    public class GenericMMFSettingsV3 : BitmapDisplaySettings<GenericMMFSettingsV3>
    {
        private readonly bool supportsTouch;

        [JsonIgnore]
        public override int MaxBrightness
        {
            get;
        } = 100;

        private int brightnessSteps = 1;

        /// <summary>
        /// The arguments land in read-only state: SubFamilyId and LedsCount are get-only and can
        /// only be assigned here. A different touch flag, family or LED count therefore needs a new
        /// instance.
        /// </summary>
        public GenericMMFSettingsV3(bool supportsTouch, string hardwareFamilyId, int ledsCount)
        {
            Brightness = 100;
            EnableDithering = false;
            this.supportsTouch = supportsTouch;
            SubFamilyId = hardwareFamilyId;
            LedsCount = ledsCount;
        }

        public override string SubFamilyId
        {
            get;
        }

        public override int HardwareLEDs => LedsCount;

        public override bool HardwareLEDsConfigurable => false;

        /// <summary>
        /// For example, ledsCount 0 gives HardwareLEDs 0 and HasHardwareLEDs false, while ledsCount
        /// 8 gives 8 and true.
        /// </summary>
        public override bool HasHardwareLEDs => LedsCount > 0;

        [JsonIgnore]
        public override bool CanShift => false;

        public override bool CanAttachToASpecificId => true;

        [JsonIgnore]
        public override bool RequireDriver => false;

        /// <summary>
        /// Returns the flag captured at construction rather than a fixed value.
        /// </summary>
        [JsonIgnore]
        public override bool SupportsTouch => supportsTouch;

        public override int BrightnessSteps
        {
            get => brightnessSteps;
            set
            {
                // The same change guard as the other settings: qcb runs only when the step count
                // differs.
                if (brightnessSteps != value)
                {
                    brightnessSteps = value;
                    qcb(bvm.BrightnessSteps);
                }
            }
        }

        public int LedsCount
        {
            get;
        }

        public override BitmapDisplayBase CreateManagerInstance() => new RemoteGenericMMFManagerV3(this)
        {
            UseExternalProcess = false
        };
    }
}
