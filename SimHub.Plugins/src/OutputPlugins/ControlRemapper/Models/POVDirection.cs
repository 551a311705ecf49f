/*
 * Bit flags for POV directions, so diagonals combine: Up | Right is 9.
 */
using System;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    [Flags]
    public enum POVDirection
    {
        None = 0,
        Up = 1,
        Down = 2,
        Left = 4,
        Right = 8,
    }
}
