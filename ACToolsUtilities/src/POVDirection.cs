/*
 * Direction flags combine by bitwise OR, so Up | Right equals 9.
 */
using System;

namespace ACToolsUtilities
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
