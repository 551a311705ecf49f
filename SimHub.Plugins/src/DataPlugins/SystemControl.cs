/*
 * Static Windows helpers: three simulate media keys through keybd_event, and MonitorSleep
 * broadcasts a system command asking displays to power down.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.DataPlugins
{
    public class SystemControl
    {

        [DllImport("user32.dll", EntryPoint = "keybd_event")]
        private static extern void keybd_event(byte virtualKey, byte scanCode, uint flags, IntPtr extraInfo);

        const int KEYEVENTF_EXTENDEDKEY = 1;
        const int KEYEVENTF_KEYUP = 0;
        const int VK_MEDIA_NEXT_TRACK = 0xB0;
        const int VK_MEDIA_PLAY_PAUSE = 0xB3;
        const int VK_MEDIA_PREV_TRACK = 0xB1;

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        const int SC_MONITORPOWER = 0xF170;
        const uint WM_SYSCOMMAND = 0x112;
        const int HWND_BROADCAST = 0xffff;

        public static void Media_PlayPause()
        {
            // Sends the media virtual key with the extended-key flag and no scan code.
            keybd_event(VK_MEDIA_PLAY_PAUSE, 0, KEYEVENTF_EXTENDEDKEY, IntPtr.Zero);
        }

        public static void Media_Prev()
        {
            keybd_event(VK_MEDIA_PREV_TRACK, 0, KEYEVENTF_EXTENDEDKEY, IntPtr.Zero);
        }

        public static void Media_Next()
        {
            keybd_event(VK_MEDIA_NEXT_TRACK, 0, KEYEVENTF_EXTENDEDKEY, IntPtr.Zero);
        }

        public static void MonitorSleep()
        {
            // Queued on the WPF dispatcher with InvokeAsync, so the caller returns at once and the
            // broadcast runs on the UI thread; Application.Current must exist.
            Application.Current.Dispatcher.InvokeAsync((() =>
            {
                // Under the Win32 SC_MONITORPOWER command, lParam 2 requests the display off
                // state, and HWND_BROADCAST sends it to all top-level windows.
                SendMessage((IntPtr)HWND_BROADCAST, WM_SYSCOMMAND, (IntPtr)SC_MONITORPOWER, (IntPtr)2);
            }));
        }
    }
}
