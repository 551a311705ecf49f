using System;
using System.IO.MemoryMappedFiles;
using SimHub.BitmapDisplay.AX206;
using SimHub.BitmapDisplay.Core;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF;
using Xunit;

namespace SimHub.Tests.GraphicalDash
{
    /// <summary>
    /// A rendered frame goes the way the MMF outputs send it (SendBitmap of the Remote*MMFManager classes):
    /// GenericMMFBitmapSender puts its pixels in the frame's shared memory, and the display service, asked
    /// to draw that shared memory, copies them into the shared memory that the display program reads. The
    /// WPF drawing of the frame (BitmapDisplayBase's renderer) is not run here: WPF does not run under Mono.
    /// </summary>
    public class DisplayFrameToSharedMemoryTests
    {
        private const int Width = 800;
        private const int Height = 480;
        private const int FrameSize = Width * Height * 4;

        [Fact]
        public unsafe void RenderedFramePixelsReachTheDisplayProgramsSharedMemory()
        {
            var frameName = "SimHubBitmapDisplay" + Guid.NewGuid().ToString("N");
            using (var frameMemory = MemoryMappedFile.CreateNew(frameName, FrameSize))
            using (var frameView = frameMemory.CreateViewAccessor(0, FrameSize))
            {
                byte* framePointer = null;
                frameView.SafeMemoryMappedViewHandle.AcquirePointer(ref framePointer);
                var proxy = new RemoteClassProxy<PipeBitmapDisplayServer, IBitmapDisplayService, PipeBitmapDisplayClient<GenericMMFService>>(false, false);
                try
                {
                    var connection = proxy.Service.ConnectToScreen(new ConnectRequest { screenId = Guid.NewGuid().ToString("N") });
                    Assert.True(connection.Connected);

                    var frame = new byte[FrameSize];
                    for (var i = 0; i < frame.Length; i++)
                        frame[i] = (byte)(i * 7 + i / 4096);

                    GenericMMFBitmapSender.SendBitmapToMMF(frame, Width, Height, false, (IntPtr)framePointer,
                        (source, length) => Buffer.MemoryCopy((void*)source, framePointer, FrameSize, length));
                    Assert.True(proxy.Service.Draw(new DrawRequest { MMFName = frameName }));

                    using (var display = MemoryMappedFile.OpenExisting(connection.DisplayId))
                    using (var displayView = display.CreateViewAccessor(0, FrameSize))
                    {
                        var pixels = new byte[FrameSize];
                        displayView.ReadArray(0, pixels, 0, FrameSize);
                        Assert.Equal(frame, pixels);
                    }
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
}
