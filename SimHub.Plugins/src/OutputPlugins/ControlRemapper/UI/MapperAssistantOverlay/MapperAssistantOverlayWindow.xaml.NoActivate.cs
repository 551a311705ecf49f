/*
 * Adds or removes the no-activate extended style on the overlay's native window, so the overlay
 * can stay visible without taking focus from other windows. It reads the current extended style,
 * changes only that bit and writes it back.
 */
using System.Windows;
using System.Windows.Interop;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI.MapperAssistantOverlay
{
    public partial class MapperAssistantOverlayWindow
    {
        public class NoActivateHelper
        {
            public NoActivateHelper(Window window)
            {
                Window = window;
            }
            public Window Window { get; }

            /// <summary>
            /// Records whether this helper has set the bit. Removal uses XOR, which would turn the
            /// bit on again if run while it was clear; this guard limits XOR to clearing a bit that
            /// was set.
            /// </summary>
            bool lastNoactivateState = false;

            public void SetNoActivateMode(bool noActivate)
            {
                // If no-activate is requested before the window is loaded, the else branch runs.
                // That clears any style applied earlier instead of applying it.
                if (noActivate && Window.IsLoaded)
                {
                    if (lastNoactivateState == false)
                    {
                        // The handle is looked up on each call because it only exists once the
                        // window's source is created.
                        WindowInteropHelper helper = new WindowInteropHelper(Window);
                        Native.SetWindowLong(helper.Handle, Native.GWL_EXSTYLE, Native.GetWindowLong(helper.Handle, Native.GWL_EXSTYLE) | Native.WS_EX_NOACTIVATE);
                        lastNoactivateState = true;
                    }
                }
                else
                {
                    if(lastNoactivateState)
                    {
                        WindowInteropHelper helper = new WindowInteropHelper(Window);
                        Native.SetWindowLong(helper.Handle, Native.GWL_EXSTYLE, Native.GetWindowLong(helper.Handle, Native.GWL_EXSTYLE) ^ Native.WS_EX_NOACTIVATE);
                        lastNoactivateState = false;
                    }
                }
            }


        }
    }
}
