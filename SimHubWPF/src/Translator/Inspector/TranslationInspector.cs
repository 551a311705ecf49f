/*
 * Watches every Win32 message on the WPF thread before it is dispatched and turns two keys into
 * inspector actions. F12 flips the isActive flag and starts or stops TranslationInspectorService
 * to match. While the inspector is active, F11 collects the current strings from the service,
 * stops it, and raises StringsCollected with that list. Register must be called for any of this to
 * happen, and UnRegister detaches the same handler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Input;
using WelraLix;

namespace SimHubWPF.Translator.Inspector
{
    public class TranslationInspector
    {
        /// <summary>
        /// Raised on F11 with the list returned by TranslationInspectorService.CollectCurrent.
        /// </summary>
        public event Action<List<SLoc>> StringsCollected;

        const int
            WM_KEYDOWN = 0x0100,
            WM_KEYUP = 0x0101;

        private bool isCtrlDown;
        private bool isShiftDown;
        private bool isActive;

        public void Register()
        {
            ComponentDispatcher.ThreadPreprocessMessage += OnThreadPreprocessMessage;
        }

        public void UnRegister()
        {
            ComponentDispatcher.ThreadPreprocessMessage -= OnThreadPreprocessMessage;
        }

        private void OnThreadPreprocessMessage(ref MSG msg, ref bool handled)
        {
            // WM_SYSKEYDOWN arrives instead of WM_KEYDOWN when Alt is held, so both are checked
            // and F12 or F11 still work with Alt down.
            if (msg.message == WM_KEYDOWN ||
                msg.message == 0x0104) // 0x0104 = WM_SYSKEYDOWN
            {
                // wParam carries the virtual-key code; going through long and then an unchecked
                // int cast turns a 64-bit IntPtr into the int that KeyInterop expects without an
                // overflow exception.
                Key key = KeyInterop.KeyFromVirtualKey(unchecked((int)(long)msg.wParam));

                // Track Ctrl and Shift state
                if (key == Key.LeftCtrl || key == Key.RightCtrl) isCtrlDown = true;
                if (key == Key.LeftShift || key == Key.RightShift) isShiftDown = true;

                // Your F12 handling (works regardless of key-up)
                if (key == Key.F12)
                {
                    ToggleInspector();
                    // Marking the message handled stops F12 from reaching the focused control.
                    handled = true;
                }

                if (isActive && key == Key.F11)
                {
                    // The strings are collected while the service is still running, and only then
                    // is it stopped.
                    var result = TranslationInspectorService.CollectCurrent();

                    // Clearing isActive here keeps it in step with the service, so the next F12
                    // starts inspection again instead of stopping it.
                    isActive = false;
                    TranslationInspectorService.Stop();

                    StringsCollected?.Invoke(result);

                    handled = true;
                }
            }
            else if (msg.message == WM_KEYUP)
            {
                Key key = KeyInterop.KeyFromVirtualKey(unchecked((int)(long)msg.wParam));

                // Reset Ctrl and Shift state when released
                if (key == Key.LeftCtrl || key == Key.RightCtrl) isCtrlDown = false;
                if (key == Key.LeftShift || key == Key.RightShift) isShiftDown = false;
            }
        }

        private void ToggleInspector()
        {
            isActive = !isActive;
            if (isActive)
            {
                TranslationInspectorService.Start();
            }
            else
            {
                TranslationInspectorService.Stop();
            }
        }
    }
}
