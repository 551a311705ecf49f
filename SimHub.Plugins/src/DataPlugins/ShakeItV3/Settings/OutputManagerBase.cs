/*
 * Routes effect outputs to device channels on each update. EffectUpdate keeps only the channels
 * that are enabled and available, and lets AllocateOutputs reconcile the ActiveOutputs dictionary,
 * keyed by OutputId, against those channels. It then pushes to each channel's open output the
 * effects whose map has an enabled entry. Subclasses supply the channel list and create the
 * outputs. Settings comes from InitBase, and End disposes every open output.
 */
using PropertyChanged;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System;
using Newtonsoft.Json;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings
{
    public abstract class OutputManagerBase<T> where T : ChannelSettingsBase
    {
        public abstract bool CanShowOfflineDevices { get; }
        public abstract void Forget(ChannelSettingsBase s);
        public abstract void ForgetAllDisconnected();
        public abstract IEnumerable<ChannelSettingsBase> ChannelsSettingsEx { get; }
        public abstract IOutput AllocateOutput(T output);

        public virtual bool ShowOfflineDevices { get; set; }
        [JsonIgnore]
        public virtual UserControl SecondarySettingsControl => null;
        public virtual string TypeName => this.GetType().Name;
        public virtual bool RequireOutputsRebuild()
        {
            return false;
        }
        [JsonIgnore]
        public virtual UserControl OutputSelectionTitleControl => null;

        [JsonIgnore]
        public ShakeItSettings Settings { get; set; }

        protected void InitBase(ShakeItSettings settings)
        {
            Settings = settings;
        }

        public int EffectUpdate(bool gameinrace, double globalGain, IList<EffectOutput> effectOutputs)
        {
            // Every enabled, available channel must be a T, otherwise Cast throws
            // InvalidCastException here.
            var channelsSettingsE = ChannelsSettingsEx.Where(i => i.IsEnabled && i.Available).Cast<T>().ToList();
            // Allocation runs before the push, but it opens at most one new output per call, so a
            // newly enabled channel may have no output for a few updates.
            var allocationResult = AllocateOutputs(channelsSettingsE);

            foreach (var item in channelsSettingsE)
            {
                var chan = new List<KeyValuePair<EffectOutput, EffectToChannelsMap>>();

                var count = effectOutputs.Count;
                for (var j = 0; j < count; j++)
                {
                    var currentEffect = effectOutputs[j];
                    EffectToChannelsMap map = null;

                    var container = currentEffect.Container;
                    map = item.GetMap(currentEffect, container);

                    if (map != null)
                    {
                        // Effects whose map exists but has no enabled entry are left out of the
                        // channel's list entirely.
                        if (map.MapsStore.Any(i=>i.Value.IsEnabled))
                        {
                            chan.Add(new KeyValuePair<EffectOutput, EffectToChannelsMap>(currentEffect, map));
                        }
                    }
                }

                var effectOutput = ActiveOutputs.GetValueOrDefault(item.OutputId, null);
                if (effectOutput != null)
                {
                    // Outputs that have recorded an error are skipped; AllocateOutputs disposes
                    // them once the error is more than 2000 ms old.
                    if (!effectOutput.LastErrorDate.HasValue)
                    {
                        effectOutput.UpdateOutput(gameinrace, globalGain, chan);
                    }
                }
            }

            // After a full rebuild with channels present, -1 is returned; for example, a rebuild
            // with 3 channels gives -1, while a rebuild with none gives ActiveOutputs.Count, which
            // is 0 after the clear.
            return allocationResult switch
            {
                OutputAllocationResult.Rebuilt when channelsSettingsE.Count > 0 => -1,
                _ => ActiveOutputs.Count
            };
        }

        protected enum OutputAllocationResult {
            Rebuilt,
            Normal
        }

        protected Dictionary<string, IOutput> ActiveOutputs = new Dictionary<string, IOutput>();

        protected virtual OutputAllocationResult AllocateOutputs(List<T> outputs)
        {
            // A full rebuild returns before anything is allocated, so the outputs are reopened one
            // per call on later updates.
            if (RequireOutputsRebuild())
            {
                CloseAllOutputs();
                return OutputAllocationResult.Rebuilt;
            }

            if (ActiveOutputs.Any(output => output.Value.RequireRebuild()))
            {
                // Close Outputs that require
                foreach (var item in ActiveOutputs.Where(i => i.Value.RequireRebuild()).ToList())
                {
                    item.Value.Dispose();
                    ActiveOutputs.Remove(item.Key);
                }
            }

            foreach (var output in outputs)
            {
                if (!ActiveOutputs.ContainsKey(output.OutputId))
                {
                    ActiveOutputs.Add(output.OutputId, AllocateOutput(output));
                    // With three new channels, three calls are needed before all three have
                    // outputs.
                    break; //Allocate one output per call to avoid lags
                }
            }

            // Outputs whose id is no longer among the enabled, available channels are disposed and
            // dropped.
            if (ActiveOutputs.Any(output => !outputs.Any(i => i.OutputId == output.Key)))
            {
                foreach (var fmodoutput in ActiveOutputs.ToList())
                {
                    if (!outputs.Any(i => i.OutputId == fmodoutput.Key))
                    {
                        fmodoutput.Value.Dispose();
                        ActiveOutputs.Remove(fmodoutput.Key);
                    }
                }
            }

            // For example, an output that failed at time t is removed on the first call after t
            // plus 2000 ms. If its channel is still enabled, it is reallocated on the next call,
            // because allocation runs earlier in the method.
            foreach (var fmodoutput in ActiveOutputs.Where(fmodoutput => fmodoutput.Value.LastErrorDate.HasValue && fmodoutput.Value.LastErrorDate.Value.AddMilliseconds(2000) < DateTime.UtcNow).ToList())
            {
                fmodoutput.Value.Dispose();
                ActiveOutputs.Remove(fmodoutput.Key);
            }

            return OutputAllocationResult.Normal;
        }

        /// <summary>
        /// Re-points every channel at the current Settings and clears its cached effect maps.
        /// </summary>
        public void EffectsContainersListChanged(ShakeItProfile profile)
        {
            foreach (var item in ChannelsSettingsEx)
            {
                item.Settings = Settings;
                item.EffectToChannelsMaps = null;
            }
        }

        private void CloseAllOutputs()
        {
            foreach (var item in ActiveOutputs.ToList())
            {
                item.Value.Dispose();
            }
            // The dictionary is cleared only after the loop, so it is never modified while the
            // copied list is enumerated.
            ActiveOutputs.Clear();
        }

        public virtual void End()
        {
            CloseAllOutputs();
        }
    }
}
