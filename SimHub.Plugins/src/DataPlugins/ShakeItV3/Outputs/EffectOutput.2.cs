/*
 * Holds one effect together with the effects container it belongs to, so a caller can route that
 * effect to an output.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using Container = SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.EffectsContainerBase;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Outputs
{
    public sealed class EffectOutput
    {
        public Container Container;

        public EffectBase Effect;

        public EffectOutput()
        {
        }
    }
}
