/*
 * Base for condition-driven effect groups that adds a saved "clear background when active" option,
 * exposed through a bool editor and returned by RequireBackgroundClear. It also holds a
 * runtime-only CanForceActive flag that starts true. Both setters raise a property change only
 * when the value actually changes.
 */
using System.ComponentModel;
using System.Windows.Controls;
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI.LedBehaviourEditors;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base;

/// <summary>
/// Group container which behavior depends on a specific condition
/// </summary>
public abstract class ConditionnalGroupContainer : GroupContainerBase, IMatrixContainerGroup, IDropTarget, IConditionalGroup
{
    private bool _clearBackgroundWhenActive = false;

    /// <summary>
    /// Populate makes a JSON document without this key deserialize to false.
    /// </summary>
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    [DefaultValue(false)]
    /// <summary>
    /// True if the background should be cleared before drawing all effects when the group is active
    /// </summary>
    public bool ClearBackgroundWhenActive
    {
        get => _clearBackgroundWhenActive;
        set
        {
            // An unchanged value returns early, so no property change notification is raised.
            if (_clearBackgroundWhenActive == value)
                return;
            _clearBackgroundWhenActive = value;
            OnPropertyChanged(nameof(ClearBackgroundWhenActive));
        }
    }

    public override bool RequireBackgroundClear()
    {
        return ClearBackgroundWhenActive;
    }

    public override Control SecondaryGroupEditor
    {
        // A new editor bound to this instance is built on each read.
        get => LedBoolEditor.For<ConditionnalGroupContainer>("Clear background when active", this, x => x.ClearBackgroundWhenActive);
    }

    private bool _canForceActive = true;
    /// <summary>
    /// The flag is not serialized, so it is true again after loading.
    /// </summary>
    [JsonIgnore]
    public override bool CanForceActive
    {
        get => _canForceActive;
        set
        {
            if (_canForceActive == value)
                return;
            _canForceActive = value;
            OnPropertyChanged(nameof(CanForceActive));
        }
    }
}
