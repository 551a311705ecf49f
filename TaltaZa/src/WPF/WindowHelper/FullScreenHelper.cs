using System.Runtime.CompilerServices;
using System.Windows;

namespace TaltaZa.WPF.WindowHelper
{
    /// <summary>
    /// Puts a window full screen on its monitor (no border, maximized) and back to the style, resize
    /// mode and state it had before.
    /// </summary>
    public static class FullScreenHelper
    {
        private class WindowedState
        {
            public WindowStyle Style;
            public ResizeMode ResizeMode;
            public WindowState State;
        }

        /// <summary>
        /// Weak keys: a stored state does not keep a closed window alive.
        /// </summary>
        private static readonly ConditionalWeakTable<Window, WindowedState> windowedStates = new ConditionalWeakTable<Window, WindowedState>();

        public static void SetFullscreen(Window window, bool fullscreen)
        {
            if (fullscreen)
            {
                // Already full screen: returning keeps the stored windowed state from being
                // overwritten with the full-screen style.
                if (windowedStates.TryGetValue(window, out _))
                    return;
                windowedStates.Add(window, new WindowedState { Style = window.WindowStyle, ResizeMode = window.ResizeMode, State = window.WindowState });
                window.WindowStyle = WindowStyle.None;
                window.ResizeMode = ResizeMode.NoResize;
                // Going through Normal forces the maximize to be applied again with the borderless
                // style, even for a window that was already maximized.
                window.WindowState = WindowState.Normal;
                window.WindowState = WindowState.Maximized;
            }
            else if (windowedStates.TryGetValue(window, out var state))
            {
                windowedStates.Remove(window);
                window.WindowState = state.State;
                window.WindowStyle = state.Style;
                window.ResizeMode = state.ResizeMode;
            }
        }
    }
}
