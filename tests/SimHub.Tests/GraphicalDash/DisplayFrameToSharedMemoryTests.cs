using System;
using System.Drawing;
using System.IO.MemoryMappedFiles;
using SimHub.BitmapDisplay.AX206;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using Xunit;

namespace SimHub.Tests.GraphicalDash
{
    /// <summary>
    /// A rendered frame goes the way the bitmap screens send it: RemoteDisplayManagerBase opens the display
    /// service (here the generic shared-memory one, behind its pipe proxy), creates the frame's shared memory,
    /// and on SendBitmap (what BitmapDisplayBase's render loop calls with the renderer's bitmap) writes the
    /// pixels there and asks the service to draw; the service copies them into the shared memory that the
    /// display program reads. The renderer's drawing (an offline browser) is not run here.
    /// </summary>
    public class DisplayFrameToSharedMemoryTests
    {
        private const int Width = 800;
        private const int Height = 480;
        private const int FrameSize = Width * Height * 4;

        private class ScreenSettings : BitmapDisplaySettings<ScreenSettings>
        {
            public override BitmapDisplayBase CreateManagerInstance() => new ScreenManager(this);
        }

        /// <summary>A screen of the generic shared-memory kind, sending as RemoteGenericMMFManager does.</summary>
        private class ScreenManager : RemoteDisplayManagerBase<GenericMMFService, ScreenSettings, object>
        {
            public ScreenManager(ScreenSettings settings) : base(Width, Height, "MMF", settings, 300, 25)
            {
            }

            public override int GetBufferSize(object displayinfo) => FrameSize;

            protected override Size GetCurrentSize(object model) => new Size(Width, Height);

            protected override unsafe void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
            {
                fixed (byte* source = bmp)
                {
                    SetMMFContent((IntPtr)source, width * height * 4);
                }
                Draw();
            }

            public void Open() => OpenDisplay();

            public bool IsOpen => IsLCDOpen();

            public void Send(byte[] frame) => SendBitmap(frame, Width, Height, false);

            public void Close() => CloseDisplay();
        }

        [Fact]
        public void RenderedFramePixelsReachTheDisplayProgramsSharedMemory()
        {
            var settings = new ScreenSettings { Enabled = false, AttachToSpecificId = true, RequestedId = Guid.NewGuid().ToString("N") };
            var screen = (ScreenManager)settings.CreateManagerInstance();
            try
            {
                screen.Open();
                Assert.True(screen.IsOpen);

                var frame = new byte[FrameSize];
                for (var i = 0; i < frame.Length; i++)
                    frame[i] = (byte)(i * 7 + i / 4096);
                screen.Send(frame);

                using (var display = MemoryMappedFile.OpenExisting(screen.ConnectedId))
                using (var displayView = display.CreateViewAccessor(0, FrameSize))
                {
                    var pixels = new byte[FrameSize];
                    displayView.ReadArray(0, pixels, 0, FrameSize);
                    Assert.Equal(frame, pixels);
                }
            }
            finally
            {
                screen.Close();
            }
            Assert.False(screen.IsOpen);
        }
    }
}
