/*
 * Holds the AX206 display's settings on top of the shared bitmap-display settings. It fixes the
 * capability flags: a driver is required, the display can attach to a specific id, there is no
 * touch, and partial draws are possible. New settings start at full brightness with partial draws
 * turned on, and CreateManagerInstance builds the display manager from this object.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.AX206
{
    public class AX206Settings : BitmapDisplaySettings<AX206Settings>
    {
        [Newtonsoft.Json.JsonIgnore]
        public override int MaxBrightness { get; } = 7;

        int brightnessSteps = 1;

        public AX206Settings()
        {
            // Starts at 7, which equals the MaxBrightness cap above, so a new configuration begins
            // at full brightness.
            Brightness = 7;
            EnablePartialDraws = true;
        }
        [Newtonsoft.Json.JsonIgnore]
        public override bool RequireDriver
        {
            get
            {
                return true;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public override bool CanAttachToASpecificId
        {
            get
            {
                return true;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public override bool SupportsTouch
        {
            get
            {
                return false;
            }
        }

        public override int BrightnessSteps { get => brightnessSteps; set
            {
                // Equal values return early, so PropertyChanged fires only on a real change.
                if (brightnessSteps == value) return; brightnessSteps = value;
                 RaisePropertyChanged("BrightnessSteps");
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public override bool CanDoPartialDraws => true;
        [Newtonsoft.Json.JsonIgnore]
        public override string PartialDrawsExplanation => "Only appropriate AX206 firmware supports partial draws.\r\nPlease unplug and plug back your screen after disabling that option in case of firmware not supporting it."; 

        public override BitmapDisplayBase CreateManagerInstance()
        {
            // The manager receives this settings object itself and has UseExternalProcess turned
            // on.
            return new BitmapDisplay.AX206.RemoteAX206Manager(this) { UseExternalProcess = true };
        }
    }
}
