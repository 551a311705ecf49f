using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SimHub.ScreenCapture
{
    [SuppressUnmanagedCodeSecurity, ComVisible(false)]
    public class NativeMethodsMouse
    {
        /// <summary>
        /// Bit in CURSORINFO.flags that is set when the cursor is visible.
        /// </summary>
        internal const Int32 CURSOR_SHOWING = 0x00000001;

        /// <summary>
        /// Sequential layout mirrors the user32 CURSORINFO structure, so it can be marshalled
        /// directly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct CURSORINFO
        {
            public Int32 cbSize;        // Specifies the size, in bytes, of the structure. 
            //    The caller must set this to Marshal.SizeOf(typeof(CURSORINFO)).
            public Int32 flags;         // Specifies the cursor state.
            public IntPtr hCursor;           // Handle to the cursor. 
            public POINT ptScreenPos;   // A POINT structure that receives the screen coordinates of the cursor. 
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct POINT
        {
            public Int32 x;
            public Int32 y;
        }

        /// <summary>
        /// Returns false on failure. The caller fills cbSize with the marshalled structure size
        /// first.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetCursorInfo")]
        internal static extern bool GetCursorInfo(out CURSORINFO pci);

    }
}
