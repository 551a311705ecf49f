/*
 * Exposes a composite geometry's extra axes as a change-notifying collection.
 */
using System.Collections.ObjectModel;

namespace SimHub.Plugins.Motion.Geometry.Composites
{
    public interface IGenericCompositeGeometry
    {
        ObservableCollection<IMotionExtraAxis> Axis { get; }
    }
}
