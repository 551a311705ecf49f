/*
 * Streams the primary monitor's screen to a client as MJPEG over HTTP. The capture endpoint checks
 * a GUID against the screen capture settings and returns a MjpegStreamCaptureContent, whose
 * ExecuteResultAsync sets the multipart content type and then blocks until either the client
 * disconnects or a failed write cancels an internal token. Meanwhile a Feeder subscribed to the
 * capture's BitmapCaptureReady event encodes each frame as JPEG into a reused memory stream and
 * writes it as one multipart part. Frames that arrive while another is still being written are
 * dropped, and the capture target is disposed once the stream ends.
 */
using Microsoft.AspNetCore.Mvc;
using static SimHub.Logging;
using SimHub.Plugins.ScreenCapture;
using SimHub.ScreenCapture;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TaltaZa.Extensions;
using TaltaZa.MonitorExtendedInfos;
using Encoder = System.Drawing.Imaging.Encoder;

namespace SimHub.Plugins.Web.Controllers
{
    public class CaptureController : Controller
    {
        /// <summary>
        /// Answers 404 unless the auth GUID passes the settings' validity check. Otherwise it
        /// starts a bitmap capture of the primary monitor, limited to the configured target area,
        /// and hands it to the streaming result, which disposes it when the stream ends.
        /// </summary>
        [Route("/MonitorCapture")]
        public async Task<IActionResult> RemoteRenderPicture(Guid auth)
        {
            if (ScreenCaptureSettings.GetInstance().IsValid(auth))
            {
                var target = ScreenCaptureFactory.Instance.CreateBitmapCapture(MonitorHelper.AttachedMonitors.FirstOrDefault(i => i.IsPrimary).DeviceName, 60, ScreenCaptureSettings.GetInstance().TargetArea, true);
                return new MjpegStreamCaptureContent(target);
            }
            else
                return NotFound();
        }
    }

    public class MjpegStreamCaptureContent : IActionResult
    {
        private static readonly string _boundary = "frame";
        /// <summary>
        /// Each frame is one part of a multipart/x-mixed-replace response, so a browser replaces
        /// the image as each part arrives; parts begin with "--frame".
        /// </summary>
        private static readonly string _contentType = "multipart/x-mixed-replace;boundary=" + _boundary;
        private static readonly byte[] _newLine = Encoding.UTF8.GetBytes("\r\n");

        /// <summary>
        /// Supplies the JPEG quality for each frame; the constructor fixes it at 80.
        /// </summary>
        private readonly Func<int> jpegQualityProvider;
        private readonly ImageCodecInfo jpgEncoder;
        private Encoder QualityEncoder;
        public BitmapCaptureTarget BitmapCaptureTarget { get; }

        public MjpegStreamCaptureContent(BitmapCaptureTarget bitmapCaptureTarget)
        {
            jpegQualityProvider = () => 80;
            BitmapCaptureTarget = bitmapCaptureTarget;
        }

        /// <summary>
        /// Holds the request open until the linked token fires. That happens either through the
        /// connection's RequestAborted token when the client leaves or through the internal source
        /// that the Feeder cancels after a failed write. WaitOne blocks the thread instead of
        /// awaiting.
        /// </summary>
        public async Task ExecuteResultAsync(ActionContext context)
        {
            Current.Info("Starting capture stream for dashboards");
            context.HttpContext.Response.ContentType = _contentType;

            var outputStream = context.HttpContext.Response.Body;
            var connectionToken = context.HttpContext.RequestAborted;

            // The internal source is what lets the Feeder end the request from inside its event
            // handler.
            var internalTokenSource = new CancellationTokenSource();
            var internaltoken = internalTokenSource.Token;
            using (var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(internaltoken, connectionToken))
            {
                try
                {
                    var cancellationToken = linkedTokenSource.Token;
                    // The feeder stays reachable through its subscription to the capture's event,
                    // not through this local variable.
                    var feeder = new Feeder(BitmapCaptureTarget, outputStream, cancellationToken, jpegQualityProvider, internalTokenSource);
                    cancellationToken.WaitHandle.WaitOne();
                }
                catch (TaskCanceledException)
                {
                }
                finally
                {
                    Current.Info("Stopping capture stream for dashboards");
                    // Runs on every exit path, so the capture is released both when the client
                    // leaves and when a write fails.
                    BitmapCaptureTarget.Dispose();
                }
            }
        }

