/*
 * Builds three button actions that raise gain, lower gain and toggle mute. Each acts on the
 * Settings assigned after construction and reports the result through one plugin message created
 * in the constructor. Settings must be set before any action fires, since every handler
 * dereferences it.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings
{
    public class ShakeItDeviceControlsSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public DynamicButtonAction IncrementGain { get; }
        public DynamicButtonAction DecrementGain { get; }
        public DynamicButtonAction ToggleMute { get; }

        private ShakeItSettings _settings;
        [JsonIgnore]
        public ShakeItSettings Settings
        {
            get => _settings;
            internal set
            {
                if (Equals(_settings, value))
                {
                    return;
                }
                _settings = value;
            }
        }

        public ShakeItDeviceControlsSettings()
        {
            // One message instance is shared by all three actions, so gain and mute reports go to
            // the same "Haptic gain" message.
            PluginMessage message = PluginManager.Instance.CreatePluginMessage("Haptic gain");
            IncrementGain = new DynamicButtonAction(nameof(IncrementGain), (p, s) =>
            {
                // Without a current profile the button does nothing, and it does not unmute
                // either.
                if (Settings.CurrentProfile != null)
                {
                    Settings.IsMuted = false;
                    // The new gain is clamped to 0..100 and then rounded. For example, gain 97
                    // with step 5 gives 102, clamped to 100; lowering gain 3 by 5 gives -2,
                    // clamped to 0.
                    Settings.CurrentProfile.EffectiveGlobalGain = Math.Round((Settings.CurrentProfile.EffectiveGlobalGain + Settings.GainChangeStep).Clamp(0, 100));
                    // Passes the rounded percentage as text and as a number, together with the
                    // bounds 0 and 100.
                    message.Trigger(Math.Round(Settings.CurrentProfile.EffectiveGlobalGain, 0) + "%", Math.Round(Settings.CurrentProfile.EffectiveGlobalGain, 0), 0, 100);
                }
            });

            DecrementGain = new DynamicButtonAction(nameof(DecrementGain), (p, s) =>
            {
                if (Settings.CurrentProfile != null)
                {
                    Settings.IsMuted = false;
                    Settings.CurrentProfile.EffectiveGlobalGain = Math.Round((Settings.CurrentProfile.EffectiveGlobalGain - Settings.GainChangeStep).Clamp(0, 100));
                    message.Trigger(Math.Round(Settings.CurrentProfile.EffectiveGlobalGain, 0) + "%", Math.Round(Settings.CurrentProfile.EffectiveGlobalGain, 0), 0, 100);
                }
            });

            // Reports "Muted" when muted; otherwise it reports the current gain, and nothing at
            // all if there is no profile.
            var sendMuteMessage = new System.Action(() =>
            {
                if (Settings.IsMuted)
                {
                    message.Trigger("Muted");
                }
                else if (Settings.CurrentProfile != null)
                {
                    message.Trigger(Math.Round(Settings.CurrentProfile.EffectiveGlobalGain, 0) + "%", Math.Round(Settings.CurrentProfile.EffectiveGlobalGain, 0), 0, 100);
                }
            });

            // The first three delegates mute, unmute and toggle respectively, and each then
            // reports the resulting state.
            ToggleMute = new DynamicButtonAction(nameof(ToggleMute), (a,b) => 
            { 
                Settings.IsMuted = true;
                sendMuteMessage();
            }, (a, b) => 
            { 
                Settings.IsMuted = false;
                sendMuteMessage(); 
            }, (a, b) =>
            {
                Settings.IsMuted = !Settings.IsMuted;
                sendMuteMessage();
            }, null, null, false, PressType.ShortAndLongPress, false);
        }

        public IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            // The actions are yielded in a fixed order: increment, decrement, mute.
            yield return IncrementGain;
            yield return DecrementGain;
            yield return ToggleMute;
        }
    }
}
