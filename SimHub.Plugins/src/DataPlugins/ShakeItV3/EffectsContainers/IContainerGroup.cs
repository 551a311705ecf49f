using System.Collections.Generic;
using System.Collections.ObjectModel;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    /// <summary>
    /// Something that holds effect containers: a profile or a group container.
    /// </summary>
    public interface IContainerGroup
    {
        ObservableCollection<EffectsContainerBase> EffectsContainers { get; }

        ShakeItProfile ParentProfile { get; }
    }

    /// <summary>
    /// A container that offers button actions (mute, gain...) to the controls mapping.
    /// </summary>
    public interface IDynamicActionContainer
    {
        IEnumerable<DynamicButtonAction> GetDynamicActions();
    }
}
