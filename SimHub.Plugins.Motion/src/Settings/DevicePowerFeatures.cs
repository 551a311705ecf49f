/*
 * Holds five on/off feature switches for one motion device and tells the device or its current
 * profile when some of them change. Each setter returns early when the value is unchanged, so
 * hooks and PropertyChanged fire only on a real change. Four switches first call a device or
 * profile hook and then raise PropertyChanged. EnableDetailedEffectSettingsHeader only raises
 * PropertyChanged. The owning device comes in through the constructor and is reached with
 * null-conditional calls, so a missing device or profile skips the hook without throwing.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Simhub.Plugins.Motion.Settings
{
    public class DevicePowerFeatures : INotifyPropertyChanged
    {
        private bool enableTrackProfiler;
        private bool enableProfileRevisions;
        private bool enableDetailedEffectSettingsHeader;
        private bool enableProfilePresets;
        private bool showPlatformUnsupportedEffects;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool EnableTrackProfiler
        {
            get => enableTrackProfiler;
            set
            {
                if (this.enableTrackProfiler == value)
                {
                    return;
                }
                enableTrackProfiler = value;
                // The device hook runs before PropertyChanged, so a listener reacting to the event
                // already sees the device updated.
                OnEnableTrackProfilerChanged();
                OnPropertyChanged(nameof(EnableTrackProfiler));
            }
        }

        private void OnEnableTrackProfilerChanged()
        {
            // Unlike the other hooks, this one goes to the device itself rather than its current
            // profile.
            Device?.OnTrackProfilerAvailableChanged();
        }

        public bool EnableProfileRevisions
        {
            get => enableProfileRevisions;
            set
            {
                if (this.enableProfileRevisions == value)
                {
                    return;
                }
                enableProfileRevisions = value;
                EnableProfileRevisionsChanged();
                OnPropertyChanged(nameof(EnableProfileRevisions));
            }
        }

        public bool EnableDetailedEffectSettingsHeader
        {
            get => enableDetailedEffectSettingsHeader;
            set
            {
                if (this.enableDetailedEffectSettingsHeader == value)
                {
                    return;
                }
                enableDetailedEffectSettingsHeader = value;
                OnPropertyChanged(nameof(EnableDetailedEffectSettingsHeader));
            }
        }

        public bool EnableProfilePresets
        {
            get => enableProfilePresets;
            set
            {
                if (this.enableProfilePresets == value)
                {
                    return;
                }
                enableProfilePresets = value;
                EnableProfilePresetsChanged();
                OnPropertyChanged(nameof(EnableProfilePresets));
            }
        }

        public bool ShowPlatformUnsupportedEffects
        {
            get => showPlatformUnsupportedEffects;
            set
            {
                if (this.showPlatformUnsupportedEffects == value)
                {
                    return;
                }
                showPlatformUnsupportedEffects = value;
                OnShowPlatformUnsupportedEffectsChanged();
                OnPropertyChanged(nameof(ShowPlatformUnsupportedEffects));
            }
        }

        private void OnShowPlatformUnsupportedEffectsChanged()
        {
            // Both Device and CurrentProfile may be null, and either one skips the refresh.
            Device?.CurrentProfile?.ShowPlatformUnsupportedEffectsChanged();
        }

        private void EnableProfileRevisionsChanged()
        {
            Device?.CurrentProfile?.ShowRevisionModuleChanged();
        }

        private void EnableProfilePresetsChanged()
        {
            Device?.CurrentProfile?.ShowPresetsModuleChanged();
        }

        /// <summary>
        /// Kept out of JSON so saving these settings never walks back into the owning device.
        /// </summary>
        [JsonIgnore]
        private MotionDevice Device { get; }

        /// <summary>
        /// The device is fixed for the object's lifetime because Device has only a getter.
        /// </summary>
        public DevicePowerFeatures(MotionDevice device)
        {
            Device = device;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
