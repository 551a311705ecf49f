using System.Runtime.InteropServices;

namespace SimHub.BitmapDisplay.MMF.V3
{
    /// <summary>
    /// The render block of one V3 device, named by its index entry: the V2 frame exchange plus up
    /// to four touch contacts and the LED colors. Packed, with one-byte flags, so pointer offsets
    /// and Marshal.OffsetOf agree.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MMFHeaderV3
    {
        public const int MaxRenderWidthPixels = 1920;
        public const int MaxRenderHeightPixels = 1080;
        public const int MaxLeds = 256;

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
        public int DisplayBrightness;
        public MMFTouchPoint Cursor1;
        public MMFTouchPoint Cursor2;
        public MMFTouchPoint Cursor3;
        public MMFTouchPoint Cursor4;
        public int LedsCount;
        public int LedsWriteCount;
        /// <summary>
        /// One ARGB value per LED.
        /// </summary>
        public MMFLeds Leds;
        public MMFRenderBuffer RenderBuffer1;
        public MMFRenderBuffer RenderBuffer2;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MMFTouchPoint
    {
        [MarshalAs(UnmanagedType.U1)] public bool CursorPressed;
        public int CursorCoordinatesX;
        public int CursorCoordinatesY;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct MMFLeds
    {
        public fixed int Colors[MMFHeaderV3.MaxLeds];
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct MMFRenderBuffer
    {
        public fixed byte Data[MMFHeaderV3.MaxRenderWidthPixels * MMFHeaderV3.MaxRenderHeightPixels * 4];
        public int UpdateCount;
    }

    /// <summary>
    /// The index block of a hardware family ("SimHubDashIndexV3" + family id): ten device entries
    /// in a row.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MMFDeviceIndex
    {
        public DeviceEntry DeviceEntry0;
        public DeviceEntry DeviceEntry1;
        public DeviceEntry DeviceEntry2;
        public DeviceEntry DeviceEntry3;
        public DeviceEntry DeviceEntry4;
        public DeviceEntry DeviceEntry5;
        public DeviceEntry DeviceEntry6;
        public DeviceEntry DeviceEntry7;
        public DeviceEntry DeviceEntry8;
        public DeviceEntry DeviceEntry9;
    }

    /// <summary>
    /// The commands a V3 device sends; the same values as V2.
    /// </summary>
    public enum Action
    {
        Unset = 0,
        RotaryCW = 1,
        RotaryCCW = 2,
        RotaryPress = 3,
        RotaryLongPress = 4,
        BarChanged = 5,
        PreviousPage = 6,
        NextPage = 7,
        SelectPage = 8,
        BarPress = 9,
        BarLongPress = 10,
        Sleep = 11,
        Wake = 12
    }
}
