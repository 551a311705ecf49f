/*
 * Exposes an internal static Solve entry point that takes hexapod settings and the last valid
 * six-degree-of-freedom input, and returns nothing.
 */
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.Common.Hexapods;
using System.Numerics;

namespace SimHub.Plugins.Motion.Geometry.G6Stewart
{
    internal static class FKSolver
    {
        internal static void Solve(IHexapodSettings currentSettings, SixDofInput lastValidInput)
        {
        }
    }
}
