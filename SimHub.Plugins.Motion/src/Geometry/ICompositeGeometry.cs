/*
 * Geometry made of a base geometry plus a list of extra axes. It is serialized through
 * AbstractConverter, not the AllowNull variant that the other geometry contracts use. It also
 * offers display geometries, a per-item reset, and one AxisCapabilities for all axes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SimHub.Plugins.SettingsBuilderModule;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry;

[JsonConverter(typeof(AbstractConverter<ICompositeGeometry>))]
public interface ICompositeGeometry : IMotionGeometry
{
    IList<IMotionExtraAxis> ExtraAxis { get; }

    IMotionGeometry BaseGeometry { get; }

    IEnumerable<IMotionGeometryItem> DisplayGeometries { get; }

    void ResetItem(IMotionGeometryItem motionGeometryItem);

    AxisCapabilities GetAllAxisCapabilities();
}
