using System;
using System.Drawing;
using System.Linq;

namespace SimHub.BitmapDisplay.Core
{
    /// <summary>
    /// What every display service shares: the events the host listens to, the helpers that raise
    /// them, the port mutex, and neutral defaults that a service overrides or re-implements.
    /// </summary>
    public abstract class BitmapDisplayServiceBase : IBitmapDisplayService
    {
        public event TouchChangeDelegate TouchChange;

        /// <summary>
        /// All contacts now on the display, for services that read several at once.
        /// </summary>
        public event TouchPointsChangeDelegate TouchPointsChange;

        public event CommandTriggeredDelegate CommandTriggered;

        public event MessageDelegate LoggingMessage;

        public event EventHandler HostShutdownRequested;

        /// <summary>
        /// Keeps two processes from opening the same screen; held from connect to close.
        /// </summary>
        protected MutexHelper MutexHelper = new MutexHelper();

        /// <summary>
        /// Sends a line to the host's log.
        /// </summary>
        protected void Log(string message)
        {
            LoggingMessage?.Invoke(message);
        }

        protected void RaiseTouchChanged(Point? point)
        {
            TouchChange?.Invoke(point);
        }

        /// <summary>
        /// Raises TouchPointsChange with the points, and TouchChange with the first point still
        /// down (null when none is) for hosts that follow one contact.
        /// </summary>
        protected void RaiseTouchPointsChanged(params BitmapTouchPoint[] points)
        {
            points = points ?? new BitmapTouchPoint[0];
            TouchPointsChange?.Invoke(points);
            var first = points.FirstOrDefault(p => p != null && p.State != BitmapTouchPointState.Released && p.State != BitmapTouchPointState.Cancelled);
            TouchChange?.Invoke(first?.Point);
        }

        protected void RaiseCommandTriggered(int command)
        {
            CommandTriggered?.Invoke(command);
        }

        public virtual ConnectionResult ConnectToScreen(ConnectRequest request) => new ConnectionResult();

        public virtual bool Draw(DrawRequest drawRequest) => false;

        public virtual bool ClearScreen() => true;

        public virtual bool CloseDisplay() => true;

        public virtual bool SetBrightness(int brightness) => true;

        public virtual bool PollTouch() => true;

        public virtual bool SendLeds(Color[] colors) => true;

        public virtual void ShutdownRemoteProcess()
        {
        }

        public virtual bool IsOpen() => false;

        public virtual bool NoPicture() => false;

        public virtual IntPtr GetMMFPointer() => IntPtr.Zero;

        public virtual IntPtr GetIndexPointer() => IntPtr.Zero;

        public virtual void SetMMFContent(IntPtr source, int length)
        {
        }
    }
}
