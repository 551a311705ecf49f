using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace TaltaZa.WPF
{
    /// <summary>
    /// Win32 WINDOWPLACEMENT: the show state and the normal (restored) rectangle of a window.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;

        [Serializable]
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [Serializable]
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
    }

    /// <summary>
    /// Reads and writes a window's placement through GetWindowPlacement/SetWindowPlacement.
    /// </summary>
    public static class WindowPlacement
    {
        private const int SW_SHOWNORMAL = 1;

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        public static WINDOWPLACEMENT GetPlacement(IntPtr windowHandle)
        {
            GetWindowPlacement(windowHandle, out WINDOWPLACEMENT placement);
            return placement;
        }

        public static WINDOWPLACEMENT GetPlacement(Window window)
        {
            // WindowInteropHelper.Handle is IntPtr.Zero until the window's handle exists, e.g.
            // before it is shown.
            return GetPlacement(new WindowInteropHelper(window).Handle);
        }

        public static void SetPlacement(IntPtr windowHandle, WINDOWPLACEMENT placement)
        {
            // SetWindowPlacement fails unless length equals the marshalled size. The struct is
            // passed by value, so the caller's copy keeps its old length and flags.
            placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            // With no WPF_ flags set, minPosition is not applied, and any flag read back by
            // GetWindowPlacement is not replayed.
            placement.flags = 0;
            SetWindowPlacement(windowHandle, ref placement);
        }

        public static WINDOWPLACEMENT GetLocation(Window window)
        {
            return GetPlacement(window);
        }

        public static void SetLocation(Window window, WINDOWPLACEMENT placement)
        {
            SetPlacement(new WindowInteropHelper(window).Handle, placement);
        }

        /// <summary>
        /// Puts the window in its normal state at the given screen rectangle, in device pixels.
        /// </summary>
        public static void SetLocation(Window window, int x, int y, int width, int height)
        {
            var handle = new WindowInteropHelper(window).Handle;
            var placement = GetPlacement(handle);
            // SW_SHOWNORMAL restores a minimized or maximized window, so the window is shown at
            // the rectangle below.
            placement.showCmd = SW_SHOWNORMAL;
            // Right and Bottom are the far edges, e.g. x = 100 and width = 800 give Right = 900.
            placement.normalPosition = new WINDOWPLACEMENT.RECT { Left = x, Top = y, Right = x + width, Bottom = y + height };
            SetPlacement(handle, placement);
        }
    }
}
