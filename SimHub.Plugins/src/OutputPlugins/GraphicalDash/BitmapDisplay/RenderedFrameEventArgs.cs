using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay
{
    /// <summary>
    /// A frame a bitmap display has rendered (BitmapDisplayBase.RenderedFrameAvailable / CefPrimaryFrameAvailable):
    /// its 32-bit pixels, width x height x 4 bytes at least, shared with the display, so readers copy it.
    /// </summary>
    public class RenderedFrameEventArgs : EventArgs
    {
        public RenderedFrameEventArgs(byte[] buffer, int width, int height)
        {
            Buffer = buffer;
            Width = width;
            Height = height;
        }

        public byte[] Buffer { get; }

        public int Width { get; }

        public int Height { get; }
    }
}
