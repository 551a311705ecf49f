using System;
using System.IO.MemoryMappedFiles;
using SimHub.BitmapDisplay.AX206;
using SimHub.BitmapDisplay.Core;
using Xunit;

namespace SimHub.Tests.BitmapDisplay
{
    public class GenericMMFServiceTests
    {
        [Fact]
        public void DrawnFrameLandsInTheDisplaysSharedMemory()
        {
            // 800 × 480 pixels at 4 bytes each is 1,536,000 bytes.
            const int frameSize = 800 * 480 * 4;
            var screenId = Guid.NewGuid().ToString("N");
            // A unique map name keeps runs from opening each other's buffers.
            var frameName = "SimHubDashBuffer" + Guid.NewGuid();
            using (var frame = MemoryMappedFile.CreateNew(frameName, frameSize))
            using (var frameView = frame.CreateViewAccessor())
            {
                // Marking the first and last byte shows the whole frame was copied, not just its
                // start.
                frameView.Write(0, (byte)0x11);
                frameView.Write(frameSize - 1, (byte)0x99);

                var proxy = new RemoteClassProxy<PipeBitmapDisplayServer, IBitmapDisplayService, PipeBitmapDisplayClient<GenericMMFService>>(false, false);
                try
                {
                    var result = proxy.Service.ConnectToScreen(new ConnectRequest { screenId = screenId });
                    Assert.True(result.Connected);
                    // The display map is named from the requested screen id; the test opens it by
                    // that name below.
                    Assert.Equal("SimHubDashRender" + screenId, result.DisplayId);
                    Assert.Equal(800, result.DisplayWidth);

                    Assert.True(proxy.Service.Draw(new DrawRequest { MMFName = frameName }));

                    using (var display = MemoryMappedFile.OpenExisting(result.DisplayId))
                    using (var displayView = display.CreateViewAccessor(0, frameSize))
                    {
                        Assert.Equal(0x11, displayView.ReadByte(0));
                        Assert.Equal(0x99, displayView.ReadByte(frameSize - 1));
                    }
                    proxy.Service.CloseDisplay();
                }
                finally
                {
                    proxy.Dispose();
                }
            }
        }
    }
}
