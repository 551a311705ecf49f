/*
 * Provides lateral G-force feedback as two effects, one per side, exposed together through
 * AvailableEffects, and seeds the inherited force range and max G settings in its constructor.
 * Both effect properties share one setter pattern that raises a change notification only when a
 * different instance is assigned.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    [ShakeItContainerMetadata(30,
    "Lateral G-Force",
    "Provide lateral acceleration feedback based on G-Force",
    "G-Forces")]
    public class LateralGforceContainer : GForceContainerBase
    {
        protected override IEnumerable<EffectBase> AvailableEffects
        {
            get
            {
                // Left is yielded before right, so anything enumerating the available effects sees
                // them in that order.
                yield return LeftForce;
                yield return RightForce;
            }
        }

        private LatGForceEffect leftForce;

        [JsonIgnore]
        public LatGForceEffect LeftForce
        {
            get => leftForce;
            protected set
            {
                // Assigning the same instance again returns early, so no change notification is
                // raised.
                if (Equals(leftForce, value))
                    return;
                leftForce = value;
                OnPropertyChanged(nameof(LeftForce));
            }
        }

        private LatGForceEffect rightForce;

        [JsonIgnore]
        public LatGForceEffect RightForce
        {
            get => rightForce;
            protected set
            {
                // Same early return as LeftForce; only a new instance notifies listeners.
                if (Equals(rightForce, value))
                    return;
                rightForce = value;
                OnPropertyChanged(nameof(RightForce));
            }
        }

        public LateralGforceContainer()
        {
            // Left and right effects differ only by the boolean side flag and their display names.
            LeftForce = new LatGForceEffect(false, "Left G-Force");
            RightForce = new LatGForceEffect(true, "Right G-Force");

            // Lateral defaults use a wide 1..20 range and a fixed max G at 100 percent, with auto
            // max G turned off.
            LowForce = 1;
            HighForce = 20;

            AutoMaxG = false;
            MaxGPercent = 100;
        }

    }
}
