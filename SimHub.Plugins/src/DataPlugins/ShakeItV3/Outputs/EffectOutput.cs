/*
 * Pairs one effect with its container; FModOutput reads the container's output to pick a renderer
 * and keys channels by the effect.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using System.Windows;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Outputs
{
    public sealed class EffectOutput
    {
        public EffectsContainerBase Container;
        public EffectBase Effect;
    }
}
