/*
 * Settings for a generic MMF bitmap display, whose manager is a RemoteGenericMMFManager built from
 * these settings. Brightness has a maximum of 7, and dithering starts off. The device can be
 * attached to a specific id, but GetIdList offers no ids. Shifting, touch and a driver are
 * reported as unsupported.
 */
using GameReaderCommon.GameSettings.Car;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.MMF
{
    public class GenericMMFSettings : BitmapDisplaySettings<GenericMMFSettings>
    {
        [JsonIgnore]
        public override int MaxBrightness { get; } = 7;

        public GenericMMFSettings()
        {
            // Brightness starts at MaxBrightness.
            Brightness = 7;
            EnableDithering = false;
        }

        [JsonIgnore]
        public override bool CanShift
        {
            get { return false; }
        }

        public override bool CanAttachToASpecificId
        {
            get
            {
                return true;
            }
        }

        [JsonIgnore]
        public override bool RequireDriver { get { return false; } }

        [JsonIgnore]
        public override bool SupportsTouch { get { return false; } }

        /// <summary>
        /// The setter raises PropertyChanged only when the value differs. The value defaults to 1.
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

        public override BitmapDisplayBase CreateManagerInstance()
        {
            return new RemoteGenericMMFManager(this);
        }

        /// <summary>
        /// yield break gives an empty, non-null list of ids.
        /// </summary>
        public override IEnumerable<string> GetIdList()
        {
            yield break;
        }
    }
}
