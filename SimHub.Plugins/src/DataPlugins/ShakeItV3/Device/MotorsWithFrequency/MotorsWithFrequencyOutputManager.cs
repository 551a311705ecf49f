/*
 * Turns each frame's audio renderers into drive values for a motors device. UpdateOutput updates
 * each tone renderer, then makes one tone for every channel that the renderer's effect placement
 * has enabled, taking channels in the order ShakeItChannelsInfoProvider yields them. Silent tones
 * are dropped, and preemptive tones mute the rest. The tones on each channel are then merged into
 * one gain and frequency, which go back to the provider. The class also builds per-container
 * settings controls, and the settings and title controls share one cached model.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency.UI;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio.Renderers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using GameReaderCommon.Enums;
using TaltaZa.Extensions;
using System.Windows;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency
{
    internal partial class MotorsWithFrequencyOutputManager : MotorsWithFrequencyOutputManagerBase
    {
        /// <summary>
        /// Gives each tone renderer a RendererId that lasts across frames, so ToneSourceId stays
        /// the same; the weak table does not keep a renderer alive once nothing else references it.
        /// </summary>
        private ConditionalWeakTable<IToneRenderer, RendererId> rendererIds = new ConditionalWeakTable<IToneRenderer, RendererId>();

        /// <summary>
        /// One channels model per container, so the settings control and its title control bind to
        /// the same instance.
        /// </summary>
        private Dictionary<EffectsContainerBase, MotorsWithFrequencyOutputManagerEffectsChannelsModel> Models = new Dictionary<EffectsContainerBase, MotorsWithFrequencyOutputManagerEffectsChannelsModel>();

        protected override void UpdateOutput(bool gameinrace, double globalGain, IList<EffectOutput> effectOutputs, List<IAudioRenderer> renderers)
        {
            var tones = new List<GenericTone>();
            var now = DateTime.UtcNow;

            for (int i = 0; i < renderers.Count; i++)
            {
                var renderer = renderers[i];
                var activationSettings = renderer.Container.SettingsStore.GetSettings<DeviceChannelActivationSettings>();
                var toneRenderer = renderer as IToneRenderer;
                if (toneRenderer != null)
                {
                    var rendererId = rendererIds.GetOrAdd(toneRenderer, () => new RendererId());
                    renderer.Update(now);
                    // Counts channels in the order GetChannels yields them. Activations are keyed
                    // by this index, so the order must match the one BuildOrUpdateModel uses for
                    // the UI.
                    int channelIndex = 0;
                    var placementActivation = activationSettings.Get(renderer.Effect.Placement);
                    foreach (ChannelInformation channel in ShakeItChannelsInfoProvider.GetChannels(this))
                    {
                        if (placementActivation.Get(channelIndex, renderer.Effect.Placement, this).IsEnabled)
                        {
                            // Gain multiplies the global gain and the container gain, both read as
                            // percentages, with the renderer's own gain. For example, global 80,
                            // renderer 0.5 and container 50 give 0.8 × 0.5 × 0.5 = 0.2.
                            tones.Add(new GenericTone
                            {
                                ToneSourceId = rendererId.Id,
                                Frequency = toneRenderer.GetCurrentFrequency(),
                                Gain = globalGain / 100d * toneRenderer.GetCurrentGain() * (float)toneRenderer.Container.GetEffectiveGain() / 100d,
                                IsPrehemptive = toneRenderer.IsPreemptive,
                                TargetChannel = channelIndex
                            });
                        }
                        channelIndex++;
                    }
                }
            }

            // Discarding runs before the preemptive check, so a preemptive tone with no gain does
            // not silence the others.
            tones.RemoveAll(ShouldDiscardTone);

            // Preemptive tones take over all the others
            if (tones.Any(t => t.IsPrehemptive))
            {
                tones.RemoveAll(t => !t.IsPrehemptive);
            }

            var channelValues = new Dictionary<int, ChannelValue>();
            // A channel with no remaining tone gets no entry in channelValues.
            foreach (var group in tones.GroupBy(t => t.TargetChannel))
            {
                // Gain is the loudest tone, not a sum, and frequency is the mean weighted by
                // squared gain. Tones of 0.5 at 40 Hz and 1.0 at 60 Hz give energy 1.25, frequency
                // (10 + 60) / 1.25 = 56 Hz and gain 1.0. totalEnergy is above zero because zero
                // and NaN gains were removed earlier.
                double maxGain = group.Max(t => t.Gain);
                double totalEnergy = group.Sum(t => Math.Pow(t.Gain, 2d));
                double frequency = group.Sum(t => Math.Pow(t.Gain, 2d) * t.Frequency) / totalEnergy;
                channelValues[group.Key] = new ChannelValue { Frequency = frequency, Gain = maxGain };
            }

            ShakeItChannelsInfoProvider.UpdateOutput(channelValues);
        }

        /// <summary>
        /// A tone with no gain (or a NaN gain) gives nothing to the channel and would leave its
        /// frequency mix with no energy to weigh by.
        /// </summary>
        private static bool ShouldDiscardTone(GenericTone tone) => !(tone.Gain > 0);

        public override Control GetEmbeddedSettingsControlFor(EffectsContainerBase effectsContainerBase)
        {
            // Groups get no channel mapping control and return null.
            if (effectsContainerBase.IsGroup)
            {
                return null;
            }

            var model = Models.GetOrAdd(effectsContainerBase, () => new MotorsWithFrequencyOutputManagerEffectsChannelsModel(effectsContainerBase, this), true);
            return new MotorsEffectsToChannelsUI { Model = model, EffectsContainerBase = effectsContainerBase };
        }

        public override Control GetEmbeddedSettingsTitleControlFor(EffectsContainerBase effectsContainerBase)
        {
            if (effectsContainerBase.IsGroup)
            {
                return null;
            }

            var model = Models.GetOrAdd(effectsContainerBase, () => new MotorsWithFrequencyOutputManagerEffectsChannelsModel(effectsContainerBase, this), true);
            return new MotorsEffectsToChannelsTitleUI { Model = model };
        }
    }
}