        /// <summary>
        /// Turns capture events into multipart frames on the response stream and holds all of the
        /// per-stream encoding state.
        /// </summary>
        private class Feeder
        {
            private readonly ImageCodecInfo jpgEncoder;
            private readonly Encoder QualityEncoder = Encoder.Quality;
            private BitmapCaptureTarget bitmapCaptureTarget;
            private Stream outputStream;
            private CancellationToken cancellationToken;
            private readonly Func<int> jpegQualityProvider;
            private readonly CancellationTokenSource internalTokenSource;
            private EncoderParameters jpegEncoderParameters;
            private EncoderParameter jpegEncoderParameter;
            /// <summary>
            /// Set while a frame is being encoded and written, so frames that arrive meanwhile are
            /// skipped and at most one write runs at a time. It is not cleared once cancellation is
            /// seen, so every later event returns at once.
            /// </summary>
            private bool isprocessing;

            /// <summary>
            /// Reused for every frame: only its position is reset, so the buffer keeps the size of
            /// the largest frame so far.
            /// </summary>
            MemoryStream ms = new MemoryStream();

            public Feeder(BitmapCaptureTarget bitmapCaptureTarget, Stream outputStream, CancellationToken internaltoken, Func<int> jpegQualityProvider, CancellationTokenSource internalTokenSource)
            {
                jpgEncoder = Images.GetEncoder(ImageFormat.Jpeg);
                jpegEncoderParameters = new EncoderParameters(1);
                // This initial quality of 90 is replaced before each frame by the provider's
                // value.
                jpegEncoderParameter = new EncoderParameter(QualityEncoder, 90L);
                jpegEncoderParameters.Param[0] = jpegEncoderParameter;

                this.bitmapCaptureTarget = bitmapCaptureTarget;
                this.outputStream = outputStream;
                cancellationToken = internaltoken;
                this.jpegQualityProvider = jpegQualityProvider;
                this.internalTokenSource = internalTokenSource;
                bitmapCaptureTarget.BitmapCaptureReady += BitmapCaptureTarget_BitmapCaptureReady;
            }

            private async void BitmapCaptureTarget_BitmapCaptureReady(object sender, BitmapCaptureReadyEventArgs e)
            {
                if (isprocessing) return;
                isprocessing = true;
                if (cancellationToken.IsCancellationRequested)
                    return;

                var msg = e.Bitmap;

                // Rewinding makes Position after Save equal the encoded size. For example, a
                // 45,000-byte JPEG leaves Position at 45000, which becomes the Content-Length and
                // the number of bytes written.
                ms.Position = 0;
                jpegEncoderParameter?.Dispose();
                // Rebuilt for every frame, after disposing the previous one, so a new value from
                // the quality provider takes effect on the next frame.
                jpegEncoderParameter = new EncoderParameter(QualityEncoder, jpegQualityProvider());

                jpegEncoderParameters.Param[0] = jpegEncoderParameter;

                try
                {
                    msg.Save(ms, jpgEncoder, jpegEncoderParameters);
                }
                catch (Exception)
                {
                    // A frame that fails to encode is dropped, and the flag is cleared so the next
                    // frame is tried.
                    isprocessing = false;
                    return;
                }
                long len = ms.Position;


                var headBytes = Encoding.UTF8.GetBytes($"--{_boundary}\r\nContent-Type: image/jpg\r\nContent-Length: {len}\r\n\r\n");
                try
                {
                    await outputStream.WriteAsync(headBytes, 0, headBytes.Length, cancellationToken);
                    ms.Position = 0;
                    // GetBuffer exposes the whole underlying array, which can be longer than this
                    // frame, so only len bytes are written.
                    await outputStream.WriteAsync(ms.GetBuffer(), 0, (int)len);
                    await outputStream.WriteAsync(_newLine, 0, _newLine.Length, cancellationToken);
                    await outputStream.FlushAsync(cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Any write failure, including a disconnected client, cancels the internal
                    // source, which releases the wait in ExecuteResultAsync.
                    internalTokenSource.Cancel();
                    return;
                }
                catch (ObjectDisposedException)
                {
                    internalTokenSource.Cancel();
                    return;
                }
                catch (Exception)
                {
                    internalTokenSource.Cancel();
                    return;
                }
                if (cancellationToken.IsCancellationRequested)
                    return;
                isprocessing = false;
            }
        }
    }
}
