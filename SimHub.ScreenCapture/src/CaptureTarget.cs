/*
 * Base class for frame consumers attached to a monitor capture source. Constructing a target
 * registers it with the source, and Dispose unregisters it. AcceptCapture throttles frames to
 * maxFPS, and subclasses turn the frames passed to TargetCaptureReady into output.
 */
using log4net;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing;

namespace SimHub.ScreenCapture
{
    public abstract class CaptureTarget
    {
        internal bool isDisposed = false;
        private readonly MonitorCapture captureSource;
        private readonly int maxFPS;
        private DateTime lastFrameTime;

        /// <summary>
        /// Description of the capturing display
        /// </summary>
        public OutputDescription? OutputDescription { get; internal set; }

        public Size? ScaledSize { get; internal set; }

        public Point? ScaledPosition { get; internal set; }

        public bool Freeze { get; set; }

        public bool FullResolution { get; set; }

        /// <summary>
        /// Registers with the source inside the constructor, so a target is attached as soon as it
        /// exists.
        /// </summary>
        public CaptureTarget(MonitorCapture captureSource, int maxFPS)
        {
            captureSource.AddTarget(this);
            this.captureSource = captureSource;
            this.maxFPS = maxFPS;
        }


        /// <summary>
        /// Accepts a frame when at least 1000/maxFPS ms have passed since the last accepted one;
        /// maxFPS 20 gives a 50 ms interval. lastFrameTime starts at DateTime.MinValue, so the
        /// first call accepts. A maxFPS of zero makes the interval infinite, so no frame is
        /// accepted.
        /// </summary>
        public virtual bool AcceptCapture()
        {
            var current = DateTime.UtcNow;
            if ((current - lastFrameTime).TotalMilliseconds >= 1000.0 / maxFPS)
            {
                lastFrameTime = current;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called when target is ready to capture a frame
        /// </summary>
        internal abstract void TargetCaptureReady(DataBox dataBox, OutputDescription description, int captureWidth, int captureHeight);

        /// <summary>
        /// Sets isDisposed before unregistering from the source.
        /// </summary>
        public virtual void Dispose()
        {
            isDisposed = true;
            captureSource.RemoveTarget(this);
        }
    }
}
