/*
 * Settings for generic shared-memory displays whose touch support, family id and LED count are
 * fixed when constructed. Brightness starts at 100 on a 100 scale, with dithering off. LED
 * availability follows the count, and the created manager runs inside this process.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.MMF
{
    public class GenericMMFSettingsV3 : BitmapDisplaySettings<GenericMMFSettingsV3>
    {
        private readonly bool supportsTouch;
        public GenericMMFSettingsV3(bool supportsTouch, string hardwareFamilyId, int ledsCount)
        {
            this.Brightness = 100;
            this.EnableDithering = false;
            this.supportsTouch = supportsTouch;
            this.SubFamilyId = hardwareFamilyId;
            // LedsCount is get-only, so HardwareLEDs and HasHardwareLEDs stay fixed for the
            // object's life.
            this.LedsCount = ledsCount;
        }

        [Newtonsoft.Json.JsonIgnore]
        public override int MaxBrightness { get; } = 100;

        public override string SubFamilyId { get; }

        public override int HardwareLEDs => LedsCount;

        public override bool HardwareLEDsConfigurable => false;

        /// <summary>
        /// A count of zero or less reports no LEDs.
        /// </summary>
        public override bool HasHardwareLEDs => LedsCount > 0;

        [Newtonsoft.Json.JsonIgnore]
        public override bool CanShift => false;

        public override bool CanAttachToASpecificId => true;

        [Newtonsoft.Json.JsonIgnore]
        public override bool RequireDriver => false;

        [Newtonsoft.Json.JsonIgnore]

        public override bool SupportsTouch => supportsTouch;
        /// <summary>
        /// Defaults to one step. The setter raises a change notification only when the value
        /// actually differs.
        /// </summary>
        private int brightnessSteps = 1;
        public override int BrightnessSteps 
        { get => brightnessSteps; 
            set
            {
                if (brightnessSteps != value)
                {
                    brightnessSteps = value;
                    this.OnPropertyChanged(PropertyNames.BrightnessSteps);
                }
            }
        }


        public int LedsCount { get; }

        public override BitmapDisplayBase CreateManagerInstance()
        {
            // Runs in-process, so the proxy creates a local pipe client instead of launching a
            // subprocess.
            return new OutputPlugins.GraphicalDash.BitmapDisplay.MMF.RemoteGenericMMFManagerV3(this) { UseExternalProcess = false };
        }
    }
}
