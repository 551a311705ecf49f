/*
 * Base for FMOD-backed channels that play one effect's sound through a renderer and mix it onto up
 * to eight output channels. The constructor stores its dependencies, runs the subclass's
 * InitEffects, then subscribes to the effect-to-channels map so each map change re-runs
 * SetMixLevels. Subclasses build their mix from GetMixMatrix. Dispose unsubscribes before
 * DisposeEffects, so no mix update follows teardown. Check turns any FMOD result other than OK
 * into an exception.
 */
using FMOD;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio.Renderers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using System;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core
{
    abstract class FModChannelBase<TAudioRenderer> : IFModChannel where TAudioRenderer : IAudioRenderer
    {
        protected SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common.EffectToChannelsMap EffectToChannelsMap { get; }

        protected FModChannelBase(TAudioRenderer renderer, FModOutput fModOutput, EffectOutput effectOutput, SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common.EffectToChannelsMap effectToChannelsMap)
        {
            FModOutput = fModOutput;
            EffectOutput = effectOutput;
            EffectToChannelsMap = effectToChannelsMap;
            Renderer = renderer;
            // Runs from the base constructor, so a subclass's own constructor body has not yet run
            // and its fields are still unset here.
            InitEffects();
            // Subscribed after InitEffects, so a map change cannot reach SetMixLevels before the
            // effects exist.
            EffectToChannelsMap.MapChanged += EffectToChannelsMap_MapChanged;
        }

        protected abstract void SetMixLevels();

        /// <summary>
        /// The mono sound's levels on the output's 8 channels: each channel the map enables, at the map's gain.
        /// </summary>
        protected float[] GetMixMatrix()
        {
            // Keys are 1-based channel numbers; absent or higher-numbered channels stay at 0.
            // Example: key 3 enabled at gain 50 gives matrix[2] = 0.5.
            var matrix = new float[8];
            foreach (var m in EffectToChannelsMap.Maps.Where(m => m.Key <= 8))
                matrix[m.Key - 1] = m.Value.IsEnabled ? (float)(m.Value.Gain / 100d) : 0;
            return matrix;
        }

        protected FModOutput FModOutput { get; }
        protected EffectOutput EffectOutput { get; }
        protected TAudioRenderer Renderer { get; }

        public bool IsPreemptive
        {
            get => Renderer.IsPreemptive;
        }

        public void UpdateRenderer(DateTime refTime)
        {
            if (Renderer != null)
            {
                Renderer.Update(refTime);
            }
        }

        private void EffectToChannelsMap_MapChanged(object sender, EventArgs e)
        {
            SetMixLevels();
        }

        public void Dispose()
        {
            EffectToChannelsMap.MapChanged -= EffectToChannelsMap_MapChanged;
            DisposeEffects();
        }

        protected abstract void DisposeEffects();

        protected abstract void InitEffects();

        public abstract void Update(bool hasPrehemptiveChannel);

        public abstract bool RequireRebuild();

        protected void Check(RESULT res)
        {
            if (res != RESULT.OK)
            {
                // The exception message is the FMOD result name, so callers see which call failed.
                throw new Exception(res.ToString());
            }
        }
    }
}
