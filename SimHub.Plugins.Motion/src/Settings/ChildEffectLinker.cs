using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace Simhub.Plugins.Motion.Settings
{
    /// <summary>
    /// Connects each effect to the effect whose type it names as its sync parent.
    /// </summary>
    public static class ChildEffectLinker
    {
        public static void LinkAll(IEnumerable<IMotionEffect> effects)
        {
            if (effects == null) return;

            // Index effets par type
            var byType = effects
                .Where(i => i != null)
                .ToDictionary(e => e.GetType());

            // Pour chaque effet qui déclare un parent type
            foreach (var child in effects.OfType<IMotionEffect>())
            {
                var parentType = child.GetSyncParentEffectType();
                if (parentType == null)
                    continue;

                // A child whose parent type is absent gets an explicit null, which clears any
                // earlier link.
                if (byType.TryGetValue(parentType, out var parent))
                {
                    child.SetParentEffect(parent);
                }
                else
                {
                    child.SetParentEffect(null);
                }
            }
        }
    }

    public class MotionOutputSettings
    {
        public ICompositeGeometry Geometry { get; set; }
        public ICompositeGeometry SecondaryGeometry { get; set; }
        public IMotionOutput Output { get; set; }
    }
}
