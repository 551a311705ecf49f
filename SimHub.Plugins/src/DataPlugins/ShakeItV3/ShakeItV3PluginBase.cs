/*
 * Runs a ShakeIt effects engine: it loads settings from a JSON file or a supplied token, builds
 * the list of effect factories from discovered container types, and keeps a current profile of
 * effect containers. Each DataUpdate runs the profile's containers on calibrated game feedback,
 * collects the effective effects and passes them with the global gain to the output manager.
 * Containers that have export enabled are published as plugin properties, refreshed only when the
 * profile changes or is marked dirty. Init, which calls LoadSettings, must run before DataUpdate
 * or the settings UI, and the PluginManager property must already be set when not FromDevice.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SerialDash;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI;
using SimHub.Plugins.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using TaltaZa;
using TaltaZa.Extensions;


namespace SimHub.Plugins.DataPlugins.ShakeItV3
{
    /// <summary>
    /// T is the output manager type, and SettingsType is the concrete settings class that
    /// LoadSettings deserializes or creates with its parameterless constructor.
    /// </summary>
    public abstract class ShakeITV3PluginBase<T, SettingsType> : IWPFSettings, IPlugin, IDataPlugin, ISettingPlugin, IMainMenu,
        IWPFSettingsV2, IReusable, IDynamicActionPlugin, ILimitedUIWidth, INotifyPropertyChanged
        where T : IOutputManager
        where SettingsType : ShakeItSettings<T>, new()
    {
        /// <summary>
        /// Goes through object so the output manager is cast to T at runtime.
        /// </summary>
        public T Output => (T)(object)settings?.OutputManager;

        public ShakeItSettings Settings => settings;

        public string LeftMenuTitle => null;

        private DispatcherTimer timer;
        private CalibrationSettingsManager calibrationSettingsManager;
        private ShakeItProfile _lastExportedProfile = null;

        public virtual string IconName => "Usb";    

        /// <summary>
        /// PropertyChanged is raised only when the value really changes, so setting the same value
        /// each frame from DataUpdate sends no notifications.
        /// </summary>
        protected bool gameRunning
        {
            get => _gameRunning;
            private set
            {
                if (_gameRunning == value)
                    return;
                _gameRunning = value;
                OnPropertyChanged(nameof(gameRunning));
            }
        }

        private PluginManager _pluginManager;

        public PluginManager PluginManager
        {
            get => _pluginManager;

            set
            {
                if (Equals(_pluginManager, value))
                    return;
                _pluginManager = value;
                OnPropertyChanged(nameof(PluginManager));
            }
        }

        /// <summary>
        /// Buffer that is reused on every update and handed to CollectEffectiveEffects, so no new
        /// list is allocated for each frame.
        /// </summary>
        private List<EffectOutput> EffectsCollected = new List<EffectOutput>();

        private bool _gameRunning;
        private Resolver resolver;
        /// <summary>
        /// Key and delegate pairs attached at the last export; ExportProperties compares the new
        /// set with this one to know which keys to delete and which to attach.
        /// </summary>
        private System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, System.Func<double>>> PreviousExportedProperties;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Removes the COM scanner handler that Init adds for non-device instances, then ends the
        /// active output manager.
        /// </summary>
        public void End(PluginManager pluginManager)
        {
            ComportScanner.Instance.CanBeScanned -= ForceFeelOutput.SerialDashController_CanBeScanned;
            settings.CurrentOutputManager.End();            
        }

        public virtual int Priority => 5;

        public string SettingsPrefix { get; }
        public string ChannelsControlTitle { get; }
        public bool FromDevice { get; }
        public virtual System.Windows.Media.ImageSource PictureIcon => PluginIcons.shakeit_png.ToIcon();

        private ShakeItSettings settings;
        private Control settingsControl;

        /// <summary>
        /// The resolver finds types that derive from EffectsContainerBase for this concrete plugin
        /// type. Device-hosted instances listen for GameLoaded through a weak event, so the event
        /// source does not keep the plugin alive.
        /// </summary>
        public ShakeITV3PluginBase(string settingsPrefix, string channelsControlTitle, bool fromDevice = false)
        {
            resolver = PluginFinder.GetResolver(GetType().FullName, typeof(EffectsContainerBase));
            SettingsPrefix = settingsPrefix;
            calibrationSettingsManager = new CalibrationSettingsManager(SettingsPrefix);
            ChannelsControlTitle = channelsControlTitle;
            FromDevice = fromDevice;
            if (fromDevice)
            {
                WeakEventManager<PluginManagerEvents, EventArgs>.AddHandler(PluginManagerEvents.Instance, "GameLoaded", GameLoaded);
            }
        }

        void GameLoaded(object sender, EventArgs e)
        {
            // Reads the game manager and game name from the static PluginManager.Instance, not
            // from the PluginManager property.
            settings.SetGameCapabilities(PluginManager.Instance.GameManager.GetFeedbackCapabilities(false), PluginManager.Instance.GameName);
        }

        public Control GetWPFSettingsControl(PluginManager pluginManager)
        {
            // The control is built once and cached. Its DataContext is the loaded settings object,
            // so settings must be loaded first.
            settingsControl = settingsControl ?? new ShakeItV3Settings
            {
                DataContext = settings,
                ChannelsControlTitle = ChannelsControlTitle
            };
            // Starting the timer also changes LoadSettings: once the timer exists, later loads
            // keep the current settings object and do not read the file again.
            InitTimer();
            return settingsControl;
        }

        internal void InitTimer()
        {
            if (timer == null)
            {
                // Ticks every 100 ms at Render priority. No code here ever stops it.
                timer = new DispatcherTimer(DispatcherPriority.Render)
                {
                    Interval = TimeSpan.FromSeconds(0.1)
                };
                timer.Tick += Timer_Tick;
                timer.Start();
            }
        }

        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            DataUpdate(pluginManager, ref data, true);
        }
        /// <summary>
        /// When shouldBeEnabled is false, a device output manager is stopped and the method returns
        /// before any calibration reset, effect processing or export. The 'as' cast gives null for
        /// other managers, so for them nothing happens.
        /// </summary>
        public void DataUpdate(PluginManager pluginManager, ref GameData data, bool shouldBeEnabled)
        {
            if (!shouldBeEnabled)
            {
                (settings.CurrentOutputManager as IDeviceOutputManager)?.Stop();
                return;
            }
            var currentProfile = settings.CurrentProfile;
            // A reset request is used up here and applies only to the calibration of the current
            // game name.
            if (settings.CalibrationResetRequested)
            {
                this.calibrationSettingsManager.Reset(data.GameName);
                settings.CalibrationResetRequested = false;
            }
            // Three cases. Live, unpaused data with feedback on both frames gets calibrated
            // processing. Live data without feedback, and not-running, paused or no-previous-frame
            // data, are both processed with null calibration. With feedback but no current
            // profile, gameRunning keeps its earlier value.
            if (shouldBeEnabled && data.GameRunning && !data.GamePaused && data.OldData != null)
            {
                if (data.NewData?.FeedbackData != null && data.OldData?.FeedbackData != null)
                {
                    if (currentProfile != null)
                    {
                        gameRunning = true;
                        var calibratedFeedbackData = this.calibrationSettingsManager.GetSettings(data.GameName)
                            .GetCalibratedFeedback(pluginManager.GameManager.GetFeedbackCapabilities(false), data);
                        // The profile stores a percentage, so 100 gives a ratio of 1.0 and 50
                        // gives 0.5.
                        calibratedFeedbackData.CalibrationDataProvider.AutocalibrationDataRatio = currentProfile.AutoCalibrationRatio / 100.0;
                        var containers = currentProfile.EffectsContainers;
                        // The count is read once, so containers added during this loop are not
                        // processed until the next update.
                        for (int i = 0, size = containers.Count; i < size; i++)
                        {
                            containers[i].ProcessEffects(data, calibratedFeedbackData, true);
                        }
                    }
                }
                else
                {
                    gameRunning = false;
                    if (currentProfile != null)
                    {
                        var containers = currentProfile.EffectsContainers;
                        for (int i = 0, size = containers.Count; i < size; i++)
                        {
                            containers[i].ProcessEffects(data, null, true);
                        }
                    }
                }
            }
            else
            {
                gameRunning = false;
                if (currentProfile != null)
                {
                    var containers = currentProfile.EffectsContainers;
                    for (int i = 0, size = containers.Count; i < size; i++)
                    {
                        containers[i].ProcessEffects(data, null, true);
                    }
                }
            }
            double gain = GetCurrentGain(currentProfile);
            var hasEffects = 0;
            // Effects are collected only when there is a profile and the frame is not a replay, or
            // replays are allowed. Otherwise the output gets the shared empty list, so it still
            // receives the game state and gain but no effects.
            if (currentProfile != null && (!data.GameReplay || settings.AllowEffectsDuringReplays))
            {
                currentProfile.CollectEffectiveEffects(EffectsCollected);
                settings.EffectsDisabledDuringReplay = false;
                settings.HasActiveEffects = EffectsCollected.Count > 0;
                hasEffects = settings.CurrentOutputManager.EffectUpdate(gameRunning, gain, EffectsCollected);
            }
            else
            {
                settings.HasActiveEffects = true;
                settings.EffectsDisabledDuringReplay = true;
                hasEffects = settings.CurrentOutputManager.EffectUpdate(gameRunning, gain, noEffects);
            }

            // EffectUpdate returns a count-like int, and any value other than zero means output is
            // active.
            settings.HasActiveOutput = hasEffects != 0;
            // Device-hosted instances never publish export properties.
            if (!FromDevice)
            {
                CheckAndExportProperties(currentProfile, pluginManager);
            }
        }

        private double GetCurrentGain(ShakeItProfile currentProfile)
        {
            // Uses the profile gain, or settings.GlobalGain when there is no profile. Mute forces
            // the result to 0, so a gain of 75 while muted gives 0.
            var gain = currentProfile?.EffectiveGlobalGain ?? settings.GlobalGain;
            if (settings.IsMuted)
            {
                gain = 0;
            }
            return gain;
        }

        public void CheckAndExportProperties(ShakeItProfile currentProfile, PluginManager pluginManager)
        {
            if (currentProfile == null)
            {
                return;
            }
            var export = false;

            // Compares references, so switching to another profile object always triggers an
            // export even if its contents are the same.
            if (_lastExportedProfile != currentProfile)
            {
                _lastExportedProfile = currentProfile;
                export = true;
            }

            // The dirty flag is read and cleared inside the profile's ExportLock, so a flag set by
            // other code that takes the same lock is not lost between the check and the clear.
            lock (currentProfile.ExportLock)
            {
                if (currentProfile.ExportPropertyDirty)
                {
                    currentProfile.ExportPropertyDirty = false;
                    export = true;
                }
            }

            if (export)
            {
                this.ExportProperties(pluginManager);
            }
        }
       
        /// <summary>
        /// One empty list shared by all instances, passed to the output when effects are
        /// suppressed.
        /// </summary>
        private static List<EffectOutput> noEffects = new List<EffectOutput>();
        private void ExportProperties(PluginManager pluginManager)
        {
            var type = GetType();
            // Only enabled containers with ExportProperty on and a non-empty PropertyName are
            // used. Each effect becomes the key "Export.<PropertyName>.<Placement>", and its
            // delegate reads the effect's LastOutput when the property is queried. For example,
            // PropertyName "Seat" with placement Left gives "Export.Seat.Left". With no current
            // profile the list is empty, so every earlier key is deleted.
            var properties = settings.CurrentProfile?.GetAllContainers()
                .Where(i => ((i.GetEffectiveIsEnabled()) && i.Output?.ExportProperty == true)
                            && !string.IsNullOrEmpty(i.Output?.PropertyName))
                .SelectMany(i => i.Effects.Select(j =>
                    new System.Collections.Generic.KeyValuePair<string, System.Func<double>>(
                        "Export." + i.Output.PropertyName + "." + j.Placement,
                        () => j.LastOutput))).ToList()
                ?? new List<System.Collections.Generic.KeyValuePair<string, System.Func<double>>>();
            if (this.PreviousExportedProperties != null)
            {
                foreach (var prop in PreviousExportedProperties)
                {
                    {
                        // Keys are matched by string comparison against the whole new list for
                        // each old key.
                        if (!properties.Any(i => i.Key == prop.Key))
                        {
                            pluginManager.DeleteProperty(prop.Key, type);
                        }
                    }
                }
            }
            // Keys present in both the old and new sets are left attached as they were and are not
            // attached again.
            foreach (var prop in properties)
                if (this.PreviousExportedProperties == null ||
                    !this.PreviousExportedProperties.Any(i => i.Key == prop.Key))
                {
                    pluginManager.AttachDelegate<double>(prop.Key, type, prop.Value);
                }

            this.PreviousExportedProperties = properties;
        }
        public void Init(PluginManager pluginManager)
        {
            this.Init(pluginManager, null);
        }
        /// <summary>
        /// Settings are loaded first, because every later step reads them. GameStateChanged gets
        /// two handlers: one forwards the state to the output and one resets effect data. A session
        /// restart also resets effect data.
        /// </summary>
        public void Init(PluginManager pluginManager, JToken settingstoken)
        {
            LoadSettings(settingstoken);
            PreviousExportedProperties = null;
          
            pluginManager.GameStateChanged += this.PluginManager_GameStateChanged;
            pluginManager.GameStateChanged += (x,y) =>
            {
                ResetData();
            };
            pluginManager.SessionRestart += x =>
            {
                ResetData();
            };
            if (!FromDevice)
            {
                ConfigureControls(pluginManager);
                ComportScanner.Instance.CanBeScanned += ForceFeelOutput.SerialDashController_CanBeScanned;

                // Published rounded to a whole number, or 0 when there is no current profile.
                pluginManager.AttachDelegate<double>("GlobalGain", GetType(),
                    () => Math.Round(settings?.CurrentProfile?.EffectiveGlobalGain ?? 0));

                // Mute state is exposed as 1 or 0 rather than as a bool.
                pluginManager.AttachDelegate<int>("IsMuted", GetType(), 
                    () => (settings?.IsMuted ?? false) ? 1 : 0);
            }

            // Marks every profile dirty, so the first CheckAndExportProperties after Init exports
            // again.
            foreach (var profile in settings?.Profiles ??
                                    new System.Collections.ObjectModel.ObservableCollection<ShakeItProfile>())
            {
                profile.ExportPropertyDirty = true;
            }

            // Clearing the previous set here means this export attaches every current key and
            // deletes none.
            PreviousExportedProperties = null;
            this.ExportProperties(pluginManager);
        }

        private void ConfigureControls(PluginManager pluginManager)
        {
            // Both messages use the same title. message reports the gain level and mutemessage
            // reports "Muted". These calls use the PluginManager property, not the parameter, so
            // the property must be set.
            var message = this.PluginManager.AddPluginMessage($"ShakeIt {settings.OutputMode} power");
            var mutemessage = this.PluginManager.AddPluginMessage($"ShakeIt {settings.OutputMode} power");

            #region COMMANDS

            pluginManager.AddAction("MainFeedbackLevelIncrement", GetType(), (a, b) =>
            {
                if (settings.CurrentProfile != null)
                {
                    settings.IsMuted = false;
                    // Unmutes, adds the step, clamps to 0..100 and then rounds. Math.Round rounds
                    // halves to even, so 40 plus a step of 2.5 gives 42.5 and then 42. 97 plus 5
                    // gives 102, which clamps to 100.
                    settings.CurrentProfile
                        .EffectiveGlobalGain = Math.Round((settings.CurrentProfile.EffectiveGlobalGain +
                                                settings.GainChangeStep).Clamp(0, 100));
                    message.Trigger(
                        $"{Math.Round(settings.CurrentProfile.EffectiveGlobalGain, 0)}%",
                        Math.Round(settings.CurrentProfile.EffectiveGlobalGain, 0),
                        0,
                        100);
                }
            },null);
            pluginManager.AddAction("MainFeedbackLevelDecrement", GetType(), (a, b) =>
            {
                if (settings.CurrentProfile != null)
                {
                    settings.IsMuted = false;
                    // Same as the increment but subtracts the step. For example, 3 minus 5 gives
                    // -2, which clamps to 0.
                    settings.CurrentProfile
                        .EffectiveGlobalGain = Math.Round((settings.CurrentProfile.EffectiveGlobalGain -
                                                settings.GainChangeStep).Clamp(0, 100));
                    
                    message.Trigger(
                        $"{Math.Round(settings.CurrentProfile.EffectiveGlobalGain, 0)}%",
                        Math.Round(settings.CurrentProfile.EffectiveGlobalGain, 0),
                        0,
                        100);
                }
            },null);
            pluginManager.AddAction("ResetCalibration", GetType(), (a,b) =>
            {
                this.settings.ResetCalibration();
            }, null);
            // When unmuted this reads the current profile's gain, or the global gain when no
            // profile is current.
            Action sendMuteMessage = () =>
            {
                if (settings.IsMuted)
                    mutemessage.Trigger("Muted");
                else
                    message.Trigger(
                        $"{Math.Round(settings.CurrentProfile?.EffectiveGlobalGain ?? settings.GlobalGain, 0)}%",
                        Math.Round(settings.CurrentProfile?.EffectiveGlobalGain ?? settings.GlobalGain, 0),
                        0,
                        100);
            };
            // The three handlers set mute on, set it off and flip it. Each one then reports the
            // new state through sendMuteMessage.
            pluginManager.AddAction("ToggleMuteFeedback", GetType(), false,
                (a, b) =>
                {
                    settings.IsMuted = true;
                    sendMuteMessage();
                }, (a, b) =>
                {
                    settings.IsMuted = false;
                    sendMuteMessage();
                }, (a, b) =>
                {
                    settings.IsMuted = !settings.IsMuted;
                    sendMuteMessage();
                });
            
            // Action names are saved in settings as "<concrete type name>.<action>", the same name
            // and type used when registering them above.
            settings.Actions.Increment = GetType().Name + ".MainFeedbackLevelIncrement";
            settings.Actions.Decrement = GetType().Name + ".MainFeedbackLevelDecrement";
            settings.Actions.ToggleMute = GetType().Name + ".ToggleMuteFeedback";
            settings.Actions.ResetCalibration = GetType().Name + ".ResetCalibration";            
            #endregion
        }

        private void ResetData()
        {
            // GetAllContainers is used, so effects inside nested containers are reset as well as
            // top-level ones.
            if (settings.CurrentProfile?.EffectsContainers != null)
            {
                foreach (var container in settings.CurrentProfile.GetAllContainers())
                {
                    foreach(var effect in container.Effects)
                    {
                        effect.ResetData();
                    }
                }
            }
        }

        private void PluginManager_GameStateChanged(bool running, PluginManager manager)
        {
            settings.CurrentOutputManager.SetGameState(running);
        }

        /// <summary>
        /// Reads settingsControl without a null check. It is only reached from the timer, which
        /// starts after the control has been created.
        /// </summary>
        public virtual bool SettingsControlIsVisible => settingsControl.IsVisible;

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (SettingsControlIsVisible)
            {
                var profile = settings.CurrentProfile;
                if (profile != null)
                {
                    // Refreshes previews of top-level containers only, and only while the settings
                    // control is visible.
                    for (int effect = 0; effect < profile.EffectsContainers.Count; effect++)
                    {
                        profile.EffectsContainers[effect].UpdateEffectsPreview(true);
                    }
                }
            }
        }

        internal void LoadSettings(JToken jToken)
        {
            if (this.timer == null)
            {
                // Device instances deserialize the given token. Otherwise
                // "<prefix>SettingsV2.json" is read, then "<prefix>Settings.json" if that gives
                // null, and fresh defaults are used if both give null.
                this.settings = FromDevice
                    ? (jToken?.ToObject<SettingsType>())
                    : this.PluginManager.GetCommonStoragePath(SettingsFileName()).FromJsonFileWithVersionning<SettingsType>()
                      ?? this.PluginManager.GetCommonStoragePath(SettingsFileNameOld())
                          .FromJsonFileWithVersionning<SettingsType>();

                if (settings == null)
                {
                    settings = new SettingsType();
                }
            }

            // Factories are rebuilt on every call, even when the settings were kept. Only concrete
            // subclasses with the metadata attribute are used. Hidden ones, ones for another
            // output mode (unless the platform is Any) and ones whose device target does not match
            // are dropped. The rest are sorted by their default-language name.
            settings.EffectFactories = resolver.GetPlugins()
                .Where(t => t.IsSubclassOf(typeof(EffectsContainerBase)) && !t.IsAbstract && t.GetCustomAttributes(typeof(ShakeItContainerMetadataAttribute), false).Length > 0)
                .Select(i =>
                {
                    var metadataAttribute = i.GetCustomAttributes(typeof(ShakeItContainerMetadataAttribute), false)
                        .Cast<ShakeItContainerMetadataAttribute>().First();
                    return new EffectFactory
                    {
                        ContainerType = i,
                        Description = metadataAttribute.GetTranlatableDescription(i),
                        Group = metadataAttribute.GetTranlatableGroup(i),
                        EffectOrder = metadataAttribute.EffectOrder,
                        Name = metadataAttribute.GetTranlatableName(i),
                        Platform = metadataAttribute.EffectPlatform,
                        Placements = (Activator.CreateInstance(i) as EffectsContainerBase).Effects
                            .Select(j => j.Placement),
                        Hidden = metadataAttribute.Hidden,
                        IsGroup = typeof(GroupContainer).IsAssignableFrom(i),
                        IsConditionalGroup = typeof(GroupContainer).IsAssignableFrom(i) && typeof(GroupContainer) != i,
                        DeviceTargetContainer = metadataAttribute.DeviceTargetContainer
                    };
                })
                .Where(i => !i.Hidden)
                .Where(i => i.Platform == OutputMode.Any ||
                            i.Platform == settings.OutputManager.OutputMode)
                .Where(i => i.DeviceTargetContainer.AppliesToTarget(settings.OutputManager.DeviceTarget))
                .OrderBy(i => i.Name.GetDefaultLanguageString()).ToList();

            // With no profiles, a default profile is made that holds every non-group factory, with
            // auto-calibration at 100, which DataUpdate turns into a ratio of 1.0.
            if (settings.Profiles.Count == 0)
            {
                var profile = new ShakeItProfile
                {
                    Name = "Default profile",
                    GameCode = null,
                    AutoCalibrationRatio = 100,
                    Settings = settings
                };
                foreach (var i in settings.EffectFactories.Where(i => !i.IsGroup))
                {
                    profile.AddEffect(i, false);
                }

                settings.Profiles.Add(profile);
            }

            // The subclass hook runs before the output mode and the game capabilities are applied.
            SettingsLoaded(this.Settings as SettingsType);
            settings.SetOutputMode();
            settings.SetGameCapabilities(PluginManager.Instance.GameManager.GetFeedbackCapabilities(false), PluginManager.Instance.GameName);
        }

        protected virtual void SettingsLoaded(ShakeItSettings<T> settings)
        {
        }

        private string SettingsFileNameOld()
        {
            return this.SettingsPrefix + "Settings.json";
        }
        private string SettingsFileName()
        {
            return this.SettingsPrefix + "SettingsV2.json";
        }
        public void SaveSettings()
        {
            // Always writes the V2 file name, so the older file name is only ever read, as a
            // fallback. Calibration data is saved and then unloaded.
            this.settings.ToJsonFileWithVersionning(this.PluginManager.GetCommonStoragePath(this.SettingsFileName()));
            calibrationSettingsManager.Save();
            calibrationSettingsManager.Unload();
        }

        public void FinalizePlugin()
        {
        }

        /// <summary>
        /// Lazy iterator: settings-level actions come first, then actions from enabled containers
        /// of the current profile, in order.
        /// </summary>
        public System.Collections.Generic.IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            foreach (var i in settings.GetDynamicButtonActions())
            {
                yield return i;
            }
            var profile = settings?.CurrentProfile;
            if (profile != null)
            {
                foreach (var i in TraverseDynamicActions(profile, true))
                {
                    yield return i;
                }
            }
        }

        /// <summary>
        /// Depth-first walk. A disabled container skips its whole subtree. A container that is both
        /// an action source and a group yields its own actions before those of its children.
        /// </summary>
        private System.Collections.Generic.IEnumerable<DynamicButtonAction> TraverseDynamicActions(IContainerGroup group, bool parentEnabled)
        {
            var containers = group.EffectsContainers;
            for (int i = 0; i < containers.Count; i++)
            {
                var container = containers[i];
                var isEnabled = parentEnabled && container.IsEnabled;
                if (isEnabled)
                {
                    if (container is IDynamicActionContainer actionContainer)
                    {
                        foreach (var action in actionContainer.GetDynamicActions())
                        {
                            yield return action;
                        }
                    }

                    if (container is IContainerGroup containerGroup)
                    {
                        foreach (var action in TraverseDynamicActions(containerGroup, isEnabled))
                        {
                            yield return action;
                        }
                    }
                }
            }
        }
    }
}
