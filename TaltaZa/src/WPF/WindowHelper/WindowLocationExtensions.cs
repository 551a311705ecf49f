using System.Windows;

namespace TaltaZa.WPF.WindowHelper
{
    /// <summary>
    /// A window's normal (restored) rectangle in screen pixels, read and set through its Win32
    /// placement, so it holds whether the window is maximized or not.
    /// </summary>
    public static class WindowLocationExtensions
    {
        public static Rect GetLocation(this Window window)
        {
            var position = WindowPlacement.GetLocation(window).normalPosition;
            return new Rect(position.Left, position.Top, position.Right - position.Left, position.Bottom - position.Top);
        }

        public static void SetLocation(this Window window, Rect location)
        {
            window.SetLocation((int)location.X, (int)location.Y, (int)location.Width, (int)location.Height);
        }

        public static void SetLocation(this Window window, int x, int y, int width, int height)
        {
            WindowPlacement.SetLocation(window, x, y, width, height);
        }
    }
}
