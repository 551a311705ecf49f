/*
 * Fixed capability settings for a bitmap display driven by the RemoteAsetekMMFManager that
 * CreateManagerInstance builds from these settings, with its UseExternalProcess flag cleared. The
 * constructor turns dithering off and hides its option, sets 21 hardware LEDs and locks the
 * framerate. The overrides then report a refresh cap of 60, a maximum brightness of 100 applied
 * virtually, and forced rendering. They also report no shifting, no touch, no driver requirement
 * and no attachment to a specific id.
 */
using GameReaderCommon.GameSettings.Car;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.MMF
{
    public class AsetekMMFSettings : BitmapDisplaySettings<AsetekMMFSettings>
    {
        /// <summary>
        /// JsonIgnore keeps these computed capabilities out of saved settings, so their values
        /// always come from code.
        /// </summary>
        [JsonIgnore]
        public override int MaxBrightness { get; } = 100;

        public AsetekMMFSettings()
        {
            EnableDithering = false;
            HardwareLEDs = 21;
            CanChangeFramerate = false;
            ShowDithering = false;            
        }

        [JsonIgnore]
        public override bool CanShift
        {
            get { return false; }
        }

        public override int RefreshRateLimit { get { return 60; } }

        public override bool HardwareLEDsConfigurable
        {
            get
            {
                return false;
            }
        }

        public override bool CanAttachToASpecificId
        {
            get
            {
                return false;
            }
        }

        [JsonIgnore]
        public override bool RequireDriver { get { return false; } }

        [JsonIgnore]
        public override bool SupportsTouch { get { return false; } }

        public override bool UseVirtualBrightness
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged only on an actual change, so bindings are not notified
        /// when the same value is set again. The value starts at 1.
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
                if (_BrightnessSteps != value)
                {
                    _BrightnessSteps = value;
                    OnPropertyChanged(nameof(BrightnessSteps));
                }
            }
        }

        [JsonIgnore]
        public override bool ForceRender
        {
            get
            {
                return true;
            }
        }

        [JsonIgnore]
        public override bool HasHardwareLEDs
        {
            get { return true; }
        }

        public override BitmapDisplayBase CreateManagerInstance()
        {
            return new RemoteAsetekMMFManager(this) { UseExternalProcess = false };
        }
        
        /// <summary>
        /// yield break returns an empty sequence rather than null, so callers can enumerate it
        /// without a null check.
        /// </summary>
        public override IEnumerable<string> GetIdList()
        {
            yield break;
        }
    }
}
