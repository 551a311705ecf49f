/*
 * Gives ShakeItSettings an OutputManager typed as T, cast from the base value. The constructor
 * fills it with a new T through the parameterless constructor, and subclasses can override
 * CreateOutputManager to build it differently.
 */
using System;
using SimHub.Plugins.ProfilesCommon;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using Newtonsoft.Json;
using TaltaZa;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings
{
    public class ShakeItSettings<T> : ShakeItSettings where T : IOutputManager
    {
        public new T OutputManager
            {
            get => (T)base.OutputManager;
            set
            {
                if (Equals(OutputManager, value)) return;
                base.OutputManager = value;
                RaisePropertyChanged(PropertyNames.OutputManager);
            }
        }

        public ShakeItSettings() : base()
        {
            // This virtual call runs an override before the subclass constructor body, so the
            // override must not depend on fields that body sets.
            CreateOutputManager(this);
        }

        protected virtual void CreateOutputManager(ShakeItSettings<T> shakeItSettings)
        {
            OutputManager = Activator.CreateInstance<T>();
        }
    }
}
