using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Windows
{
    /// <summary>
    /// Lets the mouse pass through a window (to the windows under it) or not.
    /// </summary>
    public static class WindowsServices
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TRANSPARENT = 0x20;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public static void SetWindowClickThrough(Window window, bool clickThrough)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            // A window has no handle before it has been shown. The call then does nothing and must
            // be made again later.
            if (hwnd == IntPtr.Zero)
                return;
            int style = GetWindowLong(hwnd, GWL_EXSTYLE);
            // Only WS_EX_TRANSPARENT is set or cleared; the other extended styles are kept as they
            // are.
            int newStyle = clickThrough ? style | WS_EX_TRANSPARENT : style & ~WS_EX_TRANSPARENT;
            // No write is made when the window is already in the asked state.
            if (newStyle != style)
                SetWindowLong(hwnd, GWL_EXSTYLE, newStyle);
        }
    }
}
