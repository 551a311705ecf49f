/*
 * Base class for vibration outputs. UpdateOutput merges the effect mappings into twelve channel
 * values, hands them to the subclass's Apply, then records them on the settings for display.
 * Dispose sends an all-zero frame through Apply while the device is still open, and only then
 * calls Close.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    public class VibrationOutput : IOutput, IDisposable
    {
        protected VibrationChannelSettings output;

        /// <summary>
        /// Holds the channel maps read from the settings for channels 0 to 11 at construction;
        /// their Gain scales each channel.
        /// </summary>
        private SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common.EffectToChannel[] GlobalChannelsSettingsEx = new EffectToChannel[12];

        public bool RequireRebuild()
        {
            return false;
        }

        public void Dispose()
        {
            isDisposing = true;
            // Twenty zeros cover every channel index the outputs here read.
            Apply(new double[20]);
            Close();
        }

        public VibrationOutput(VibrationChannelSettings output)
        {
            this.output = output;
            for (int i = 0; i < 12; i++)
            {
                GlobalChannelsSettingsEx[i] = output.GlobalChannelsSettingsEx.GetMap(i);
            }
        }

        public void UpdateOutput(bool gameinrace, double globalGain, List<KeyValuePair<EffectOutput, EffectToChannelsMap>> mappings)
        {
            var outputs = ComputeOutputs(globalGain, mappings);
            Apply(outputs);
            for (int i = 0; i < outputs.Length; i++)
            {
                output.SetLastOutput(i, outputs[i]);
            }
        }

        protected virtual void Close()
        {
            
        }

        protected virtual void Apply(double[] values)
        {
            
        }

        #region Implementation

        private double[] ComputeOutputs(double globalGain, List<KeyValuePair<EffectOutput, EffectToChannelsMap>> mappings)
        {
            double[] outputs = new double[12];
            foreach (var e2c in mappings)
            {
                foreach (var map in e2c.Value.Maps)
                {
                    if (map.Value.IsEnabled)
                    {
                        // Channel keys are 1-based. When several effects reach a channel, the
                        // largest contribution wins, not the sum. Example: LastOutput 80 with a
                        // map gain of 50 and every other gain at 100 gives 40.
                        outputs[map.Key - 1] = Math.Max(outputs[map.Key - 1], e2c.Key.Effect.LastOutput * (map.Value.Gain / 100) * (GlobalChannelsSettingsEx[map.Key - 1].Gain / 100) * (globalGain / 100) * (e2c.Key.Container.GetEffectiveGain() / 100));
                    }
                }
            }
            foreach (var map in output.GlobalChannelsSettings.First().Value.Maps)
            {
                // A channel under test ignores effects and takes its map gain scaled by the global
                // gain; only the first entry's maps are checked.
                if (map.Value.TestChannel)
                {
                    outputs[map.Key - 1] = map.Value.Gain * globalGain / 100;
                }
            }
            for (int i = 0; i < outputs.Length; i++)
            {
                if (outputs[i] < output.Threshold)
                {
                    outputs[i] = 0;
                }
                if (outputs[i] > 0)
                {
                    // Example: with Threshold 10 and MinimumForce 20, a value of 5 becomes 0,
                    // while 40 becomes 20 + 40 × 80 / 100 = 52.
                    outputs[i] = output.MinimumForce + outputs[i] * (100 - output.MinimumForce) / 100;
                }
            }
            return outputs;
        }
        #endregion

        #region State
        public void Restore()
        {

        }

        public DateTime? LastErrorDate => null;

        /// <summary>
        /// Set once Dispose starts; HSRFanOutput reads it during the final zero write.
        /// </summary>
        protected bool isDisposing { get; private set; }
        #endregion

    }
}
