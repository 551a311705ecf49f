using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DeviceDashWeb.ApiControllers
{
    /// <summary>
    /// A motion-JPEG answer: each picture the frame provider gives is sent as one JPEG part (at the
    /// quality the provider of quality gives) until the client goes away; then onEnd runs.
    /// Written from DashTemplatesController's use, in the manner of CaptureController's stream.
    /// </summary>
    public class MjpegStreamContent : IActionResult
    {
        private const string Boundary = "frame";
        private static readonly byte[] NewLine = Encoding.UTF8.GetBytes("\r\n");

        private readonly Func<CancellationToken, Task<Bitmap>> frameProvider;
        private readonly Action onEnd;
        private readonly Func<int> jpegQualityProvider;

        public MjpegStreamContent(Func<CancellationToken, Task<Bitmap>> frameProvider, Action onEnd, Func<int> jpegQualityProvider)
        {
            this.frameProvider = frameProvider;
            this.onEnd = onEnd;
            this.jpegQualityProvider = jpegQualityProvider;
        }

        public async Task ExecuteResultAsync(ActionContext context)
        {
            // With multipart/x-mixed-replace, each part replaces the previous picture on the
            // client. Every part starts with --frame.
            context.HttpContext.Response.ContentType = "multipart/x-mixed-replace;boundary=" + Boundary;
            var output = context.HttpContext.Response.Body;
            var token = context.HttpContext.RequestAborted;
            var encoder = Images.GetEncoder(ImageFormat.Jpeg);
            try
            {
                using (var ms = new MemoryStream())
                {
                    while (!token.IsCancellationRequested)
                    {
                        var bitmap = await frameProvider(token);
                        // One buffer is reused for every frame. SetLength(0) empties it before the
                        // next encode.
                        ms.SetLength(0);
                        using (var parameters = new EncoderParameters(1))
                        {
                            // Quality is read again for every frame, so a change applies from the
                            // next picture on.
                            parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, jpegQualityProvider());
                            bitmap.Save(ms, encoder, parameters);
                        }
                        // The header gives the encoded JPEG size before the bytes are written. The
                        // CRLF written after the bytes ends the part before the next boundary.
                        var head = Encoding.UTF8.GetBytes($"--{Boundary}\r\nContent-Type: image/jpg\r\nContent-Length: {ms.Length}\r\n\r\n");
                        await output.WriteAsync(head, 0, head.Length, token);
                        // GetBuffer can be longer than the data, so only the first ms.Length bytes
                        // are sent.
                        await output.WriteAsync(ms.GetBuffer(), 0, (int)ms.Length, token);
                        await output.WriteAsync(NewLine, 0, NewLine.Length, token);
                        await output.FlushAsync(token);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // onEnd runs however the loop ends: on a dropped client, a cancelled frame, or an
                // exception from the provider or the encoder.
                onEnd();
            }
        }
    }
}
