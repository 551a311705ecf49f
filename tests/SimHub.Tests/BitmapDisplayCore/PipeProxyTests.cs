using System;
using System.Collections.Concurrent;
using System.Drawing;
using SimHub.BitmapDisplay.Core;
using Xunit;

namespace SimHub.Tests.BitmapDisplayCore
{
    public class PipeProxyTests
    {
        /// <summary>
        /// Stands in for a device's display service at the far end of the pipe.
        /// </summary>
        public class RecordingDisplayService : IBitmapDisplayService
        {
            /// <summary>
            /// Static because the pipe client makes the service and the test never holds that
            /// instance. Both tests add to it, so checks use Contains.
            /// </summary>
            public static readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();

            public event TouchChangeDelegate TouchChange;
            public event TouchPointsChangeDelegate TouchPointsChange;
            public event CommandTriggeredDelegate CommandTriggered;
            public event MessageDelegate LoggingMessage;
            public event EventHandler HostShutdownRequested;

            public ConnectionResult ConnectToScreen(ConnectRequest request)
            {
                Calls.Enqueue("connect " + request.screenId);
                // DisplayWidth is checked on the near side to show that result fields cross the
                // pipe.
                return new ConnectionResult { Connected = true, DisplayId = request.screenId, DisplayWidth = 800 };
            }

            public bool Draw(DrawRequest drawRequest)
            {
                Calls.Enqueue("draw " + drawRequest.MMFName + " " + drawRequest.FlipDisplay);
                return true;
            }

            public bool PollTouch()
            {
                // This is raised on the far side, and the near side sees it only after it crosses
                // back, so the test waits up to 5 s for it.
                TouchChange?.Invoke(new Point(3, 4));
                return true;
            }

            /// <summary>
            /// Throws so the test can see a service fault come back as an exception that carries
            /// its message.
            /// </summary>
            public bool SetBrightness(int brightness) => throw new InvalidOperationException("no backlight " + brightness);

            public bool ClearScreen() => true;
            public bool CloseDisplay() => true;
            public bool SendLeds(Color[] colors) => true;
            public void ShutdownRemoteProcess() { }
            public bool IsOpen() => true;
            public bool NoPicture() => false;
        }

        private static RemoteClassProxy<PipeBitmapDisplayServer, IBitmapDisplayService, PipeBitmapDisplayClient<RecordingDisplayService>> Open()
        {
            return new RemoteClassProxy<PipeBitmapDisplayServer, IBitmapDisplayService, PipeBitmapDisplayClient<RecordingDisplayService>>(false, false);
        }

        [Fact]
        public void DrawRequestCrossesThePipeAndTouchComesBack()
        {
            var proxy = Open();
            try
            {
                var touched = new BlockingCollection<Point?>();
                proxy.Service.TouchChange += p => touched.Add(p);

                var result = proxy.Service.ConnectToScreen(new ConnectRequest { screenId = "S1" });
                Assert.True(result.Connected);
                Assert.Equal(800, result.DisplayWidth);
                Assert.True(proxy.Service.Draw(new DrawRequest { MMFName = "frame1", FlipDisplay = true }));
                Assert.Contains("draw frame1 True", RecordingDisplayService.Calls);

                Assert.True(proxy.Service.PollTouch());
                Assert.True(touched.TryTake(out var point, 5000));
                Assert.Equal(new Point(3, 4), point);
            }
            finally
            {
                proxy.Dispose();
            }
        }

        [Fact]
        public void ServiceFaultsComeBackAsExceptionsAndALostServiceIsReported()
        {
            var proxy = Open();
            // Taken before Dispose so that it can still be called after the proxy is gone.
            var service = proxy.Service;
            try
            {
                var e = Assert.Throws<PipeServerBaseRemoteServiceException>(() => service.SetBrightness(7));
                Assert.Contains("no backlight 7", e.Message);
            }
            finally
            {
                proxy.Dispose();
            }
            // A call made after Dispose throws the lost-service exception.
            Assert.Throws<PipeServerBaseRemoteServiceLostException>(() => service.Draw(new DrawRequest()));
        }
    }
}
