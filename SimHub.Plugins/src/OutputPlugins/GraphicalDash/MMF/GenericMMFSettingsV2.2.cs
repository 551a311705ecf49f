/*
 * Settings for a generic MMF bitmap display handled by a RemoteGenericMMFManagerV2, created with
 * its UseExternalProcess flag cleared. Unlike GenericMMFSettings, it reports touch support and a
 * maximum brightness of 100. It can attach to a specific id, yet GetIdList offers none. Shifting
 * and a driver are reported as unsupported, and dithering starts off.
 */
using GameReaderCommon.GameSettings.Car;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.MMF
{
    public class GenericMMFSettingsV2 : BitmapDisplaySettings<GenericMMFSettingsV2>
    {
        [JsonIgnore]
        public override int MaxBrightness { get; } = 100;

        public GenericMMFSettingsV2()
        {
            Brightness = 255;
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
        public override bool SupportsTouch { get { return true; } }

        /// <summary>
        /// The setter raises PropertyChanged only when the value differs. The value starts at 1.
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
            return new RemoteGenericMMFManagerV2(this) { UseExternalProcess = false };
        }

        /// <summary>
        /// Returns an empty sequence, never null.
        /// </summary>
        public override IEnumerable<string> GetIdList()
        {
            yield break;
        }
    }
}
