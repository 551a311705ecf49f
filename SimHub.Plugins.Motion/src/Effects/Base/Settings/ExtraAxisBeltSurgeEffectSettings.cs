/*
 * Surge belt settings that add braking-only activation and a braking level. ShowDirection and
 * ShowNegativeTorque are computed, not serialized. Both setters that feed them re-raise their
 * notifications.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    /// <summary>
    /// Settings for an extra axis belt surge effect.
    /// </summary>
    public class ExtraAxisBeltSurgeEffectSettings : ReversibleBeltSymmetricalEffectSettings
    {
        private double _brakingLevelPercent = 5d;

        private bool _activateOnlyOnBraking;
        public bool ActivateOnlyOnBraking
        {
            get => _activateOnlyOnBraking;
            set
            {
                if (_activateOnlyOnBraking == value) return;

                _activateOnlyOnBraking = value;
                // The computed properties have no setters of their own, so the inputs they depend
                // on must announce their changes.
                NotifyPropertyChanged(nameof(ShowDirection));
                NotifyPropertyChanged(nameof(ShowNegativeTorque));
                NotifyPropertyChanged();
            }
        }

        public double BrakingLevelPercent
        {
            get => _brakingLevelPercent; set
            {
                if (_brakingLevelPercent == value) return;

                _brakingLevelPercent = value;
                NotifyPropertyChanged();
            }
        }

        bool _hasBrake;
        [JsonIgnore]
        public bool HasBrake
        {
            get => _hasBrake;
            // The setter is internal, so only code in this assembly can report whether a brake is
            // present. The value is not saved.
            internal set
            {
                if (_hasBrake == value) return;

                _hasBrake = value;
                NotifyPropertyChanged(nameof(ShowDirection));
                NotifyPropertyChanged(nameof(ShowNegativeTorque));
                NotifyPropertyChanged();
            }
        }

        [JsonIgnore]
        public bool ShowDirection => !ActivateOnlyOnBraking || !HasBrake;

        [JsonIgnore]
        public override bool ShowNegativeTorque => ShowDirection;
    }
}
