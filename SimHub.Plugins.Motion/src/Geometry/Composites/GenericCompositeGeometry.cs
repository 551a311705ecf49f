/*
 * Combines a fixed base geometry with a user-editable list of extra axes. The list is serialized
 * with Newtonsoft.Json and exposed to the rest of the motion code as ExtraAxis. Any add or remove
 * in the list notifies the owning motion device that the geometry changed. Null entries are
 * removed after deserialization, so code reading the list does not meet them.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry.Common;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Media3D;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Geometry.Composites
{
    public abstract class GenericCompositeGeometry<TBaseGeometry> : CompositeGeometry<TBaseGeometry>, IGenericCompositeGeometry where TBaseGeometry : IMotionGeometry
    {
        protected GenericCompositeGeometry(TBaseGeometry baseGeometry) : base(null, null, baseGeometry)
        {
            Axis.CollectionChanged += Axis_CollectionChanged;
        }

        private void Axis_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The null-conditional means changes made before the geometry is attached to a device
            // raise no notification.
            MotionDevice?.RaiseGeometryChanged();
        }

        [System.Runtime.Serialization.OnDeserialized]
        internal void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            // Runs after JSON population, so later reads of Axis, including VariationName, see no
            // null entries.
            Axis.RemoveAll(x => null == x);
        }

        [JsonProperty]
        public ObservableCollection<IMotionExtraAxis> Axis { get; } = new ObservableCollection<IMotionExtraAxis>();

        public override string PreviewIcon => BaseGeometry.PreviewIcon;

        public override string? VariationName
        {
            get
            {
                if (!Axis.Any())
                    return null;

                // For axes named "Heave" and "Dual belt tensioner (Left + Right)", this returns
                // "with Heave + Dual belt tensioner (Left + Right)".
                return "with " + string.Join(" + ", Axis.Select(i => i.Name));
            }
        }
        /// <summary>
        /// Same collection under a second name; JsonIgnore keeps it from being serialized twice.
        /// </summary>
        [JsonIgnore]
        public override IList<IMotionExtraAxis> ExtraAxis => Axis;
    }
}
