using System;
using System.Windows;
using System.Windows.Interop;
using TaltaZa.WPF.WindowHelper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Keeps a full screen dash window above the taskbar while it is held: the window is put on top
    /// of the z-order (without being activated) now and each time it loses the focus, when the
    /// taskbar would come back over it. Disposing lets the taskbar go back on top.
    /// </summary>
    internal class TaskbarTopMostHelper : IDisposable
    {
        private static readonly IntPtr HWND_TOP = IntPtr.Zero;
        private readonly Window window;

        public TaskbarTopMostHelper(Window window)
        {
            this.window = window;
            window.Deactivated += Window_Deactivated;
            BringAboveTaskbar();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            BringAboveTaskbar();
        }

        private void BringAboveTaskbar()
        {
            var handle = new WindowInteropHelper(window).Handle;
            if (handle != IntPtr.Zero)
                Taskbar.SetWindowPos(handle, HWND_TOP, 0, 0, 0, 0, Taskbar.SetWindowPosFlags.NOMOVE | Taskbar.SetWindowPosFlags.NOSIZE | Taskbar.SetWindowPosFlags.NOACTIVATE);
        }

        public void Dispose()
        {
            window.Deactivated -= Window_Deactivated;
        }
    }
}
