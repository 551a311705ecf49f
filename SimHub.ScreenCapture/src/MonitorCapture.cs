/*
 * Duplicates one named monitor's desktop through DXGI and hands each frame to the capture targets
 * registered for it. AddTarget and RemoveTarget edit Targets under its lock and publish a fresh
 * TargetsCopy snapshot, which the single capture thread reads without locking; the first target
 * starts that thread and removing the last one lets it end. The thread finds the output, builds a
 * Direct3D 11 device, duplication and textures, then loops acquiring frames, shrinking them to a
 * quarter size through mipmaps or copying them whole, and passing the mapped pixels to each
 * accepting target. Any failure tears the session down and rebuilds it after a growing delay.
 */
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using static SimHub.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Policy;
using System.Threading;

namespace SimHub.ScreenCapture
{
    public class MonitorCapture
    {
        /// <summary>
        /// The one thread running Capture. RemoveTarget sets it to null, and a running Capture
        /// returns once this no longer refers to itself, so a later AddTarget can start a fresh
        /// thread while the old one winds down on its next check.
        /// </summary>
        Thread captureThread = null;
        /// <summary>
        /// Duplication of the current session, kept in a field so RemoveTarget can release and
        /// dispose it from another thread when the capture thread does not exit in time.
        /// </summary>
        private OutputDuplication _outputDuplication;
        /// <summary>
        /// Guarded by locking this list itself; only AddTarget and RemoveTarget touch it.
        /// </summary>
        private List<CaptureTarget> Targets { get; } = new List<CaptureTarget>();
        /// <summary>
        /// Replaced, never edited, on every add or remove, so the capture thread can enumerate it
        /// without a lock and never sees it change during a foreach.
        /// </summary>
        private List<CaptureTarget> TargetsCopy { get; set; } = new List<CaptureTarget>();

        /// <summary>
        /// Mip level read for scaled targets: each level halves both sides, so level 2 is a quarter
        /// of the desktop and must agree with scalingFactor; the copy in Capture uses the literal 2
        /// for this level.
        /// </summary>
        private const int mipMapLevel = 2;
        /// <summary>
        /// Divisor for scaled sizes, positions and the staging texture, e.g. 1920x1080 becomes
        /// 480x270.
        /// </summary>
        private const int scalingFactor = 4;


        /// <summary>
        /// Only stores the factory and device name; no thread starts until the first target is
        /// added.
        /// </summary>
        public MonitorCapture(ScreenCaptureFactory factory, string deviceName)
        {
            Factory = factory;
            DeviceName = deviceName;
        }

        /// <summary>
        /// Called from AddTarget under the Targets lock, so concurrent adds cannot both see a null
        /// captureThread and create two threads.
        /// </summary>
        private void StartCaptureThread()
        {
            if (captureThread == null)
            {
                captureThread = new Thread(Capture);
                captureThread.Name = "CaptureThread " + DeviceName;
                captureThread.Start();
            }
        }

        public ScreenCaptureFactory Factory { get; }
        public string DeviceName { get; }

        /// <summary>
        /// Walks every adapter's outputs for the one whose DXGI device name equals deviceName,
        /// compared with ==, so case must match. Each output and adapter that is not returned is
        /// disposed here; once a match is found, the remaining adapters are disposed without
        /// opening their outputs. Returns null when no output matches; the caller owns the returned
        /// adapter and output.
        /// </summary>
        internal KeyValuePair<Adapter1, Output>? GetOutput(Factory1 _factory, string deviceName)
        {
            KeyValuePair<Adapter1, Output>? dispOutput = null;
            foreach (var currentAdapter in _factory.Adapters1)
            {
                if (!dispOutput.HasValue)
                {
                    // Loop through display outputs connected
                    foreach (var currentOutput in currentAdapter.Outputs)
                    {
                        if (currentOutput.Description.DeviceName == deviceName)
                        {
                            dispOutput = new KeyValuePair<Adapter1, Output>(currentAdapter, currentOutput);
                        }

                        if (currentOutput != dispOutput?.Value)
                        {
                            currentOutput.Dispose();
                        }
                    }
                }

                if (currentAdapter != dispOutput?.Key)
                    currentAdapter.Dispose();
            }

            return dispOutput;
        }

