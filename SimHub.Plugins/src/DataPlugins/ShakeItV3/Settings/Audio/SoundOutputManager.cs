using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.UI;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio
{
    /// <summary>
    /// Output manager of the bass shakers plugin: one AudioChannelSettings per sound card the user
    /// added (keyed by the card's id), each played through a suspendable FMOD output.
    /// </summary>
    public class SoundOutputManager : OutputManagerBase<AudioChannelSettings>, IOutputManager, INotifyPropertyChanged
    {
        private bool fromProfile;
        /// <summary>
        /// 30 seconds by default.
        /// </summary>
        private int suspendDelay = 30;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Builds new arguments on each raise, unlike the shared PropertyNames ones.
        /// </summary>
        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>
        /// The added sound cards by id.
        /// </summary>
        public Dictionary<string, AudioChannelSettings> ChannelsSettings { get; set; } = new Dictionary<string, AudioChannelSettings>();

        /// <summary>
        /// Seconds of silence out of a race after which a card is released.
        /// </summary>
        public int SuspendDelay
        {
            get => suspendDelay;
            set { if (suspendDelay == value) return; suspendDelay = value; OnPropertyChanged(nameof(SuspendDelay)); }
        }

        [JsonIgnore]
        public Control OutputListLowControl => new SoundOutputListLow { SoundOutputManager = this };

        [JsonIgnore]
        public Control ShakeItProfileTopControl => null;

        [JsonIgnore]
        public bool HasGlobalOutputSettings => true;

        [JsonIgnore]
        public bool AllowPropertiesExport => true;

        [JsonIgnore]
        public bool AllowCustomEffectMap => true;

        /// <summary>
        /// The live values of ChannelsSettings, not a copy.
        /// </summary>
        [JsonIgnore]
        public override IEnumerable<ChannelSettingsBase> ChannelsSettingsEx => ChannelsSettings.Values;

        public override bool CanShowOfflineDevices => true;

        [JsonIgnore]
        public OutputMode OutputMode => OutputMode.Shakers;

        [JsonIgnore]
        public DeviceTarget DeviceTarget => DeviceTarget.Generic;

        [JsonIgnore]
        public bool FromProfile
        {
            get => fromProfile;
            set { if (fromProfile == value) return; fromProfile = value; OnPropertyChanged(nameof(FromProfile)); }
        }

        [JsonIgnore]
        public bool CanRestartInterfaces => true;

        [JsonIgnore]
        public bool CanSuspendInterfaces => true;

        [JsonIgnore]
        public bool CanReorderList => false;

        private bool restartRequired;

        public void Init(ShakeItSettings settings)
        {
            // Base initialization comes first; each card's OutputId is then rewritten from its
            // key, and Settings is the one InitBase stored.
            InitBase(settings);
            foreach (var item in ChannelsSettings)
            {
                item.Value.OutputId = item.Key;
                item.Value.Settings = Settings;
            }
            // Runs last, once every id has been set from its key.
            RefreshAvailability();
        }

        /// <summary>
        /// Marks the added cards that are present now.
        /// </summary>
        public void RefreshAvailability()
        {
            // Ids compare ignoring case, so a card reported with different casing still counts as
            // present.
            var present = AudioOutput.GetAll().Select(o => o.Id).ToList();
            foreach (var item in ChannelsSettings.Values)
                item.Available = present.Contains(item.OutputId, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The delay is passed as a getter, so a later SuspendDelay change reaches outputs that
        /// already exist.
        /// </summary>
        public override IOutput AllocateOutput(AudioChannelSettings output) => new SuspendableFModOutput(output, () => SuspendDelay);

        public override bool RequireOutputsRebuild()
        {
            // Reading the flag clears it, so one request gives one rebuild.
            var res = restartRequired;
            restartRequired = false;
            return res;
        }

        public void RequireInterfaceRestart() => restartRequired = true;

        public void SetGameState(bool running)
        {
        }

        public override void Forget(ChannelSettingsBase s)
        {
            // Removes by OutputId; an unknown id leaves the dictionary unchanged.
            ChannelsSettings.Remove(s.OutputId);
            OnPropertyChanged(nameof(ChannelsSettingsEx));
        }

        public override void ForgetAllDisconnected()
        {
            // ToList is taken before removing, since a dictionary cannot change while it is being
            // enumerated.
            foreach (var item in ChannelsSettings.Values.Where(i => !i.Available).ToList())
                ChannelsSettings.Remove(item.OutputId);
            OnPropertyChanged(nameof(ChannelsSettingsEx));
        }

        /// <summary>
        /// Moves the settings of a card to another one; the other's settings come back to the first.
        /// </summary>
        public void Transfer(ChannelSettingsBase sourceDevice, ChannelSettingsBase targetDevice)
        {
            // Swaps through a copy: the target's settings are saved, the source's settings go to
            // the target, and the saved ones go to the source.
            var saved = new AudioChannelSettings();
            saved.CopyFrom(targetDevice);
            targetDevice.CopyFrom(sourceDevice);
            sourceDevice.CopyFrom(saved);
            // Outputs are rebuilt at the next RequireOutputsRebuild check.
            RequireInterfaceRestart();
        }

        public async Task Transfer(FrameworkElement dialogOwner, ChannelSettingsBase s)
        {
            var target = await PickOutput(dialogOwner);
            // A cancelled dialog, or the same card picked (ignoring case), does nothing.
            if (target == null || string.Equals(target.Id, s.OutputId, StringComparison.OrdinalIgnoreCase))
                return;
            // A target that is not known yet is added before the swap.
            Transfer(s, GetOrAdd(target));
        }

        /// <summary>
        /// Lets the user pick a sound card and adds it enabled (a card already added is enabled again).
        /// </summary>
        public async Task AddSoundCard(FrameworkElement dialogOwner)
        {
            var target = await PickOutput(dialogOwner);
            if (target != null)
                GetOrAdd(target).IsEnabled = true;
        }

        private async Task<AudioOutput> PickOutput(FrameworkElement dialogOwner)
        {
            var outputs = AudioOutput.GetAll();
            // Flags the cards already added so the dialog can list them as busy.
            foreach (var o in outputs)
                o.IsInUse = ChannelsSettings.ContainsKey(o.Id);
            var dialog = new AddSoundOutputDialog
            {
                Outputs = outputs,
                BusyOutputs = outputs.Where(o => o.IsInUse).ToList()
            };
            // Any result other than OK returns null.
            return await dialog.ShowDialogWindowAsync(dialogOwner) == System.Windows.Forms.DialogResult.OK ? dialog.SelectedOutput : null;
        }

        private AudioChannelSettings GetOrAdd(AudioOutput output)
        {
            // A missing card is added as available with the shared Settings; an existing card is
            // returned unchanged.
            if (!ChannelsSettings.TryGetValue(output.Id, out var res))
            {
                res = new AudioChannelSettings { OutputId = output.Id, Name = output.Name, IsAsio = output.IsAsio, Settings = Settings, Available = true };
                ChannelsSettings[output.Id] = res;
                // Notifies only when a card is added.
                OnPropertyChanged(nameof(ChannelsSettingsEx));
            }
            return res;
        }

        public Control GetEmbeddedSettingsControlFor(EffectsContainerBase effectsContainerBase) => null;

        public Control GetEmbeddedSettingsTitleControlFor(EffectsContainerBase effectsContainerBase) => null;

        public void LoadDefaultPlatformSettings(EffectsContainerBase effectsContainerBase, ShakeItProfile shakeItProfile)
        {
        }

        public FrequencyRange HardwareFrequencyRange(EffectsContainerBase effectsContainerBase) => null;

        public void SaveDefaultOverride(EffectsContainerBase effectsContainerBase)
        {
        }
    }
}
