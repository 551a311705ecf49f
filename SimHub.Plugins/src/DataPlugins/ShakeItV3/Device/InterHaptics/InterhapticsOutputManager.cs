/*
 * Sends ShakeIt output to the Interhaptics service. Each UpdateOutput call sorts the tone
 * renderers into pulses or plain tones and adds background tones for strong pulses. It opens the
 * remote proxy if it is missing, then sends one UpdateCommand with the current profile's pulse and
 * vibration gains. A weak table gives each renderer a stable source id for as long as it lives. If
 * a send fails the proxy is closed, which makes IsConnected false, and the next update opens it
 * again. Stop and End also close it.
 */
using LanleLio;
using global::InterHaptics.Contracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SimHub.BitmapDisplay.Core;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency.UI;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio.Renderers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.InterHaptics
{
    public class InterhapticsOutputManager : MotorsWithFrequencyOutputManagerBase
    {
        /// <summary>
        /// Null whenever no proxy is open, and IsConnected is derived from this.
        /// </summary>
        private RemoteClassProxy<global::InterHaptics.Implementation.InterHapticsServer, global::InterHaptics.Contracts.IInterhapticsService, PipeClient<global::InterHaptics.Implementation.InterhapticsService>> _Interface;
        /// <summary>
        /// Time of the last update in which any effect had output above zero or the game was in a
        /// race.
        /// </summary>
        private DateTime idleSince;

        public override Control GetEmbeddedSettingsControlFor(EffectsContainerBase effectsContainerBase)
        {
            // Every effects container gets the default settings UI, bound to that container.
            return new DefaultSettingsManagerUI() { EffectsContainerBase = effectsContainerBase };
        }

        [JsonIgnore]
        public override DeviceTarget DeviceTarget => DeviceTarget.Interhaptics;

        [JsonIgnore]
        public override string DefaultSettingsKey => "RazerSensaHD";



        public override FrequencyRange HardwareFrequencyRange(EffectsContainerBase effectsContainerBase)
        {
            // The range is 30 to 300 Hz, whatever container is passed in.
            return new FrequencyRange(30, 300, true);
        }

        public override IEnumerable<Plugins.Devices.DeviceSettingControl> GetSettingsControls()
        {
            // A single settings control, ordered 1 and titled Balance settings, with this manager
            // bound to it.
            yield return new Plugins.Devices.DeviceSettingControl( new InterHapticsAreaSettings() { OutputManager = this }, 1, "Balance settings",  Plugins.Devices.DeviceSettingControlKind.None, false);
        }

        /// <summary>
        /// This only tells whether a proxy object exists, not whether the service has answered.
        /// </summary>
        public override bool IsConnected => Interface != null;



        private RemoteClassProxy<global::InterHaptics.Implementation.InterHapticsServer, global::InterHaptics.Contracts.IInterhapticsService, PipeClient<global::InterHaptics.Implementation.InterhapticsService>> Interface
        {
            get
            {
                return _Interface;
            }
            set
            {
                if (Equals(_Interface, value))
                {
                    return;
                }

                _Interface = value;
                // IsConnected is computed from Interface, so its change is raised here too.
                RaisePropertyChanged(this, nameof(IsConnected));
                RaisePropertyChanged(this, nameof(Interface));
            }
        }

        public Control GetSettingsControlFor(EffectsContainerBase effectsContainerBase)
        {
            return null;
        }

        protected override void OnCurrentProfileChanged()
        {
            // The gains are looked up from the current profile on each read, so bindings must be
            // told to fetch them again after a profile switch.
            RaisePropertyChanged(this, nameof(InterhapticsGains));
        }

        [JsonIgnore]
        public InterHapticsGains InterhapticsGains => Settings.CurrentProfile.SettingsStore.GetSettings<InterHapticsGains>();

        [JsonIgnore]
        public override Control ShakeItProfileTopControl => null;

        [JsonIgnore]
        public override Control OutputListLowControl => null;

        /// <summary>
        /// Keyed by renderer instance without keeping it alive. Each renderer keeps the same
        /// RendererId while it exists, and the entry goes away once the renderer is collected.
        /// </summary>
        ConditionalWeakTable<IToneRenderer, RendererId> rendererIds = new ConditionalWeakTable<IToneRenderer, RendererId>();

        private void CloseInterface()
        {
            try
            {
                // Exceptions from Close are swallowed, so Dispose and clearing the field still run
                // when the pipe is already broken.
                Interface?.Service?.Close();
            }
            catch (Exception)
            {
            }
            Interface?.Dispose();
            // Clearing the field raises IsConnected, and it lets the next update build a new
            // proxy.
            Interface = null;
        }

        public override void End()
        {
            CloseInterface();
        }

        public override void Stop()
        {
            CloseInterface();
        }

        protected override void UpdateOutput(bool gameinrace, double globalGain, IList<EffectOutput> effectOutputs, List<IAudioRenderer> renderers)
        {
            // Read once, so the whole update uses one profile's gains even if the profile changes
            // part-way through.
            var InterhapticsGains = this.InterhapticsGains;


            // The non-short-circuit | evaluates both sides, so the effect scan runs every time.
            if (effectOutputs.Any(i => i.Effect.LastOutput > 0) | gameinrace)
            {
                idleSince = DateTime.UtcNow;
            }

            var toners = new List<global::InterHaptics.Contracts.Tone>();
            List<Pulse> pulses = new List<Pulse>();

            var now = DateTime.UtcNow;
            for (int i = 0; i < renderers.Count; i++)
            {
                var renderer = renderers[i];
                if (renderer is IToneRenderer tr)
                {
                    bool convertToPulses = InterhapticsGains.ConvertPulsesToTranscients;
                    if (tr.Effect is EffectAggregator ea)
                    {
                        // & binds tighter than |, so this means (HasPulses and convert) or
                        // HasForcedPulses. Forced pulses therefore go out as pulses even when
                        // conversion is off. With HasPulses true, conversion off and no forced
                        // pulses, the code falls through to the checks below.
                        if (ea.HasPulses & convertToPulses | ea.HasForcedPulses)
                        {
                            //Shaker and Pulses effect

                            var id = rendererIds.GetOrAdd(tr, () => new RendererId());

                            // The renderer is updated before anything is read, including updates
                            // where no pulse is produced.
                            renderer.Update(now);

                            if (ea.GetPulses() > 0)
                            {
                                pulses.Add(new global::InterHaptics.Contracts.Pulse()
                                {
                                    ToneSourceId = id.Id,
                                    Gain = ea.GetPulsesGain() * (globalGain / 100) * tr.GetCurrentGain() * (float)tr.Container.GetEffectiveGain() / 100.0,
                                    Placement = tr.Effect.Placement,
                                    Frequency = ea.GetPulsesFrequency(),
                                    BackgroundFrequency = ea.GetPulsesBackgroundFrequency(),
                                    BackgroundGain = ea.GetPulsesBackgroundGain(),
                                    PulseSyncKey = ea.GetPulseSyncKey()
                                });
                            }
                            // Skips the checks below so an aggregator handled here is not also
                            // sent as a tone.
                            continue;
                        }

                    }
                    // Reached by non-aggregator effects and by aggregators not sent as pulses.
                    // Plain pulse effects count only while conversion is on, but forced ones
                    // always count.
                    if ((tr.Effect is IPulseEffect && convertToPulses) || tr.Effect is IForcedPulseEffect)
                    {
                        var Effect = tr.Effect as IPulseEffect;
                        var id = rendererIds.GetOrAdd(tr, () => new RendererId());

                        renderer.Update(now);



                        // A pulse is queued only while the effect reports pulses. The renderer has
                        // still been updated either way.
                        if (Effect.GetPulses() > 0)
                        {
                            pulses.Add(new global::InterHaptics.Contracts.Pulse()
                            {
                                ToneSourceId = id.Id,
                                Gain = Effect.GetPulsesGain() * (globalGain / 100) * tr.GetCurrentGain() * (float)tr.Container.GetEffectiveGain() / 100.0,
                                Placement = tr.Effect.Placement,
                                Frequency = Effect.GetPulsesFrequency(),
                                BackgroundFrequency = Effect.GetPulsesBackgroundFrequency(),
                                BackgroundGain = Effect.GetPulsesBackgroundGain(),
                                PulseSyncKey = Effect.GetPulseSyncKey()
                            });
                        }
                    }
                    else
                    {
                        // The tone path: every remaining renderer adds one tone per update,
                        // whatever its gain.
                        var id = rendererIds.GetOrAdd(tr, () => new RendererId());
                        renderer.Update(now);
                        toners.Add(new global::InterHaptics.Contracts.Tone
                        {
                            ToneSourceId = id.Id,
                            Frequency = tr.GetCurrentFrequency(),
                            Gain = globalGain / 100 * tr.GetCurrentGain() * (float)tr.Container.GetEffectiveGain() / 100.0,
                            IsPrehemptive = tr.IsPreemptive,
                            Placement = tr.Effect.Placement
                        });
                    }
                }
            }

            if (Interface == null)
            {
                // The proxy is created lazily and Init runs once per new proxy, before its first
                // Update. After CloseInterface, the next call repeats this.
                Interface = new RemoteClassProxy<global::InterHaptics.Implementation.InterHapticsServer, global::InterHaptics.Contracts.IInterhapticsService, PipeClient<global::InterHaptics.Implementation.InterhapticsService>>(true, true);
                Interface.Service.Init();
            }

            toners.RemoveAll(i=>i.IsPrehemptive);

            foreach (var item in pulses)
            {
                // A pulse also adds a steady tone only when its background frequency is positive
                // and its background gain is above 0.1. For example, a background gain of 0.05
                // adds nothing. The tone reuses the pulse's source id and placement.
                if (item.BackgroundFrequency > 0 && item.BackgroundGain > 0.1)
                {
                    toners.Add(new global::InterHaptics.Contracts.Tone { ToneSourceId = item.ToneSourceId, Frequency = item.BackgroundFrequency, Gain = item.BackgroundGain, Placement = item.Placement });
                }
            }

            if (toners.Any(i => i.IsPrehemptive))
            {
                toners.RemoveAll(i => !i.IsPrehemptive);
            }

            try
            {
                // A command is sent on every call, even with empty lists, so tones that were not
                // listed are no longer in the latest command.
                Interface.Service.Update(new UpdateCommand
                {
                    Tones = toners,
                    Pulses = pulses,
                    PulsesGains = InterhapticsGains.PulsesGains,
                    VibrationsGains = InterhapticsGains.VibrationsGains
                });

            }
            catch (Exception)
            {
                // Any failure drops the proxy, so the next update reconnects and calls Init again.
                CloseInterface();
            }
        }
    }
}
