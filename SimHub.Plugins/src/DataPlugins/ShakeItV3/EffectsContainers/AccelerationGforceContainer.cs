/*
 * Sets up the acceleration G-force container around one LongGForceEffect and seeds the force
 * settings inherited from GForceContainerBase.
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
        "Acceleration G-Force",
        "Provide longitudinal acceleration feedback based on G-Force",
        "G-Forces")]
    public class AccelerationGforceContainer : GForceContainerBase
    {
        protected override IEnumerable<EffectBase> AvailableEffects
        {
            get
            {
                yield return Force;
            }
        }

        private LongGForceEffect force;

        [JsonIgnore]
        public LongGForceEffect Force
        {
            get => force;
            // Raises a change notification only when a different effect is assigned.
            protected set
            {
                if (Equals(force, value))
                    return;
                force = value;
                OnPropertyChanged(nameof(Force));
            }
        }

        public AccelerationGforceContainer()
        {
            // The effect is built in the constructor and marked JsonIgnore, so each container
            // creates its own rather than loading it from JSON.
            Force = new LongGForceEffect(true, "Acceleration G-Force");

            LowForce = 2;
            HighForce = 6;
            MaxGPercent = 80;
        }

    }
}
