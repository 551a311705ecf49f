/*
 * Provides the shared base for haptic motor output managers. Most device-facing queries
 * (connection state, settings controls, default-settings key, stop) are forwarded to an attached
 * channels info provider. Default effect settings are read from and written to JSON files under
 * ShakeIt folders keyed by that provider's key. Init attaches a settings object, and the Settings
 * setter subscribes to its profile-change event so subclasses can react in
 * OnCurrentProfileChanged. The frequency subclass resolves one audio renderer per effect output,
 * cached per effect, and hands the index-aligned list to UpdateOutput. A generic settings class
 * creates the manager, attaches a new provider, then gives that provider the settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.Devices;
using TaltaZa;
using FrequencyRange = SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.FrequencyRange;
using System.IO;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;
using TaltaZa.Extensions;
using System.Runtime.CompilerServices;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio.Renderers;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device
{

    public abstract class MotorsOutputManagerBase : IDeviceOutputManager
    {

        public abstract OutputMode OutputMode { get; }

        [JsonIgnore]
        public bool CanReorderList => false;

        /// <summary>
        /// The container argument is ignored. A provider must be attached, because unlike the other
        /// forwarding members this one calls it without a null check.
        /// </summary>
        public virtual FrequencyRange HardwareFrequencyRange(EffectsContainerBase effectsContainerBase)  => ShakeItChannelsInfoProvider.HardwareFrequencyRange();

        public abstract int EffectUpdate(bool gameinrace, double globalGain, IList<EffectOutput> effectOutputs);
        
        [JsonIgnore]
        public virtual DeviceTarget DeviceTarget => DeviceTarget.Generic;

        public virtual IEnumerable<DeviceSettingControl> GetSettingsControls()
        {
            // With no provider there are no controls to offer, and an empty sequence lets callers
            // enumerate without a null check.
            if (ShakeItChannelsInfoProvider is null) { return Enumerable.Empty<DeviceSettingControl>(); }
            return ShakeItChannelsInfoProvider.GetSettingsControls();
        }

        [JsonIgnore]
        public virtual string DefaultSettingsKey => ShakeItChannelsInfoProvider?.DefaultSettingsKey;

        /// <summary>
        /// Saves the container's current settings as the user override for its type, at
        /// ShakeIt/EffectsDefaultsOverrides/&lt;key&gt;/&lt;ContainerType&gt;.json relative to the
        /// working directory. LoadDefaultPlatformSettings prefers this file over the shipped
        /// default. With no provider the key is null, and Path.Combine throws
        /// ArgumentNullException.
        /// </summary>
        public virtual void SaveDefaultOverride(EffectsContainerBase effectsContainerBase)
        {

            string dir = Path.Combine("ShakeIt",
                "EffectsDefaultsOverrides",
                DefaultSettingsKey);

            string file = Path.Combine(dir, effectsContainerBase.ContainerType + ".json");

            SaveEffectSettings(effectsContainerBase, file);
        }

        public virtual void LoadDefaultPlatformSettings(
            EffectsContainerBase effectsContainerBase,
            ShakeItProfile shakeItProfile)
        {
            // The override file wins over the default file, and group containers skip both. For
            // example, when both files exist for a type, only the override is applied. The
            // provider's own LoadDefaultPlatformSettings runs afterwards in every case where a key
            // exists, even when neither file is found.
            if (DefaultSettingsKey != null)
            {
                string dir = Path.Combine("ShakeIt",
                "EffectsDefaults",
                DefaultSettingsKey);

                string file = Path.Combine(dir, effectsContainerBase.ContainerType + ".json");

                string dirOvr = Path.Combine("ShakeIt",
                    "EffectsDefaultsOverrides",
                    DefaultSettingsKey);

                string fileOvr = Path.Combine(dirOvr, effectsContainerBase.ContainerType + ".json");

                // Ensures the defaults folder exists before the file checks; this method writes no
                // file itself.
                Directory.CreateDirectory(dir);
                if (File.Exists(fileOvr) && !effectsContainerBase.IsGroup)
                {
                    JToken.Parse(File.ReadAllText(fileOvr)).Populate(effectsContainerBase);
                }
                else if (File.Exists(file) && !effectsContainerBase.IsGroup)
                {
                    JToken.Parse(File.ReadAllText(file)).Populate(effectsContainerBase);
                }
                ShakeItChannelsInfoProvider?.LoadDefaultPlatformSettings(
                    effectsContainerBase,
                    shakeItProfile);
            }

        }

        /// <summary>
        /// Serializes the container to a JObject, drops the instance-specific ContainerId and
        /// Description so they are not stored, and adds a Version field (1 unless a caller passes
        /// another value) before writing the file.
        /// </summary>
        private static void SaveEffectSettings(EffectsContainerBase effectsContainerBase,
            string effectFilePath,
            int version = 1)
        {
            JObject jObject = JToken.FromObject(effectsContainerBase) as JObject;
            jObject.Remove("ContainerId");
            jObject.Remove(nameof(effectsContainerBase.Description));
            jObject.Add("Version", version);
            jObject.ToJsonFile(effectFilePath, false);
        }

        public virtual Control GetEmbeddedSettingsControlFor(EffectsContainerBase effectsContainerBase)
        {
            return null;
        }

        public virtual Control GetEmbeddedSettingsTitleControlFor(EffectsContainerBase effectsContainerBase)
        {
            return null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The source is passed through as the event sender, so callers choose which object appears
        /// to raise the change.
        /// </summary>
        protected void RaisePropertyChanged(
            object source,
            string propertyName)
        {
            PropertyChanged?.Invoke(source, new
                        PropertyChangedEventArgs(propertyName));
        }

        [JsonIgnore]
        public virtual Control ShakeItProfileTopControl { get; }

        [JsonIgnore]
        public virtual Control OutputListLowControl
        {
            get
            {
                return null;
            }
        }


        [JsonIgnore]
        public bool HasGlobalOutputSettings => false;

        [JsonIgnore]
        public bool AllowPropertiesExport
        {
            get
            {
                return false;
            }
        }

        [JsonIgnore]
        public bool AllowCustomEffectMap
        {
            get
            {
                return false;
            }
        }

        public virtual void Stop()
        {
            ShakeItChannelsInfoProvider?.Stop();
        }

        [JsonIgnore]
        public virtual bool IsConnected => ShakeItChannelsInfoProvider?.IsConnected ?? false;

        public IEnumerable<ChannelSettingsBase> ChannelsSettingsEx => null;

        /// <summary>
        /// Kept out of JSON so serializing the manager does not embed the whole settings tree.
        /// </summary>
        [JsonIgnore]
        ShakeItSettings _settings;
        [JsonIgnore]
        public ShakeItSettings Settings
        {
            get => _settings;
            // Moves the profile-change subscription from the old settings object to the new one
            // before notifying, so only the current settings can trigger OnCurrentProfileChanged.
            // Assigning the same object again does nothing.
            set
            {
                if (Equals(_settings, value)) { return; }
                ShakeItSettings oldSetting = Settings;
                _settings = value;
                ShakeItSettings newSettings = Settings;
                OnSettingsChanged(oldSetting, newSettings);
                RaisePropertyChanged(this, nameof(Settings));
            }
        }
        /// <summary>
        /// Either argument may be null; on the first Init there is no old object to unsubscribe
        /// from. Unsubscribing keeps a replaced settings object from calling back into this
        /// manager.
        /// </summary>
        private void OnSettingsChanged(ShakeItSettings oldsettings, ShakeItSettings newsettings)
        {
            if (oldsettings != null)
            {
                oldsettings.CurrentProfileChanged -= Settings_CurrentProfileChanged;
            }
            if (newsettings != null)
            {
                newsettings.CurrentProfileChanged += Settings_CurrentProfileChanged;
            }
        }

        private void Settings_CurrentProfileChanged(object sender, EventArgs e)
        {
            OnCurrentProfileChanged();
        }

        /// <summary>
        /// Called each time the attached settings report a current-profile change. Subclasses
        /// override it; the base does nothing.
        /// </summary>
        protected virtual void OnCurrentProfileChanged()
        {
        
        }
        
        bool _fromProfile;
        public bool FromProfile
        {
            get => _fromProfile;
            set
            {
                if (_fromProfile == value) { return; }
                _fromProfile = value;
                RaisePropertyChanged(this, nameof(FromProfile));
            }
        }

        public virtual void End()
        {
        }
        public bool CanRestartInterfaces => false;

        public bool CanSuspendInterfaces => false;

        IShakeItChannelsInfoProvider _shakeItChannelsInfoProvider;

        [JsonIgnore]
        public IShakeItChannelsInfoProvider ShakeItChannelsInfoProvider
        {
            get => _shakeItChannelsInfoProvider;
            set
            {
                // DefaultSettingsKey and IsConnected are computed from the provider, so their
                // change notifications are raised along with the provider's own.
                if (object.Equals(_shakeItChannelsInfoProvider, value)) { return; }
                _shakeItChannelsInfoProvider = value;
                RaisePropertyChanged(this, nameof(DefaultSettingsKey));
                RaisePropertyChanged(this, nameof(IsConnected));
                RaisePropertyChanged(this, nameof(ShakeItChannelsInfoProvider));
            }
        }

        public void EffectsContainersListChanged(ShakeItProfile profile)
        {
            
        }

        /// <summary>
        /// Per-channel bookkeeping is not available for motor outputs: Forget,
        /// ForgetAllDisconnected and the two-argument Transfer all throw, while the dialog Transfer
        /// completes immediately.
        /// </summary>
        public void Forget(ChannelSettingsBase s)
        {
            throw new NotSupportedException();
        }

        public void ForgetAllDisconnected()
        {
            throw new NotSupportedException();
        }

        public void Init(ShakeItSettings settings)
        {
            // Goes through the Settings setter so the profile-change subscription is wired.
            Settings = settings;
        }

        public void RequireInterfaceRestart()
        {
            
        }

        public void SetGameState(bool running)
        {
            
        }

        public void Transfer(ChannelSettingsBase sourceDevice, ChannelSettingsBase targetDevice)
        {
            throw new NotSupportedException();
        }

        public Task Transfer(FrameworkElement dialogOwner, ChannelSettingsBase s)
        {
            return Task.CompletedTask;
        }
    }

    public abstract class MotorsWithFrequencyOutputManagerBase : MotorsOutputManagerBase
    {
        /// <summary>
        /// Effects are held weakly here, so a cached renderer does not keep a removed effect alive.
        /// </summary>
        private readonly ConditionalWeakTable<EffectBase, IAudioRenderer> renderersStorage = new ConditionalWeakTable<EffectBase, IAudioRenderer>();

        /// <summary>
        /// One list is reused each frame: it is cleared and refilled so that index i matches
        /// effectOutputs[i].
        /// </summary>
        private List<IAudioRenderer> renderers = new List<IAudioRenderer>();
        [JsonIgnore]
        public override OutputMode OutputMode => OutputMode.MotorsWithFrequency;

       
       
        protected MotorsWithFrequencyOutputManagerBase()
        {
        }

        /// <summary>
        /// Builds the renderer list in the same order as the outputs, asking the container's audio
        /// output for a renderer only when the effect has none cached; for example, outputs [A, B]
        /// give [rA, rB]. The container's Output must be an AudioOutputBase, or the cast yields
        /// null when a renderer is first created. Always returns 1.
        /// </summary>
        public override int EffectUpdate(bool gameinrace, double globalGain, IList<EffectOutput> effectOutputs)
        {
            renderers.Clear();
            for (int i = 0; i < effectOutputs.Count; i++)
            {
                EffectOutput effectOutput = effectOutputs[i];

                renderers.Add(renderersStorage.GetOrAdd(
                    effectOutput.Effect, 
                    () => (effectOutput.Container.Output as AudioOutputBase)
                    .GetRenderer(effectOutput.Effect, effectOutput.Container)));

            }

            UpdateOutput(gameinrace, globalGain, effectOutputs, renderers);
            return 1;
        }
        /// <summary>
        /// The renderer list is the shared field, so it stays valid only until the next
        /// EffectUpdate call clears it.
        /// </summary>
        protected abstract void UpdateOutput(bool gameinrace, double globalGain, IList<EffectOutput> effectOutputs, List<IAudioRenderer> renderers);
    }
    

    public class RendererId
    {
        /// <summary>
        /// Each instance gets its own random Guid when it is constructed.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();   
    }
    public class ShakeitSettingsMotorsWithFrequencyOutputManagerBase<T, U> : ShakeItDeviceSettings<T> where T : MotorsWithFrequencyOutputManagerBase, IOutputManager, new() where U : IShakeItChannelsInfoProvider, new()
    {
        /// <summary>
        /// The provider is attached before the manager is assigned to OutputManager and only then
        /// receives the settings, so the assigned manager already has its provider.
        /// </summary>
        protected override void CreateOutputManager(ShakeItSettings<T> shakeItSettings)
        {
            T outputManager = new T();
            outputManager.ShakeItChannelsInfoProvider = new U();
            OutputManager = outputManager;
            outputManager.ShakeItChannelsInfoProvider.SetSettings(shakeItSettings);
        }
    }
}
