using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace TaltaZa.WPF.WindowHelper
{
    /// <summary>
    /// A taskbar window (the main one and those on secondary screens) with its screen rectangle,
    /// plus the SetWindowPos call used to move windows above or below it.
    /// </summary>
    public class Taskbar
    {
        /// <summary>
        /// The short names alias the SWP_ ones, so both spellings set the same bits. NOSIZE |
        /// NOMOVE leaves the rectangle alone, so only the z-order changes.
        /// </summary>
        [Flags]
        public enum SetWindowPosFlags : uint
        {
            SWP_NOSIZE = 0x0001,
            SWP_NOMOVE = 0x0002,
            SWP_SHOWWINDOW = 0x0040,
            NOSIZE = SWP_NOSIZE,
            NOMOVE = SWP_NOMOVE,
            NOACTIVATE = 0x0010,
            SHOWWINDOW = SWP_SHOWWINDOW
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Laid out in declaration order for SHAppBarMessage. cbSize must hold the marshalled size
        /// of the struct, which GetTaskbars sets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public uint uCallbackMessage;
            public uint uEdge;
            public RECT rc;
            public int lParam;
        }

        private const uint ABM_GETSTATE = 0x00000004;
        private const int ABS_AUTOHIDE = 0x0000001;

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error give the reason after a false return.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowTitle);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        [DllImport("shell32.dll")]
        private static extern IntPtr SHAppBarMessage(uint dwMessage, ref APPBARDATA pData);

        public Rectangle Position { get; private set; }

        public bool AutoHide { get; private set; }

        /// <summary>
        /// Lists the taskbar windows now on screen; empty when there is no shell.
        /// </summary>
        public static List<Taskbar> GetTaskbars()
        {
            var result = new List<Taskbar>();
            var data = new APPBARDATA { cbSize = Marshal.SizeOf(typeof(APPBARDATA)) };
            // ABM_GETSTATE returns a bit set, e.g. 3 & ABS_AUTOHIDE = 1, so AutoHide is true. It
            // is one call for the whole shell, so every taskbar in the list gets the same value.
            bool autoHide = ((long)SHAppBarMessage(ABM_GETSTATE, ref data) & ABS_AUTOHIDE) != 0;
            // The main taskbar class is searched first, so it comes ahead of the secondary-screen
            // taskbars in the list.
            foreach (var className in new[] { "Shell_TrayWnd", "Shell_SecondaryTrayWnd" })
            {
                IntPtr hwnd = IntPtr.Zero;
                // Passing the previous handle as childAfter continues the search after it, so each
                // top-level window of the class is visited once. The loop stops at IntPtr.Zero.
                while ((hwnd = FindWindowEx(IntPtr.Zero, hwnd, className, null)) != IntPtr.Zero)
                {
                    // A window whose rectangle cannot be read is skipped, so the list can be
                    // shorter than the number of windows.
                    if (GetWindowRect(hwnd, out RECT rect))
                    {
                        result.Add(new Taskbar
                        {
                            Position = Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom),
                            AutoHide = autoHide
                        });
                    }
                }
            }
            return result;
        }
    }
}
