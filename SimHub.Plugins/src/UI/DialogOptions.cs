using System;

namespace SimHub.Plugins.UI
{
    /// <summary>
    /// Bit flags; combine with OR.
    /// </summary>
    [Flags]
    public enum DialogOptions
    {
        None = 0x00000000,

        /// <summary>
        /// Dialog will become a scroll viewer if it's too high to fit on the screen
        /// </summary>
        AutoLimitHeight =           0x00000001,
        CenterPrimaryScreen =       0x00000002,
        /// <summary>
        /// Will not attempt to reuse a dialog from a previously open one in the same location
        /// </summary>
        ForceNewWindow =            0x00000004,
        /// <summary>
        /// Resizable is set separately from ResizableWidth and ResizableHeight.
        /// </summary>
        Resizable =                 0x00000008,
        DisableModal =              0x00000010,
        ResizableWidth =            0x00000020,
        ResizableHeight =           0x00000040,
        /// <summary>
        /// Escape closes a dialog unless this flag is set.
        /// </summary>
        DoNotCloseOnEscape =        0x00000080,
        /// <summary>
        /// Resizable window opening at a large size (1280x800) instead of following its content.
        /// </summary>
        Large =                     0x00000100,
        /// <summary>
        /// Resizable window opening maximized.
        /// </summary>
        FullScreen =                0x00000200
    }
}
