// Written for SimHub.Plugins: the helper the windows call when they close or get the focus; no file declared it.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace SimHub.Plugins.UI
{
    public static class AutomationHelper
    {
        [DllImport("UIAutomationCore.dll")]
        private static extern IntPtr UiaReturnRawElementProvider(IntPtr hwnd, IntPtr wParam, IntPtr lParam, IntPtr provider);

        /// <summary>
        /// Tells UI Automation to let go of the window's providers, so listening clients (screen
        /// readers, touch keyboards...) drop the references they hold on its element tree.
        /// Does nothing before the window has a handle or when no client listens.
        /// </summary>
        public static void RemoveAutomationClients(Window window)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            if (hwnd == IntPtr.Zero || !System.Windows.Automation.Provider.AutomationInteropProvider.ClientsAreListening)
            {
                return;
            }
            UiaReturnRawElementProvider(hwnd, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
