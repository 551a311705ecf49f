using System.Runtime.InteropServices;

namespace SimHub.BitmapDisplay.MMF.V2
{
    /// <summary>
    /// The render block shared with the display program: the display program creates it under
    /// "SimHubDashRenderv2" + screen id, asks for frames (RequestActive, the requested size,
    /// ReadCount) and reads them from the render buffers that SimHub fills. Packed, with one-byte
    /// flags, so pointer offsets and Marshal.OffsetOf agree.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MMFHeaderV2
    {
        /// <summary>
        /// The largest frame a render buffer holds, in pixels of 4 bytes.
        /// </summary>
        public const int MaxRenderWidthPixels = 1920;
        public const int MaxRenderHeightPixels = 1080;

        [MarshalAs(UnmanagedType.U1)] public bool SimHubConnected;
        [MarshalAs(UnmanagedType.U1)] public bool RequestActive;
        [MarshalAs(UnmanagedType.U1)] public bool RequestDoubleBuffer;
        public int RequestedRenderWidthPixels;
        public int RequestedRenderHeightPixels;
        /// <summary>
        /// Seconds without a new read before drawing fails; 0 means 5.
        /// </summary>
        public int ReadTimeout;
        public int ReadCount;
        public int WriteCount;
        public int BufferCurrentlyWritten;
        public int LastFilledBuffer;
        public int RenderedWidthPixels;
        public int RenderedHeightPixels;
        public int BytesPerRow;
        public int RenderedDataSize;
        public int Brightness;
        [MarshalAs(UnmanagedType.U1)] public bool CursorPressed;
        public int CursorCoordinatesX;
        public int CursorCoordinatesY;
        public MMFRenderBuffer RenderBuffer1;
        public MMFRenderBuffer RenderBuffer2;
    }

    /// <summary>
    /// One frame, BGRA rows from the top, then how many times it was filled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct MMFRenderBuffer
    {
        public fixed byte Data[MMFHeaderV2.MaxRenderWidthPixels * MMFHeaderV2.MaxRenderHeightPixels * 4];
        public int UpdateCount;
    }
}
