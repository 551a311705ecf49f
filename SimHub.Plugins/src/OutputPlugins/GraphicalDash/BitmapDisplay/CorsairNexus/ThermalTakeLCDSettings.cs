/*
 * Settings for the 480 by 128 display: brightness runs from 0 to 100 and starts at 100, touch is
 * off, a specific serial can be requested, and no driver is needed. It uses the same default
 * dashboard name as the 640 by 48 display, and CreateManagerInstance builds a
 * ThermalTakeLCDManager bound to this settings object.
 */
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.CorsairNexus
{
    public class ThermalTakeLCDSettings : BitmapDisplaySettings<ThermalTakeLCDSettings>
    {
        [JsonIgnore()]
        public override int MaxBrightness => 100;

        public ThermalTakeLCDSettings() : base()
        {
            Brightness = 100;
            CurrentDashboard.Dashboard = "SimHub - CorsairNexus";
        }

        public override bool CanAttachToASpecificId => true;

        [JsonIgnore()]
        public override bool RequireDriver => false;

        [JsonIgnore()]
        public override bool SupportsTouch => false;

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
            return new OutputPlugins.GraphicalDash.BitmapDisplay.ThermalTakeLCD.ThermalTakeLCDManager(this);
        }
    }
}
