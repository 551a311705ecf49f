/*
 * Gear-shift pulse settings that add the older pitch mode and dedicated surge fields to the
 * speed-boost pulse settings. The obsolete properties still hold and notify their values so
 * existing settings keep loading. PulseUnit is derived from PitchMode, so the PitchMode setter
 * also announces a PulseUnit change.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    [AddINotifyPropertyChangedInterface]
    public class GearEffectSettings : SimplePulseEffectSettingsWithSpeedBoost
    {
        private double dedicatedSurgeMaxOutputRange = 5;
        private bool pitchMode = false;
        private bool dedicatedSurgeOutput = false;

        [Obsolete]
        public bool PitchMode
        {
            get => pitchMode;
            set
            {
                if (pitchMode == value)
                    return;

                pitchMode = value;
                // PulseUnit has no setter of its own, so bound unit labels update only through
                // this explicit notification.
                NotifyPropertyChanged(nameof(PulseUnit));
                NotifyPropertyChanged(nameof(PitchMode));
            }
        }


        [Obsolete]
        public bool DedicatedSurgeOutput { get => dedicatedSurgeOutput; set { if (dedicatedSurgeOutput == value) return; dedicatedSurgeOutput = value; NotifyPropertyChanged("DedicatedSurgeOutput"); } }

        [Obsolete]
        public double DedicatedSurgeMaxOutputRange { get => dedicatedSurgeMaxOutputRange; set { if (dedicatedSurgeMaxOutputRange == value) return; dedicatedSurgeMaxOutputRange = value; NotifyPropertyChanged("DedicatedSurgeMaxOutputRange"); } }

        /// <summary>
        /// Derived from PitchMode, so it is not saved: "°" in pitch mode, otherwise "mm".
        /// </summary>
        [JsonIgnore]
        public string PulseUnit => this.PitchMode ? "°" : "mm";
    }
}
