/*
 * Captures one monitor continuously on a background thread started by the constructor, using DXGI
 * desktop duplication through SharpDX. Each frame is copied into a full-size texture and shrunk on
 * the GPU by generating mipmaps. A smaller mip level is then copied into a CPU-readable staging
 * texture and from there, row by row, into one reused GDI bitmap. The bitmap goes to
 * BitmapCaptureReady, and when CaptureReady is set a quality-75 JPEG of it goes there too, both on
 * the capture thread. Frames are paced to TargetFrameRate; a failure other than a frame timeout is
 * logged and the whole pipeline is rebuilt after a one-second pause.
 */
using Newtonsoft.Json;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using MapFlags = SharpDX.Direct3D11.MapFlags;

namespace GameReaderCommon.Replays
{
    public class ScreenCapture : IDisposable
    {
        private IntPtr desktopHandle;
        private IntPtr shellHandle;

        /// <summary>
        /// Called on the capture thread with the JPEG bytes of each frame; JPEG encoding only
        /// happens while this is non-null.
        /// </summary>
        public Action<byte[]> CaptureReady;
        /// <summary>
        /// Called on the capture thread with the same Bitmap instance every frame. The next frame
        /// overwrites its pixels and it is disposed when the pipeline ends, so a handler that keeps
        /// the image must copy it.
        /// </summary>
        public Action<Bitmap> BitmapCaptureReady;


        private Thread captureThread;

        /// <summary>
        /// Mip level read for output: 2 gives quarter size, 1 gives half size. The staging size is
        /// width / 4 for 2 and width / 2 for any other value, so only 1 and 2 match it.
        /// </summary>
        private readonly int downscale;

        /// <summary>
        /// Windows display device name of the output to capture. With null, the first output of the
        /// first adapter is used.
        /// </summary>
        private readonly string deviceName;

        /// <summary>
        /// The capture thread starts at once, so handlers assigned after construction may miss the
        /// first frames.
        /// </summary>
        public ScreenCapture(int TargetFrameRate, int downscale = 2, string deviceName = null)
        {
            this.TargetFrameRate = TargetFrameRate;
            this.downscale = downscale;
            this.deviceName = deviceName;
            captureThread = new Thread(CaptureWorker);
            captureThread.Start();
        }

