using System.Runtime.InteropServices;

namespace TaltaZa.WPF
{
    /// <summary>
    /// The mouse cursor position on screen, in device pixels.
    /// </summary>
    public static class CursorHelper
    {
        /// <summary>
        /// Sequential layout of two 32-bit ints, matching the Win32 POINT.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT lpPoint);

        public static System.Windows.Point GetCursorPosition()
        {
            GetCursorPos(out POINT point);
            // These are device pixels, not WPF device-independent units; they differ when display
            // scaling is above 100%.
            return new System.Windows.Point(point.X, point.Y);
        }
    }
}
