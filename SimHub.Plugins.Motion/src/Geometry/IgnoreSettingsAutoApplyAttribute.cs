/*
 * Marker with no members; GeometrySettingsBase skips ApplySettings for properties that carry it.
 */
using System;

namespace SimHub.Plugins.Motion.Geometry
{
    public class IgnoreSettingsAutoApplyAttribute : Attribute
    {
    }
}
