/*
 * Gives each of eight buttons its own bit, so a set of buttons combines by bitwise OR.
 */
using System;

namespace SerialDash
{
    [Flags]
    public enum Buttons
    {
        /// <summary>
        /// Zero, the empty set, matches no button.
        /// </summary>
        ButtonNone = 0,
        Button1 = 1,
        Button2 = 2,
        Button3 = 4,
        Button4 = 8,
        Button5 = 16,
        Button6 = 32,
        Button7 = 64,
        Button8 = 128
    }
}