        /// <summary>
        /// Thread body started by StartCaptureThread. The outer loop rebuilds a whole capture
        /// session whenever the inner loop throws, and both loops return when no targets remain or
        /// this thread is no longer captureThread.
        /// </summary>
        public void Capture()
        {
            Logging.Current.Info("Starting screen capture for " + DeviceName);
            try
            {
                using (var _factory = new SharpDX.DXGI.Factory1())
                {
                    // Keeps the missing-screen message to one per thread, however many 2 s retries
                    // follow.
                    bool noScreenLogged = false;
                    // Delay before rebuilding after a failure; it grows by 500 ms per failure and
                    // is reset by each acquired frame.
                    int delayTimeout = 0;
                    while (true)
                    {
                        try
                        {
                            // Checked before each rebuild so the thread exits once the last target
                            // is removed, or once RemoveTarget has let it go and a newer thread may run.
                            if (TargetsCopy.Count == 0 || captureThread != Thread.CurrentThread)
                            {
                                return;
                            }

                            // Looked up anew for every session, so a monitor that disappears is
                            // picked up again once an output with that name is present.
                            var retrievedOutput = GetOutput(_factory, DeviceName);
                            if (retrievedOutput == null)
                            {
                                if (!noScreenLogged)
                                {
                                    Logging.Current.Info("Screen not found for capture" + DeviceName);
                                    noScreenLogged = true;
                                }

                                // Polls every 2 s until the monitor appears or the targets are
                                // gone.
                                Thread.Sleep(2000);
                                continue;
                            }

                            var output = retrievedOutput.Value;

                            // Create Device
                            using (var device = new SharpDX.Direct3D11.Device(output.Key))
                            using (output.Key)
                            using (var output1 = output.Value.QueryInterface<Output1>())
                            {
                                // DesktopBounds are in virtual desktop coordinates, so Left and
                                // Top are nonzero for a monitor placed beside the primary one.
                                var desc = output.Value.Description;
                                // Same values as FullResSize; used to size the textures and for
                                // full-resolution delivery.
                                var width = desc.DesktopBounds.Right - desc.DesktopBounds.Left;
                                var height = desc.DesktopBounds.Bottom - desc.DesktopBounds.Top;

                                Size FullResSize = new Size(desc.DesktopBounds.GetWidth(), desc.DesktopBounds.GetHeight());
                                Point FullResPosition = new Point(desc.DesktopBounds.Left, desc.DesktopBounds.Top);

                                // Integer division truncates, e.g. a 1366x768 monitor at Left 1920
                                // scales to 341x192 at (480, 0), which matches the staging
                                // texture's size.
                                Size ScaledSize = new Size(desc.DesktopBounds.GetWidth() / scalingFactor, desc.DesktopBounds.GetHeight() / scalingFactor);
                                Point ScaledPosition = new Point(desc.DesktopBounds.Left / scalingFactor, desc.DesktopBounds.Top / scalingFactor);

                                // A duplication limit surfaces here as CaptureEngineException,
                                // which the general catch below logs and retries with backoff.
                                using (var _outputDuplication = AllocateDuplication(device, output1))
                                {
                                    // Stored for ReleaseFrame and RemoveTarget; inside this block
                                    // the local of the same name shadows the field.
                                    this._outputDuplication = _outputDuplication ?? throw new Exception("_outputDuplication is null");

                                    // Disposed in reverse order when the session ends, before the
                                    // duplication, Output1, adapter and device.
                                    using (var stagingTexture = GetStagingTexture(device, width, height))
                                    using (var fullResStagingTexture = GetStagingFullResTexture(device, width, height))
                                    using (var smallerTexture = GetSmallerTexture(device, width, height))
                                    using (var smallerTextureSrv = new ShaderResourceView(device, smallerTexture))
                                    {
                                        // Positions and sizes are set here for the session's
                                        // targets, and again for each capturing target before
                                        // frames are delivered.
                                        foreach (var target in TargetsCopy)
                                        {
                                            target.OutputDescription = desc;
                                            if (target.FullResolution)
                                            {
                                                target.ScaledSize = FullResSize;
                                                target.ScaledPosition = FullResPosition;
                                            }
                                            else
                                            {
                                                target.ScaledSize = ScaledSize;
                                                target.ScaledPosition = ScaledPosition;
                                            }
                                        }

                                        // A frame stays acquired after delivery until the next
                                        // acquisition or exit, because it must be released before
                                        // AcquireNextFrame can be called again.
                                        bool frameIsAcquired = false;
                                        bool captureLogged = false;
                                        int successfulCaptures = 0;
                                        while (true)
                                        {
                                            try
                                            {
                                                if (TargetsCopy.Count == 0 || captureThread != Thread.CurrentThread)
                                                {
                                                    if (frameIsAcquired)
                                                    {
                                                        ReleaseFrame();
                                                        frameIsAcquired = false;
                                                        Logging.Current.Info("Released frame for " + DeviceName);
                                                    }

                                                    return;
                                                }

                                                // Only targets whose AcceptCapture returns true get
                                                // this frame; when none do, no frame is acquired and
                                                // a frame already held is kept.
                                                var actualCaptures = TargetsCopy.Where(i => i.AcceptCapture()).ToList();

                                                // Applied again each pass so targets added after the
                                                // session began also get the output's sizes and
                                                // positions.
                                                foreach (var target in actualCaptures)
                                                {
                                                    target.OutputDescription = desc;
                                                    target.ScaledSize = target.FullResolution ? FullResSize : ScaledSize;
                                                    target.ScaledPosition = target.FullResolution ? FullResPosition : ScaledPosition;
                                                }

                                                if (actualCaptures.Any())
                                                {
                                                    if (frameIsAcquired)
                                                    {
                                                        ReleaseFrame();
                                                        frameIsAcquired = false;
                                                    }

                                                    // Try to get duplicated frame within given time
                                                    OutputDuplicateFrameInformation duplicateFrameInformation;
                                                    SharpDX.DXGI.Resource screenResource;
                                                    // Waits up to 2000 ms; a timeout throws a
                                                    // WaitTimeout SharpDXException, which the catch
                                                    // below turns into another pass without a rebuild.
                                                    _outputDuplication.AcquireNextFrame(
                                                        2000,
                                                        out duplicateFrameInformation,
                                                        out screenResource);
                                                    // Counts frames since the session began or since the
                                                    // last non-timeout error; delivery needs it above 1.
                                                    successfulCaptures++;

                                                    frameIsAcquired = true;
                                                    // Back to no delay, so the next failure rebuilds at
                                                    // once.
                                                    delayTimeout = 0;

                                                    if (!captureLogged)
                                                    {
                                                        Logging.Current.Info("Screen capture started for " + DeviceName);
                                                        captureLogged = true;
                                                    }

                                                    using (screenResource)
                                                    {
                                                        // Each target lands in exactly one list, so the
                                                        // frame is shrunk or copied whole only when some
                                                        // target needs that form.
                                                        var fullResTargets = actualCaptures.Where(i => i.FullResolution).ToList();
                                                        var scaledResTargets = actualCaptures.Where(i => !i.FullResolution).ToList();
                                                        using (var screenTexture = screenResource.QueryInterface<Texture2D>())
                                                        {
                                                            if (scaledResTargets.Any())
                                                            {
                                                                // With a null region the whole of the screen
                                                                // texture's level 0 is copied into level 0 of the
                                                                // mip-capable texture.
                                                                device.ImmediateContext.CopySubresourceRegion(screenTexture, 0, null, smallerTexture, 0, 0, 0, 0);
                                                            }

                                                            if (fullResTargets.Any())
                                                            {
                                                                // CopyResource needs source and destination of the
                                                                // same size and format, which the full-size staging
                                                                // texture provides.
                                                                device.ImmediateContext.CopyResource(screenTexture, fullResStagingTexture);
                                                            }
                                                        }

                                                        if (scaledResTargets.Any())
                                                        {
                                                            // Fills levels 1 and 2 from level 0 on the GPU, e.g.
                                                            // 1920x1080 gives 960x540 then 480x270. Halving
                                                            // twice with rounding down equals dividing by 4, so
                                                            // level 2 always fits the staging texture exactly.
                                                            device.ImmediateContext.GenerateMips(smallerTextureSrv);
                                                            device.ImmediateContext.CopySubresourceRegion(smallerTexture, 2, null, stagingTexture, 0, 0, 0, 0);
                                                            // The mapped pointer and row pitch stay valid only
                                                            // until the unmap in the finally block, so each
                                                            // target must read the pixels inside
                                                            // TargetCaptureReady; rows may be padded beyond
                                                            // width times 4 bytes.
                                                            var mapSource = device.ImmediateContext.MapSubresource(stagingTexture, 0, MapMode.Read, SharpDX.Direct3D11.MapFlags.None);
                                                            try
                                                            {
                                                                foreach (var actualCapture in scaledResTargets)
                                                                {
                                                                    // The first frame after each (re)start is skipped
                                                                    // because successfulCaptures is still 1; the counter
                                                                    // resets on any DirectX error other than a timeout.
                                                                    if (!actualCapture.isDisposed && successfulCaptures > 1)
                                                                    {
                                                                        // ScaledSize is the size of the mapped staging
                                                                        // texture.
                                                                        actualCapture.TargetCaptureReady(mapSource, desc, ScaledSize.Width, ScaledSize.Height);
                                                                    }
                                                                }
                                                            }
                                                            finally
                                                            {
                                                                // Unmapped even when a target throws, so the texture
                                                                // is not left mapped while the session is torn down.
                                                                device.ImmediateContext.UnmapSubresource(stagingTexture, 0);
                                                            }
                                                        }

                                                        if (fullResTargets.Any())
                                                        {
                                                            // Mapped separately from the scaled texture, under
                                                            // the same lifetime rule.
                                                            var mapSource = device.ImmediateContext.MapSubresource(fullResStagingTexture, 0, MapMode.Read, SharpDX.Direct3D11.MapFlags.None);
                                                            try
                                                            {
                                                                foreach (var actualCapture in fullResTargets)
                                                                {
                                                                    if (!actualCapture.isDisposed && successfulCaptures > 1)
                                                                    {
                                                                        // Full-resolution targets get the desktop's own
                                                                        // width and height.
                                                                        actualCapture.TargetCaptureReady(mapSource, desc, width, height);
                                                                    }
                                                                }
                                                            }
                                                            finally
                                                            {
                                                                device.ImmediateContext.UnmapSubresource(fullResStagingTexture, 0);
                                                            }
                                                        }

                                                        // Checked again after delivery so a frame is not
                                                        // held once the last target was removed meanwhile;
                                                        // unlike the check at the top of the loop, this one
                                                        // ignores captureThread.
                                                        if (TargetsCopy.Count == 0)
                                                        {
                                                            if (frameIsAcquired)
                                                            {
                                                                ReleaseFrame();
                                                                frameIsAcquired = false;
                                                                Logging.Current.Info("Released frame for " + DeviceName);
                                                            }

                                                            return;
                                                        }
                                                    }

                                                    // Keeps the loop from spinning; the delivered frame
                                                    // stays acquired during this pause.
                                                    Thread.Sleep(10);
                                                }
                                                else
                                                {
                                                    // With no accepting target the loop only polls every
                                                    // 10 ms.
                                                    Thread.Sleep(10);
                                                }
                                            }
                                            catch (SharpDX.SharpDXException ex)
                                            {
                                                // Except on a timeout, resetting makes the next
                                                // successful frame count as the first and be skipped.
                                                if (ex.ResultCode.Code != SharpDX.DXGI.ResultCode.WaitTimeout.Result.Code)
                                                    successfulCaptures = 0;
                                                // A timeout only means no new desktop frame arrived
                                                // within 2 s; the session, counter and held state
                                                // are kept.
                                                if (ex.ResultCode.Code == SharpDX.DXGI.ResultCode.WaitTimeout.Result.Code)
                                                {
                                                    Logging.Current.Debug("Screen capture timeout for " + DeviceName);
                                                    continue;
                                                }
                                                else if (ex.ResultCode.Code == SharpDX.DXGI.ResultCode.AccessLost.Result.Code)
                                                {
                                                    Logging.Current.Info("Screen capture lost for " + DeviceName);
                                                    // AccessLost means the duplication can no longer be
                                                    // used; the handled exception skips error logging
                                                    // and makes the outer loop rebuild device and
                                                    // duplication after its backoff.
                                                    throw new HandledCaseExceptions();
                                                }
                                                else
                                                    throw new CaptureEngineException("Failed to acquire next frame.", ex);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (HandledCaseExceptions)
                        {
                            // Successive delays run 0, 500, 1000 and 1500 ms, then stay at 2000 ms
                            // until a frame is acquired again.
                            Thread.Sleep(Math.Min(delayTimeout, 2000));
                            delayTimeout += 500;
                        }
                        catch (Exception ex)
                        {
                            // Every other failure, including CaptureEngineException from setup or
                            // acquisition, is logged in full and retried with the same backoff.
                            Logging.Current.Error("Screen capture error for " + DeviceName + " " + ex.ToString());
                            Thread.Sleep(Math.Min(delayTimeout, 2000));
                            delayTimeout += 500;
                        }
                    }
                }
            }
            finally
            {
                // Cleared so RemoveTarget does not release or dispose a duplication already
                // disposed by this thread, unless a newer thread has taken the field over.
                if (captureThread == null || captureThread == Thread.CurrentThread)
                    _outputDuplication = null;
                Logging.Current.Info("Stopped screen capture for " + DeviceName);
            }
        }

        /// <summary>
        /// Swallows every exception, so it can be called when no frame is held or the duplication
        /// is already disposed.
        /// </summary>
        private void ReleaseFrame()
        {
            try
            {
                _outputDuplication.ReleaseFrame();
            }
            catch
            {

            }
        }

        /// <summary>
        /// GPU-only full-size copy of the desktop with mipMapLevel + 1 = 3 levels; GenerateMips
        /// needs the render-target and shader-resource bindings together with the GenerateMipMaps
        /// flag.
        /// </summary>
        static SharpDX.Direct3D11.Texture2D GetSmallerTexture(SharpDX.Direct3D11.Device device, int width, int height)
        {
            var textureDesc = new Texture2DDescription
            {
                CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.None,
                BindFlags = SharpDX.Direct3D11.BindFlags.RenderTarget | SharpDX.Direct3D11.BindFlags.ShaderResource,
                Format = SharpDX.DXGI.Format.B8G8R8A8_UNorm,
                Width = width,
                Height = height,
                OptionFlags = ResourceOptionFlags.GenerateMipMaps,
                MipLevels = mipMapLevel + 1,
                ArraySize = 1,
                SampleDescription = { Count = 1, Quality = 0 },
                Usage = SharpDX.Direct3D11.ResourceUsage.Default
            };
            return new Texture2D(device, textureDesc);
        }

        /// <summary>
        /// CPU-readable destination for mip level 2, sized by scalingFactor, e.g. 2560x1440 gives
        /// 640x360.
        /// </summary>
        static SharpDX.Direct3D11.Texture2D GetStagingTexture(SharpDX.Direct3D11.Device device, int width, int height)
        {
            var textureDesc = new Texture2DDescription
            {
                CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.Read,
                BindFlags = SharpDX.Direct3D11.BindFlags.None,
                Format = SharpDX.DXGI.Format.B8G8R8A8_UNorm,
                Width = width / scalingFactor,
                Height = height / scalingFactor,
                OptionFlags = SharpDX.Direct3D11.ResourceOptionFlags.None,
                MipLevels = 1,
                ArraySize = 1,
                SampleDescription = { Count = 1, Quality = 0 },
                Usage = SharpDX.Direct3D11.ResourceUsage.Staging
            };
            return new Texture2D(device, textureDesc);
        }

        /// <summary>
        /// CPU-readable full-size copy of the desktop, used only when some target wants full
        /// resolution.
        /// </summary>
        static SharpDX.Direct3D11.Texture2D GetStagingFullResTexture(SharpDX.Direct3D11.Device device, int width, int height)
        {
            var textureDesc = new Texture2DDescription
            {
                CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.Read,
                BindFlags = SharpDX.Direct3D11.BindFlags.None,
                Format = SharpDX.DXGI.Format.B8G8R8A8_UNorm,
                Width = width,
                Height = height,
                OptionFlags = SharpDX.Direct3D11.ResourceOptionFlags.None,
                MipLevels = 1,
                ArraySize = 1,
                SampleDescription = { Count = 1, Quality = 0 },
                Usage = SharpDX.Direct3D11.ResourceUsage.Staging
            };
            return new Texture2D(device, textureDesc);
        }

        /// <summary>
        /// Turns the DXGI NotCurrentlyAvailable error, returned when too many applications already
        /// duplicate outputs, into a CaptureEngineException with a readable message; other errors
        /// are rethrown unchanged.
        /// </summary>
        private static OutputDuplication AllocateDuplication(SharpDX.Direct3D11.Device device, Output1 output1)
        {
            try
            {
                return output1.DuplicateOutput(device);
            }
            catch (SharpDX.SharpDXException ex)
            {
                if (ex.ResultCode.Code == SharpDX.DXGI.ResultCode.NotCurrentlyAvailable.Result.Code)
                {
                    throw new CaptureEngineException("There is already the maximum number of applications using the Desktop Duplication API running, please close one of the applications and try again.");
                }
                throw;
            }
        }

        /// <summary>
        /// The snapshot is replaced before the thread starts, so a newly started thread's first
        /// check sees at least this target; the same target is returned.
        /// </summary>
        internal CaptureTarget AddTarget(CaptureTarget captureTarget)
        {
            lock (Targets)
            {
                Targets.Add(captureTarget);
                TargetsCopy = Targets.ToList();
                StartCaptureThread();
                return captureTarget;
            }
        }

        /// <summary>
        /// Removing an unregistered target still rebuilds the snapshot. When the list empties, the
        /// thread sees an empty snapshot and returns; Join waits up to 1 s for that, and only if it
        /// is still running, for example blocked in AcquireNextFrame, is the duplication released
        /// and disposed from here. Capture never locks Targets, so waiting inside the lock cannot
        /// hold up the thread being joined. captureThread is cleared either way, so a stale thread
        /// exits on its next check and a later AddTarget starts a new one.
        /// </summary>
        internal void RemoveTarget(CaptureTarget captureTarget)
        {
            lock (Targets)
            {
                Targets.Remove(captureTarget);
                TargetsCopy = Targets.ToList();
                if (Targets.Count == 0)
                {
                    if (captureThread?.Join(1000) == false)
                    {
                        try
                        {
                            _outputDuplication?.ReleaseFrame();
                        }
                        catch { }
                        try
                        {
                            _outputDuplication?.Dispose();
                        }
                        catch { }
                    }
                    captureThread = null;
                }
            }
        }
    }
}
