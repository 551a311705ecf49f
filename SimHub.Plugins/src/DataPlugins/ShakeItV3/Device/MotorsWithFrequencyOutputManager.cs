/*
 * Base for device output managers in motors-with-frequency mode, where most IDeviceOutputManager
 * members are fixed values or empty methods. Assigning Settings, directly or through Init, moves
 * the CurrentProfileChanged subscription from the old settings object to the new one. Subclasses
 * learn of profile switches by overriding OnCurrentProfileChanged. On each EffectUpdate, an audio
 * renderer is resolved and cached per effect, and the effect outputs go with their renderers to
 * the subclass's UpdateOutput.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using Newtonsoft.Json;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using TaltaZa.Extensions;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio.Renderers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;


namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device
{
    public abstract class MotorsWithFrequencyOutputManager : IDeviceOutputManager
    {

        private ShakeItSettings _settings;

        private bool _fromProfile = false;


        protected void RaisePropertyChanged(object source, string propertyName)
        {
            PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(propertyName));
        }

        public virtual Control ShakeItProfileTopControl => null;
        /// <summary>
        /// Keys are held weakly, so a cached renderer lasts only as long as its effect object and
        /// needs no explicit removal when effects go away.
        /// </summary>
        readonly ConditionalWeakTable<EffectBase, IAudioRenderer> renderersStorage = new ConditionalWeakTable<EffectBase, IAudioRenderer>();

        public MotorsWithFrequencyOutputManager() { 
        }


        [JsonIgnore]
        public bool HasGlobalOutputSettings => false;

        [JsonIgnore]
        public bool AllowPropertiesExport => false;
        [JsonIgnore]
        public bool AllowCustomEffectMap => false;

        public virtual void Stop() { }

        [JsonIgnore]
        public bool IsConnected => true;

        public IEnumerable<ChannelSettingsBase> ChannelsSettingsEx { get; }

        [JsonIgnore]
        public ShakeItSettings Settings
        {
            get => _settings; set
            {
                // Skipping an identical assignment keeps the profile handler from being attached
                // twice to the same settings object.
                if (Equals(_settings, value))
                {
                    return;
                }

                // The old and new values are captured around the assignment, so the handler is
                // detached from the previous settings before it is attached to the new ones.
                var oldsettings = Settings;
                _settings = value;
                var newsettings = Settings;

                OnSettingsChanged(oldsettings, newsettings);

                RaisePropertyChanged(this, nameof(Settings));
            }
        }

        /// <summary>
        /// Either argument may be null, and a null side is skipped, so setting Settings to null
        /// only unsubscribes.
        /// </summary>
        void OnSettingsChanged(ShakeItSettings oldsettings, ShakeItSettings newsettings)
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
        /// Empty by default; subclasses override it to react when the current profile of the
        /// attached settings changes.
        /// </summary>
        protected virtual void OnCurrentProfileChanged()
        {
        }

        public OutputMode OutputMode => OutputMode.MotorsWithFrequency;

        public bool FromProfile
        {
            get => _fromProfile;
            set
            {
                // PropertyChanged fires only on an actual change of value.
                if (_fromProfile == value)
                {
                    return;
                }


                _fromProfile = value;


                RaisePropertyChanged(this, nameof(FromProfile));
            }
        }

        public bool CanRestartInterfaces => false;

        public bool CanSuspendInterfaces => false;

        public void EffectsContainersListChanged(ShakeItProfile profile)
        {
        }



        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Builds a renderer list parallel to effectOutputs, so the renderer at index i belongs to
        /// the i-th effect output, and UpdateOutput receives both. The method always returns 1.
        /// </summary>
        public int EffectUpdate(bool gameinrace, double globalGain, IEnumerable<EffectOutput> effectOutputs)
        {
            var renderers = new List<IAudioRenderer>();
            foreach (var effectOutput in effectOutputs)
            {
                // The factory asks the container's output, taken as an AudioOutputBase, for a
                // renderer bound to this effect and container, and the result is kept per effect
                // in renderersStorage.
                renderers.Add(renderersStorage.GetOrAdd(effectOutput.Effect, () => (effectOutput.Container.Output as AudioOutputBase).GetRenderer(effectOutput.Effect, effectOutput.Container)));
            }

            UpdateOutput(gameinrace, globalGain, effectOutputs, renderers);
            return 1;
        }

        protected abstract void UpdateOutput(bool gameinrace, double globalGain, IEnumerable<EffectOutput> effectOutputs, List<IAudioRenderer> renderers);

        public virtual void End() { }

        public void Forget(ChannelSettingsBase s) { }

        public void ForgetAllDisconnected() { }

        /// <summary>
        /// This goes through the Settings setter, so the profile-change subscription is set up
        /// here.
        /// </summary>
        public void Init(ShakeItSettings settings)
        {
            Settings = settings;
        }

        public void RequireInterfaceRestart() { }

        public void SetGameState(bool running) { }

        public void Transfer(ChannelSettingsBase sourceDevice, ChannelSettingsBase targetDevice) { }
    }
}