        /// <summary>
        /// The outer loop builds the capture pipeline and runs it. When anything throws, it logs,
        /// sleeps a second and builds the pipeline again, until Exit is set.
        /// </summary>
        private void CaptureWorker()
        {
            bool justStarted = true;
            while (!Exit)
            {
                try
                {
                    // Encoder settings are created once per pipeline build and reused for every
                    // frame of it.
                    var jpegInfo = GetEncoderInfo("image/jpeg");
                    System.Drawing.Imaging.Encoder qualityEncoder = System.Drawing.Imaging.Encoder.Quality;
                    using (var encoderParams = new EncoderParameters(1))
                    {
                        using (var qualityEncoderParameter = new EncoderParameter(qualityEncoder, 75L))
                        {
                            encoderParams.Param[0] = qualityEncoderParameter;

                            using (var factory = new Factory1())
                            {
                                Adapter1 adapter = null;
                                int outputIndex = 0;
                                // A named display is looked up on every adapter; without a name,
                                // or when none matches, the first output is taken as below.
                                foreach (var candidate in deviceName == null ? new Adapter1[0] : factory.Adapters1)
                                {
                                    // Index of the first output on this adapter whose device name
                                    // matches; the adapter == null check keeps the first adapter
                                    // that has a match.
                                    var found = Array.FindIndex(candidate.Outputs, o => o.Description.DeviceName == deviceName);
                                    if (found >= 0 && adapter == null)
                                    {
                                        adapter = candidate;
                                        outputIndex = found;
                                    }
                                }
                                // Fallback when no name matched: if the first adapter has no
                                // outputs attached, the second adapter is used, else the first. In
                                // both cases outputIndex stays 0.
                                if (adapter == null && factory.Adapters1[0].Outputs.Length == 0)
                                {
                                    adapter = factory.Adapters1[1];
                                }
                                else if (adapter == null)
                                {
                                    adapter = factory.Adapters1[0];
                                }
                                SimHub.Logging.Current.Info($"[ScreenCapture] Starting capture on adapter {adapter.Description.Description}");

                                using (var device = new SharpDX.Direct3D11.Device(adapter))
                                {
                                    using (var output = adapter.GetOutput(outputIndex))
                                    {
                                        SimHub.Logging.Current.Info($"[ScreenCapture] Starting capture on device {output.Description.DeviceName}, {output.Description.DesktopBounds}");

                                        using (var output1 = output.QueryInterface<Output1>())
                                        {

                                            // Pixel size of the output's desktop area, read once
                                            // per pipeline, e.g. 1920x1080.
                                            int width = output.Description.DesktopBounds.Right - output.Description.DesktopBounds.Left;
                                            int height = output.Description.DesktopBounds.Bottom - output.Description.DesktopBounds.Top;

                                            // Divisor for the CPU-side size, tied to the mip level
                                            // copied later: level 2 of 1920x1080 is 480x270, and
                                            // level 1 is 960x540.
                                            int mipmapsLevelAvailable = downscale == 2 ? 4 : 2;

                                            // CPU-readable copy target at the reduced size with a
                                            // single level, so it can be mapped after the GPU
                                            // copy.
                                            Texture2DDescription screenTextureDesc = new Texture2DDescription
                                            {
                                                CpuAccessFlags = CpuAccessFlags.Read,
                                                BindFlags = BindFlags.None,
                                                Format = Format.B8G8R8A8_UNorm,
                                                Width = width / mipmapsLevelAvailable,
                                                Height = height / mipmapsLevelAvailable,
                                                OptionFlags = ResourceOptionFlags.None,
                                                MipLevels = 1,
                                                ArraySize = 1,
                                                SampleDescription = { Count = 1, Quality = 0 },
                                                Usage = ResourceUsage.Staging
                                            };

                                            // Full-size GPU texture with three mip levels.
                                            // GenerateMips needs both the shader-resource and
                                            // render-target bind flags plus the GenerateMipMaps
                                            // option.
                                            Texture2DDescription mipsTextureDesc = new Texture2DDescription
                                            {
                                                CpuAccessFlags = CpuAccessFlags.None,
                                                BindFlags = BindFlags.ShaderResource | BindFlags.RenderTarget,
                                                Format = Format.B8G8R8A8_UNorm,
                                                Width = width,
                                                Height = height,
                                                OptionFlags = ResourceOptionFlags.GenerateMipMaps,
                                                MipLevels = 3,
                                                ArraySize = 1,
                                                SampleDescription = { Count = 1, Quality = 0 },
                                                Usage = ResourceUsage.Default
                                            };

                                            SimHub.Logging.Current.Info("[ScreenCapture] Creating main texture");
                                            using (var stagingTexture2D = new Texture2D(device, screenTextureDesc))
                                            {
                                                SimHub.Logging.Current.Info("[ScreenCapture] Creating mipsTexture");
                                                using (var mipsTexture = new Texture2D(device, mipsTextureDesc))
                                                {
                                                    SimHub.Logging.Current.Info("[ScreenCapture] Creating mips texture view");
                                                    using (var mipsShaderResourceView = new ShaderResourceView(device, mipsTexture))
                                                    {
                                                        SimHub.Logging.Current.Info("[ScreenCapture] Duplicating output");
                                                        // Desktop duplication of the chosen output on this
                                                        // device; each frame arrives as a GPU texture.
                                                        using (var duplicatedOutput = output1.DuplicateOutput(device))
                                                        {

                                                            SimHub.Logging.Current.Info("[ScreenCapture] Creating bitmap");
                                                            // One bitmap serves the whole pipeline. Its 32bpp
                                                            // ARGB in-memory byte order matches B8G8R8A8, so
                                                            // rows can be copied byte for byte.
                                                            using (var bitmap = new Bitmap(width / mipmapsLevelAvailable, height / mipmapsLevelAvailable, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                                                            {
                                                                SimHub.Logging.Current.Info("[ScreenCapture] Starting capture");
                                                                var nbCaptures = 0;
                                                                while (!Exit)
                                                                {
                                                                    // Start time of this iteration, used by the
                                                                    // frame-rate sleep at the end.
                                                                    var frameStart = DateTime.Now;
                                                                    nbCaptures++;
                                                                    try
                                                                    {
                                                                        SharpDX.DXGI.Resource screenResource = null;
                                                                        bool frameAcquired = false;
                                                                        try
                                                                        {
                                                                            if(justStarted) SimHub.Logging.Current.Info("[ScreenCapture] AcquireNextFrame");
                                                                            // Waits up to 10000 ms for a new desktop frame; a
                                                                            // timeout comes out as a SharpDXException that is
                                                                            // handled below.
                                                                            duplicatedOutput.AcquireNextFrame(10000, out var duplicateFrameInformation, out screenResource);
                                                                            // Set only after a successful acquire, so the
                                                                            // finally block releases only a frame that is
                                                                            // actually held.
                                                                            frameAcquired = true;

                                                                            if (nbCaptures > 0)
                                                                            {
                                                                                if(justStarted) SimHub.Logging.Current.Info("[ScreenCapture] CopySubresourceRegion from screenTexture2D to smallerTexture");
                                                                                using (var screenTexture2D = screenResource.QueryInterface<Texture2D>())
                                                                                {
                                                                                    // Copies the full frame into level 0 of mipsTexture;
                                                                                    // GenerateMips then fills levels 1 and 2 from it.
                                                                                    device.ImmediateContext.CopySubresourceRegion(screenTexture2D, 0, null, mipsTexture, 0);
                                                                                }
                                                                                if(justStarted) SimHub.Logging.Current.Info("[ScreenCapture] GenerateMips");
                                                                                device.ImmediateContext.GenerateMips(mipsShaderResourceView);


                                                                                if(justStarted) SimHub.Logging.Current.Info("[ScreenCapture] CopySubresourceRegion from smallerTexture to stagingTexture");
                                                                                // Copies mip level downscale into the staging
                                                                                // texture. Level sizes are floor(size / 2^level),
                                                                                // which equals width / mipmapsLevelAvailable for
                                                                                // downscale 1 or 2.
                                                                                device.ImmediateContext.CopySubresourceRegion(mipsTexture, downscale, null, stagingTexture2D, 0);
                                                                                if(justStarted) SimHub.Logging.Current.Info("[ScreenCapture] MapSubresource from stagingTexture");
                                                                                // Get the desktop capture texture
                                                                                var mapSource = device.ImmediateContext.MapSubresource(stagingTexture2D, 0, SharpDX.Direct3D11.MapMode.Read, MapFlags.None);
                                                                                // The whole reduced image, e.g. 0, 0, 480, 270.
                                                                                var boundsRect = new System.Drawing.Rectangle(0, 0, width / mipmapsLevelAvailable, height / mipmapsLevelAvailable);
                                                                                // Copy pixels from screen capture Texture to GDI bitmap
                                                                                var mapDest = bitmap.LockBits(boundsRect, ImageLockMode.WriteOnly, bitmap.PixelFormat);
                                                                                // Rows are padded differently on each side: the
                                                                                // mapped texture advances by RowPitch and the bitmap
                                                                                // by Stride. Each row is therefore copied on its own
                                                                                // with width * 4 bytes, e.g. 480 * 4 = 1920.
                                                                                var sourcePtr = mapSource.DataPointer;
                                                                                var destPtr = mapDest.Scan0;
                                                                                for (int y = 0; y < height / mipmapsLevelAvailable; y++)
                                                                                {
                                                                                    // Copy a single line 
                                                                                    SharpDX.Utilities.CopyMemory(destPtr, sourcePtr, width / mipmapsLevelAvailable * 4);

                                                                                    // Advance pointers
                                                                                    sourcePtr = IntPtr.Add(sourcePtr, mapSource.RowPitch);
                                                                                    destPtr = IntPtr.Add(destPtr, mapDest.Stride);
                                                                                }
                                                                                // Release source and dest locks
                                                                                bitmap.UnlockBits(mapDest);
                                                                                // Unmapped only after the copy, since DataPointer is
                                                                                // valid only while the staging texture is mapped.
                                                                                device.ImmediateContext.UnmapSubresource(stagingTexture2D, 0);
                                                                                // Raised before any JPEG encoding, so bitmap
                                                                                // handlers get the frame even when CaptureReady is
                                                                                // null.
                                                                                BitmapCaptureReady?.Invoke(bitmap);
                                                                                if (CaptureReady != null)
                                                                                {
                                                                                    // Save the output
                                                                                    using (var jpgMemoryStream = new MemoryStream())
                                                                                    {
                                                                                        // Encodes with the JPEG codec and the quality-75
                                                                                        // parameters built for this pipeline.
                                                                                        bitmap.Save(jpgMemoryStream, jpegInfo, encoderParams);
                                                                                        // Delivery is skipped once Dispose has asked the
                                                                                        // thread to stop.
                                                                                        if (!Exit)
                                                                                        {
                                                                                            CaptureReady?.Invoke(jpgMemoryStream.ToArray());
                                                                                        }
                                                                                    }
                                                                                }

                                                                                // After the first complete frame, step-by-step
                                                                                // logging stops.
                                                                                justStarted = false;
                                                                            }
                                                                        }
                                                                        finally
                                                                        {
                                                                            // ReleaseFrame must run on every path once a frame
                                                                            // was acquired, including failures. Otherwise the next
                                                                            // AcquireNextFrame fails because the previous frame is
                                                                            // still held.
                                                                            screenResource?.Dispose();
                                                                            if (frameAcquired) duplicatedOutput?.ReleaseFrame();
                                                                        }
                                                                    }
                                                                    catch (SharpDX.SharpDXException e)
                                                                    {
                                                                        // A timeout only means no new frame arrived in time,
                                                                        // and the loop carries on. Any other DXGI error goes
                                                                        // to the outer catch, which rebuilds the pipeline
                                                                        // and rereads the output size.
                                                                        if (e.ResultCode.Code != SharpDX.DXGI.ResultCode.WaitTimeout.Result.Code)
                                                                        {
                                                                            throw e;
                                                                        }
                                                                    }

                                                                    // Returning leaves every using block, which disposes
                                                                    // the bitmap, duplication, views, textures, device,
                                                                    // output and factory.
                                                                    if(Exit)
                                                                    {
                                                                        return ;
                                                                    }

                                                                    // Sleeps for the rest of the frame budget, never a
                                                                    // negative time. At 20 fps the budget is 50 ms, so a
                                                                    // 12 ms frame sleeps 38 ms, and a frame slower than
                                                                    // the budget does not sleep.
                                                                    Thread.Sleep((int)Math.Max(0d, 1000d / TargetFrameRate - (DateTime.Now - frameStart).TotalMilliseconds));
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    // Logged and swallowed; the outer loop then waits and rebuilds.
                    SimHub.Logging.Current.Error($"Error while capturing monitor : {e.ToString()}");
                }
                // A rebuilt pipeline does not repeat the step-by-step logging.
                justStarted = false;
                //wait a second to see if recording has start again
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Field order matches the Win32 RECT that GetWindowRect fills, and sequential layout keeps
        /// that order when marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECTex
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll", SetLastError = false)] private static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll", SetLastError = false)] private static extern IntPtr GetDesktopWindow();
        [DllImport("user32.dll", SetLastError = false)] private static extern IntPtr GetShellWindow();
        [DllImport("user32.dll", SetLastError = true)] private static extern int GetWindowRect(IntPtr hwnd, out RECTex rc);

        /// <summary>
        /// Returns true when the foreground window, other than the desktop and shell windows, has
        /// exactly the width and height of the screen it is on. Otherwise it returns
        /// runningFullScreen unchanged. Each call stores the desktop and shell handles in fields.
        /// </summary>
        private bool IsFullScreen(bool runningFullScreen)
        {
            desktopHandle = GetDesktopWindow();
            shellHandle = GetShellWindow();
            IntPtr handle = GetForegroundWindow();
            if (!handle.Equals(IntPtr.Zero))
            {
                if (!handle.Equals(desktopHandle) && !handle.Equals(shellHandle))
                {
                    RECTex appBounds;
                    Rectangle screenBounds;
                    GetWindowRect(handle, out appBounds);
                    // determine if window is fullscreen
                    screenBounds = System.Windows.Forms.Screen.FromHandle(handle).Bounds;
                    // Only sizes are compared, not positions, e.g. a 1920x1080 window against a
                    // 1920x1080 screen.
                    if ((appBounds.Bottom - appBounds.Top) == screenBounds.Height && (appBounds.Right - appBounds.Left) == screenBounds.Width)
                    {
                        runningFullScreen = true;
                    }
                }
            }
            return runningFullScreen;
        }

        /// <summary>
        /// Set only by Dispose. The capture thread checks it between frames and before each
        /// rebuild.
        /// </summary>
        public bool Exit { get; private set; }
        public int TargetFrameRate { get; }

        /// <summary>
        /// Linear search of the installed GDI+ encoders by MIME type; returns null when none
        /// matches.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            for (int j = 0; j < ImageCodecInfo.GetImageEncoders().Length; ++j)
            {
                if (ImageCodecInfo.GetImageEncoders()[j].MimeType == mimeType)
                {
                    return ImageCodecInfo.GetImageEncoders()[j];
                }
            }
            return null;
        }


        /// <summary>
        /// Join can block for up to the 10-second frame wait plus one pacing sleep, or for the
        /// one-second pause between rebuilds, because Exit is only checked between those waits.
        /// </summary>
        public void Dispose()
        {
            Exit = true;
            captureThread.Join();
        }
    }
}
