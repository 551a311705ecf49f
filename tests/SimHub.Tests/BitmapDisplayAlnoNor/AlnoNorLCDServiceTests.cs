using System;
using System.IO.MemoryMappedFiles;
using SimHub.BitmapDisplay.AlnoNor;
using SimHub.BitmapDisplay.Core;
using SimHub.LibUsbNative;
using SimHub.Tests.BitmapDisplayDalratra;
using Xunit;

namespace SimHub.Tests.BitmapDisplayAlnoNor
{
    /// <summary>
    /// Tests in this collection run one at a time, because they swap the static LibUsbLibrary.Api.
    /// </summary>
    [Collection("LibUsbLibrary.Api")]
    public class AlnoNorLCDServiceTests
    {
        [Fact]
        public void RequestedScreenIsOpenedAndGetsTheFrame()
        {
            // 800 × 480 pixels at 2 bytes each is 768,000 bytes.
            const int frameSize = 800 * 480 * 2;
            var usb = new FakeScreenUsb(AlnoNorLCDService.AlnoNorVendorId, AlnoNorLCDService.AlnoNorProductId);
            // The previous API is kept and restored in finally so later tests get the real one
            // back.
            var previous = LibUsbLibrary.Api;
            LibUsbLibrary.Api = usb;
            var frameName = "SimHubDashBuffer" + Guid.NewGuid();
            try
            {
                using (var frame = MemoryMappedFile.CreateNew(frameName, frameSize))
                using (var frameView = frame.CreateViewAccessor())
                {
                    frameView.Write(frameSize - 1, (byte)0x77);
                    var proxy = new RemoteClassProxy<PipeBitmapDisplayServer, IBitmapDisplayService, PipeBitmapDisplayClient<AlnoNorLCDService>>(false, false);
                    try
                    {
                        var service = proxy.Service;
                        // An id the fake USB device does not report must not connect.
                        Assert.False(service.ConnectToScreen(new ConnectRequest { screenId = "other" }).Connected);

                        var result = service.ConnectToScreen(new ConnectRequest { screenId = "A1-A2-A3-A4-A5-A6-A7-A8" });
                        Assert.True(result.Connected);
                        Assert.Equal(new[] { "A1-A2-A3-A4-A5-A6-A7-A8" }, result.DiscoveredIds);
                        Assert.Equal((800, 480), (result.DisplayWidth, result.DisplayHeight));

                        Assert.True(service.Draw(new DrawRequest { MMFName = frameName }));
                        // The whole frame goes out as one bulk transfer, so its length and last
                        // byte match the buffer.
                        Assert.True(usb.Bulk.TryDequeue(out var sent));
                        Assert.Equal(frameSize, sent.Length);
                        Assert.Equal(0x77, sent[frameSize - 1]);
                        service.CloseDisplay();
                    }
                    finally
                    {
                        proxy.Dispose();
                    }
                }
            }
            finally
            {
                LibUsbLibrary.Api = previous;
            }
        }
    }
}
