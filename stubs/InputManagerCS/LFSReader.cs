// Stand-in for the outside library InputManagerCS: the virtual keyboard that LFSReader's RBR
// reader uses to drive the game's menus (key down, hold, key up through the Windows SendInput API).
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace InputManagerCS
{
    public static class VirtualKeyboard
    {
        /// <summary>Presses the key, holds it for holdMilliseconds, then releases it.</summary>
        public static void KeyPress(Keys key, int holdMilliseconds)
        {
            Send(key, false);
            Thread.Sleep(holdMilliseconds);
            Send(key, true);
        }

        private const uint INPUT_KEYBOARD = 1;
        private const uint KEYEVENTF_KEYUP = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct KEYBDINPUT
        {
            public ushort wVk;
            public ushort wScan;
            public uint dwFlags;
            public uint time;
            public IntPtr dwExtraInfo;
        }

        [StructLayout(LayoutKind.Explicit)]
        private struct INPUT
        {
            [FieldOffset(0)] public uint type;
            [FieldOffset(8)] public KEYBDINPUT ki;
        }

        [StructLayout(LayoutKind.Explicit)]
        private struct INPUT32
        {
            [FieldOffset(0)] public uint type;
            [FieldOffset(4)] public KEYBDINPUT ki;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint SendInput(uint nInputs, INPUT32[] pInputs, int cbSize);

        internal static void Send(Keys key, bool up)
        {
            var ki = new KEYBDINPUT { wVk = (ushort)key, dwFlags = up ? KEYEVENTF_KEYUP : 0 };
            if (IntPtr.Size == 8)
                SendInput(1, new[] { new INPUT { type = INPUT_KEYBOARD, ki = ki } }, Marshal.SizeOf(typeof(INPUT)));
            else
                SendInput(1, new[] { new INPUT32 { type = INPUT_KEYBOARD, ki = ki } }, Marshal.SizeOf(typeof(INPUT32)));
        }
    }
}
