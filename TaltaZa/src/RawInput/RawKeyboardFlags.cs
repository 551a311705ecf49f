/*
 * Ushort key-state flags reported with each raw keyboard event.
 */
using System;

namespace TaltaZa.RawInput
{
    [Flags]
    public enum RawKeyboardFlags : ushort
    {
        /// <summary>
        /// MAKE is 0, so HasFlag(RI_KEY_MAKE) is always true; test that RI_KEY_BREAK is clear
        /// instead.
        /// </summary>
        RI_KEY_MAKE = 0,
        RI_KEY_BREAK = 1,
        RI_KEY_E0 = 2,
        RI_KEY_E1 = 4
    }
}
