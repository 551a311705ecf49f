/*
 * Geometry item with a typed Settings property, constrained to GeometrySettingsBase and marked
 * JsonProperty.
 */
using Newtonsoft.Json;

namespace SimHub.Plugins.Motion.Geometry;

[JsonObject(MemberSerialization.OptIn)]
public interface IMotionGeometrySettingsItem<TSettings> : IMotionGeometryItem
    where TSettings : GeometrySettingsBase
{
    [JsonProperty]
    TSettings Settings { get; }
}
