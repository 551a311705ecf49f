/*
 * Top-level geometry contract extending IMotionGeometryItem, serialized with opt-in members
 * through AbstractConverterAllowNull. It adds naming, an ideal haptic pattern, conversion of
 * corner elevations into effect components, display and 3D view controls, and capability flags.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry.G2Actuators;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.SettingsBuilderModule;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry;

[JsonObject(MemberSerialization.OptIn)]
[JsonConverter(typeof(AbstractConverterAllowNull<IMotionGeometry>))]
public interface IMotionGeometry : IMotionGeometryItem
{
    string PrimaryGeometryName { get; }

    string VariationName { get; }

    HapticPattern GetIdealHapticPattern();

    /// <summary>
    /// cornerElevation is a double array. clamp defaults to false and alternateSourceValues
    /// defaults to null, so callers may leave both out.
    /// </summary>
    IEnumerable<MotionEffectComponent> GetHapticsFromCorners(HapticPattern hapticPattern,
        double[] cornerElevation, double maxInputValue, double cornerDisplacementMm, bool clamp = false, double[] alternateSourceValues = null);

    Control DisplaySettingsControl { get; }

    bool CanSetCenterOfRotationOffset { get; }

    bool CanSetStrokeAndHeaveOffset { get; }

    bool Has3DView { get; }
    Control Get3DView();
    bool HasHardwareMCReport { get; }
}
