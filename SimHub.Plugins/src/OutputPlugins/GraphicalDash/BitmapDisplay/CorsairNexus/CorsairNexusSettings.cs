/*
 * Settings for the 640 by 48 touch display: brightness runs from 0 to 3 and starts at 3, touch is
 * supported, a specific serial can be requested, and no driver is needed. The JsonIgnore
 * capabilities stay out of saved JSON, and CreateManagerInstance builds a CorsairNexusManager
 * bound to this settings object.
 */
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.CorsairNexus
{
    public class CorsairNexusSettings : BitmapDisplaySettings<CorsairNexusSettings>
    {
        [JsonIgnore()]
        public override int MaxBrightness => 3;
        public CorsairNexusSettings() : base()
        {
            Brightness = 3;
            CurrentDashboard.Dashboard = "SimHub - CorsairNexus";
        }

        public override bool CanAttachToASpecificId => true;

        [JsonIgnore()]
        public override bool RequireDriver => false;

        [JsonIgnore()]
        public override bool SupportsTouch => true;

        /// <summary>
        /// The setter raises a change notification only when the value actually differs.
        /// </summary>
        private int _BrightnessSteps = 1;

        public override int BrightnessSteps
        {
            get
            {
                return _BrightnessSteps;
            }
            set
            {
                if (_BrightnessSteps == value)
                {
                    return;
                }
                _BrightnessSteps = value;
                RaisePropertyChanged(nameof(BrightnessSteps));
            }
        }

        public override BitmapDisplayBase CreateManagerInstance()
        {
            return new CorsairNexusManager(this);
        }
    }
}
