/*
 * Width and height from a RawRectangle's edges, e.g. Left 1920 and Right 3840 give a width of
 * 1920.
 */
using SharpDX.Mathematics.Interop;

namespace SimHub.ScreenCapture
{
    internal static class RawRectangleExtensions
    {
        public static int GetWidth(this RawRectangle rect)
        {
            return rect.Right - rect.Left;
        }
        public static int GetHeight(this RawRectangle rect)
        {
            return rect.Bottom - rect.Top;
        }
    }
}
