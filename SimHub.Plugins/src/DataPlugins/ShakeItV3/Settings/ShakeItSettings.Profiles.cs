using System;
using System.Collections.Generic;
using System.Linq;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.ProfilesCommon;
using SimHub.Plugins.DataPlugins.ShakeItV3.Utilities;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings
{
    /// <summary>
    /// The ShakeIt settings shared by its plugins: the effects profiles, the saved output manager,
    /// the global gain and mute state, and the run-time state the screens show.
    /// </summary>
    public class ShakeItSettings : ProfileSettingsBase<ShakeItProfile, ShakeItSettings>
    {
        private IOutputManager _OutputManager;
        private IOutputManager _CurrentOutputManager;
        private double _GlobalGain = 50;
        private bool _IsMuted;
        private bool _HasActiveEffects;
        private bool _HasActiveOutput;
        private bool _EffectsDisabledDuringReplay;
        private bool _AllowEffectsDuringReplays;
        private OutputMode _OutputMode;

        [JsonIgnore]
        public override string FileFilter => "ShakeIt profile (*.siprofile)|*.siprofile";

        public override void InitProfile(ShakeItProfile p)
        {
            // Set before SetChildsInfos runs, so the back-reference is already in place.
            p.Settings = this;
            p.SetChildsInfos();
        }

        [JsonConverter(typeof(OutputManagerJsonConverter))]
        public IOutputManager OutputManager
        {
            get => _OutputManager;
            set
            {
                if (Equals(_OutputManager, value)) return;
                _OutputManager = value;
                // Drops the cached pick so that the next CurrentOutputManager read chooses again
                // between this manager and the profile's own.
                _CurrentOutputManager = null;
                RaisePropertyChanged(nameof(OutputManager));
            }
        }

        /// <summary>
        /// The output manager in use: the current profile's own when it includes its output
        /// settings, else the saved one. Set to null to have it picked again.
        /// </summary>
        [JsonIgnore]
        public IOutputManager CurrentOutputManager
        {
            get
            {
                if (_CurrentOutputManager == null)
                {
                    var profile = CurrentProfile;
                    var manager = OutputManager;
                    // A profile that includes its output settings gets its own manager, of the
                    // same type as the saved one. It is created once and then kept in the profile.
                    // FromProfile marks it so a later profile switch drops it.
                    if (profile != null && profile.IncludeOutputSettingsInProfile && OutputManager != null)
                    {
                        if (profile.OutputManager == null)
                            profile.OutputManager = (IOutputManager)Activator.CreateInstance(OutputManager.GetType());
                        manager = profile.OutputManager;
                        manager.FromProfile = true;
                    }
                    // Init runs once per settings object; a manager already bound to these
                    // settings is reused as is.
                    if (manager != null && !ReferenceEquals(manager.Settings, this))
                        manager.Init(this);
                    _CurrentOutputManager = manager;
                }
                return _CurrentOutputManager;
            }
            set
            {
                if (Equals(_CurrentOutputManager, value)) return;
                // The outgoing manager is ended before it is replaced. Setting null therefore ends
                // it, and the next read picks a manager again.
                _CurrentOutputManager?.End();
                _CurrentOutputManager = value;
                RaisePropertyChanged(nameof(CurrentOutputManager));
            }
        }

        /// <summary>
        /// Switching between two profiles that both use the saved manager keeps that manager
        /// running. A switch to or from a profile-owned manager ends the current one.
        /// </summary>
        protected override void OnProfileActivating(ShakeItProfile newProfile)
        {
            // A profile with its own output settings needs its own output manager.
            if (_CurrentOutputManager != null && (_CurrentOutputManager.FromProfile || newProfile.IncludeOutputSettingsInProfile))
                CurrentOutputManager = null;
        }

        public override void OnCurrentProfileChanged()
        {
            base.OnCurrentProfileChanged();
            // CurrentOutputManager may now resolve to a different manager, so bindings read it
            // again.
            RaisePropertyChanged(nameof(CurrentOutputManager));
        }

        public AbstractSettingsStore SettingsStore { get; } = new AbstractSettingsStore();

        /// <summary>
        /// Newtonsoft's ShouldSerialize convention leaves the store out of the JSON while it is
        /// empty.
        /// </summary>
        public bool ShouldSerializeSettingsStore() => SettingsStore.Settings.Any();

        public double GlobalGain
        {
            get => _GlobalGain;
            set
            {
                if (_GlobalGain == value) return;
                _GlobalGain = value;
                RaisePropertyChanged(nameof(GlobalGain));
            }
        }

        public int GainChangeStep { get; set; } = 5;

        public bool IsMuted
        {
            get => _IsMuted;
            set
            {
                if (_IsMuted == value) return;
                _IsMuted = value;
                RaisePropertyChanged(nameof(IsMuted));
            }
        }

        public bool AllowEffectsDuringReplays
        {
            get => _AllowEffectsDuringReplays;
            set
            {
                if (_AllowEffectsDuringReplays == value) return;
                _AllowEffectsDuringReplays = value;
                RaisePropertyChanged(nameof(AllowEffectsDuringReplays));
            }
        }

        [JsonIgnore]
        public bool EffectsDisabledDuringReplay
        {
            get => _EffectsDisabledDuringReplay;
            set
            {
                if (_EffectsDisabledDuringReplay == value) return;
                _EffectsDisabledDuringReplay = value;
                RaisePropertyChanged(nameof(EffectsDisabledDuringReplay));
            }
        }

        [JsonIgnore]
        public bool HasActiveEffects
        {
            get => _HasActiveEffects;
            set
            {
                if (_HasActiveEffects == value) return;
                _HasActiveEffects = value;
                RaisePropertyChanged(nameof(HasActiveEffects));
            }
        }

        [JsonIgnore]
        public bool HasActiveOutput
        {
            get => _HasActiveOutput;
            set
            {
                if (_HasActiveOutput == value) return;
                _HasActiveOutput = value;
                RaisePropertyChanged(nameof(HasActiveOutput));
            }
        }

        /// <summary>
        /// Read and cleared by the plugin on the data thread, which then resets the calibration.
        /// </summary>
        [JsonIgnore]
        public bool CalibrationResetRequested { get; set; }

        public void ResetCalibration()
        {
            CalibrationResetRequested = true;
        }

        [JsonIgnore]
        public Actions Actions { get; } = new Actions();

        [JsonIgnore]
        public virtual bool ShowConfigurationInformations => true;

        public virtual IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            // No buttons by default; derived settings can override this.
            yield break;
        }

        [JsonIgnore]
        public List<EffectFactory> EffectFactories { get; set; } = new List<EffectFactory>();

        [JsonIgnore]
        public OutputMode OutputMode
        {
            get => _OutputMode;
            private set
            {
                if (_OutputMode == value) return;
                _OutputMode = value;
                RaisePropertyChanged(nameof(OutputMode));
            }
        }

        /// <summary>
        /// Takes the mode of the output manager and gives every container of every profile the
        /// outputs of that mode.
        /// </summary>
        public void SetOutputMode()
        {
            // With no output manager the mode falls back to Any.
            OutputMode = OutputManager?.OutputMode ?? OutputMode.Any;
            // Built-in profiles get the same defaults. Each profile is rebound to these settings
            // before its containers are touched.
            foreach (var profile in Profiles.Concat(BuiltInProfiles))
            {
                InitProfile(profile);
                foreach (var container in profile.GetAllContainers(true))
                    container.SetDefaults(OutputMode);
            }
        }

        [JsonIgnore]
        public FeedbackCapabilities GameCapabilities { get; private set; }

        [JsonIgnore]
        public string GameCapabilitiesGame { get; private set; }

        public void SetGameCapabilities(FeedbackCapabilities capabilities, string gameName)
        {
            GameCapabilities = capabilities;
            GameCapabilitiesGame = gameName;
            foreach (var profile in Profiles.Concat(BuiltInProfiles))
                foreach (var container in profile.GetAllContainers(true))
                    container.SetFeedbackCapabilities(capabilities, gameName);
        }

        /// <summary>
        /// The effects whose data the current game provides.
        /// </summary>
        public IEnumerable<EffectFactory> GetEffectsFactoriesForCurrentGame()
        {
            // Lazy: each enumeration creates one throwaway container per factory to test game
            // support. ContainerType therefore needs a public parameterless constructor.
            return EffectFactories.Where(f =>
            {
                var container = (EffectsContainerBase)Activator.CreateInstance(f.ContainerType);
                container.SetFeedbackCapabilities(GameCapabilities, GameCapabilitiesGame);
                return container.IsSupportedOnCurrentGame;
            });
        }

        public void LoadDefaultPlatformSettings(EffectsContainerBase effectsContainerBase, ShakeItProfile shakeItProfile)
        {
            CurrentOutputManager?.LoadDefaultPlatformSettings(effectsContainerBase, shakeItProfile);
        }

        /// <summary>
        /// Called by a profile when its effects list changed; only the current profile's channels
        /// are rebuilt.
        /// </summary>
        public void EffectsContainersListChanged(ShakeItProfile profile)
        {
            // Compared by reference.
            if (profile == CurrentProfile)
                CurrentOutputManager?.EffectsContainersListChanged(profile);
        }
    }
}
