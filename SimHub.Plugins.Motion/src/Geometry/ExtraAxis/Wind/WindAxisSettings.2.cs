/*
 * Per-fan and per-geometry settings for the wind axes. AllFans exposes only the fans whose input
 * channel the attached geometry actually reads.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Wind;

public class WindFanSettings
{
    public WindFanSettings(string name) => Name = name;

    /// <summary>
    /// The cap defaults to 100, which leaves the input unchanged. NormalizeWind clamps it to
    /// 0..100.
    /// </summary>
    public int MaxPercent { get; set; } = 100;

    [JsonIgnore] public string Name { get; }
}

public class WindAxisSettings : GeometrySettingsBase
{
    public WindFanSettings Left { get; } = new("Left");
    public WindFanSettings Center { get; } = new("Center");
    public WindFanSettings Right { get; } = new("Right");

    [JsonIgnore]
    public IEnumerable<WindFanSettings> AllFans
    {
        get
        {
            // Each check asks the geometry for its input axes again. A left+right geometry yields
            // Left and Right but not Center.
            if (Geometry.GetInputMotionAxis().Contains(MotionAxis.ExtraWindLeftPercent)) yield return Left;
            if (Geometry.GetInputMotionAxis().Contains(MotionAxis.ExtraWindCenterPercent)) yield return Center;
            if (Geometry.GetInputMotionAxis().Contains(MotionAxis.ExtraWindRightPercent)) yield return Right;
        }
    }
}
