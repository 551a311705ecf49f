/*
 * Flags for matrix font kinds, where GearFont is an alias of Gear.
 */
using System;

namespace SimHub.Plugins.MatrixFonts
{
    [Flags]
    public enum FontKind
    {
        None = 1,
        Gear = 1,
        Text = 2,
        /// <summary>Another name of Gear.</summary>
        GearFont = Gear
    }
}
