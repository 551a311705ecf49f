using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using SimHub.BitmapDisplay.Core;
using SimHub.BitmapDisplay.MMF;
using SimHub.BitmapDisplay.MMF.V2;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF;
using Xunit;

namespace SimHub.Tests.GraphicalDash
{
    /// <summary>
    /// A rendered frame goes the way the MMF outputs send it (RemoteGenericMMFManagerV2.SendBitmap):
    /// GenericMMFBitmapSender puts its pixels in the frame's shared memory, and the display service,
    /// asked to draw that shared memory, copies them into the render buffer of the display program's
    /// shared memory. The WPF drawing of the frame itself is not run here (no WPF under Mono).
    /// </summary>
    public class DisplayFrameToSharedMemoryTests
    {
        private const int Width = 8;
        private const int Height = 4;
        private const int FrameSize = Width * Height * 4;

        [Fact]
        public unsafe void RenderedFramePixelsReachTheDisplayProgramsSharedMemory()
        {
            var screenId = Guid.NewGuid().ToString("N");
            var headerSize = sizeof(MMFHeaderV2);
            // The display program creates its shared memory and asks for a render size.
            using (var display = MemoryMappedFile.CreateNew("SimHubDashRenderv2" + screenId, headerSize))
            using (var displayView = display.CreateViewAccessor(0, headerSize))
            {
                var request = new MMFHeaderV2 { RequestActive = true, RequestedRenderWidthPixels = Width, RequestedRenderHeightPixels = Height, ReadTimeout = 30 };
                displayView.Write(0, (byte)0);
                WriteHeader(displayView, request);

                var frameName = "SimHubBitmapDisplay" + Guid.NewGuid().ToString("N");
                using (var frameMemory = MemoryMappedFile.CreateNew(frameName, FrameSize))
                using (var frameView = frameMemory.CreateViewAccessor(0, FrameSize))
                {
                    byte* framePointer = null;
                    frameView.SafeMemoryMappedViewHandle.AcquirePointer(ref framePointer);
                    var proxy = new RemoteClassProxy<PipeBitmapDisplayServer, IBitmapDisplayService, PipeBitmapDisplayClient<GenericMMFServiceV2>>(false, false);
                    try
                    {
                        var connection = proxy.Service.ConnectToScreen(new ConnectRequest { screenId = screenId });
                        Assert.True(connection.Connected);
                        Assert.Equal(Width, connection.DisplayWidth);
                        Assert.Equal(Height, connection.DisplayHeight);

                        var frame = new byte[FrameSize];
                        for (var i = 0; i < frame.Length; i++)
                            frame[i] = (byte)(i * 7 + 1);

                        GenericMMFBitmapSender.SendBitmapToMMF(frame, Width, Height, false, (IntPtr)framePointer,
                            (source, length) => Buffer.MemoryCopy((void*)source, framePointer, FrameSize, length));
                        Assert.True(proxy.Service.Draw(new DrawRequest { MMFName = frameName }));

                        var header = ReadHeader(displayView);
                        Assert.Equal(1, header.LastFilledBuffer);
                        Assert.Equal(Width * 4, header.BytesPerRow);
                        var pixels = new byte[FrameSize];
                        displayView.ReadArray((long)Marshal.OffsetOf<MMFHeaderV2>(nameof(MMFHeaderV2.RenderBuffer1)), pixels, 0, FrameSize);
                        Assert.Equal(frame, pixels);
                        proxy.Service.CloseDisplay();
                    }
                    finally
                    {
                        proxy.Dispose();
                        frameView.SafeMemoryMappedViewHandle.ReleasePointer();
                    }
                }
            }
        }

        private static unsafe void WriteHeader(MemoryMappedViewAccessor view, MMFHeaderV2 header)
        {
            byte* p = null;
            view.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
            try
            {
                *(MMFHeaderV2*)(p + view.PointerOffset) = header;
            }
            finally
            {
                view.SafeMemoryMappedViewHandle.ReleasePointer();
            }
        }

        private static unsafe MMFHeaderV2 ReadHeader(MemoryMappedViewAccessor view)
        {
            byte* p = null;
            view.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
            try
            {
                return *(MMFHeaderV2*)(p + view.PointerOffset);
            }
            finally
            {
                view.SafeMemoryMappedViewHandle.ReleasePointer();
            }
        }
    }
}
