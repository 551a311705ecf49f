/*
 * Contract for the object that drives a family of haptic outputs. It supplies WPF controls for the
 * output list, the profile header and each effects container, receives effect data through
 * EffectUpdate, and takes its settings through Init and the Settings property. The channel
 * settings it exposes use the same ChannelSettingsBase type that Forget and both Transfer
 * overloads accept. Flags marked JsonIgnore report the mode, the target and the capabilities a
 * user interface can check before offering restart, suspend or reorder actions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Newtonsoft.Json;

using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings
{
    public interface IOutputManager
    {
        Control OutputListLowControl { get; }

        Control ShakeItProfileTopControl { get; }


        /// <summary>
        /// Takes the race state, a single global gain and the list of effect outputs in one call,
        /// and returns an int.
        /// </summary>
        int EffectUpdate(bool gameinrace, double globalGain, IList<EffectOutput> effectOutputs);


        void Init(ShakeItSettings settings);


        bool HasGlobalOutputSettings { get; }

        bool AllowPropertiesExport { get; }

        bool AllowCustomEffectMap { get; }


        void End();

        /// <summary>
        /// Entries have the same ChannelSettingsBase type that Forget, Transfer and
        /// ForgetAllDisconnected work with.
        /// </summary>
        IEnumerable<ChannelSettingsBase> ChannelsSettingsEx { get; }

        ShakeItSettings Settings { get; set; }

        /// <summary>
        /// JsonIgnore tells Json.NET to skip this member, as it does for the other tagged members
        /// below.
        /// </summary>
        [JsonIgnore]
        OutputMode OutputMode { get; }

        [JsonIgnore]
        DeviceTarget DeviceTarget { get; }

        [JsonIgnore]
        bool FromProfile { get; set; }


        void SetGameState(bool running);

        void RequireInterfaceRestart();

        void EffectsContainersListChanged(ShakeItProfile profile);



        void Forget(ChannelSettingsBase s);

        /// <summary>
        /// Synchronous overload with both ends given; the Task overload below takes only the source
        /// and an element to own a dialog.
        /// </summary>
        void Transfer(ChannelSettingsBase sourceDevice, ChannelSettingsBase targetDevice);

        void ForgetAllDisconnected();

        Control GetEmbeddedSettingsControlFor(EffectsContainerBase effectsContainerBase);

        Control GetEmbeddedSettingsTitleControlFor(EffectsContainerBase effectsContainerBase);

        void LoadDefaultPlatformSettings(EffectsContainerBase effectsContainerBase, ShakeItProfile shakeItProfile);

        /// <summary>
        /// Returns the FrequencyRange for one effects container, so the range can differ from
        /// container to container.
        /// </summary>
        FrequencyRange HardwareFrequencyRange(EffectsContainerBase effectsContainerBase);

        void SaveDefaultOverride(EffectsContainerBase effectsContainerBase);

        Task Transfer(FrameworkElement dialogOwner, ChannelSettingsBase s);


        /// <summary>
        /// Capability flag paired with RequireInterfaceRestart above; the suspend and reorder flags
        /// follow the same pattern.
        /// </summary>
        [JsonIgnore]
        bool CanRestartInterfaces { get; }

        [JsonIgnore]
        bool CanSuspendInterfaces { get; }

        [JsonIgnore]
        bool CanReorderList { get; }
    }
}
