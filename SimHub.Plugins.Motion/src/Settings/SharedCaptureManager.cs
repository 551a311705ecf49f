/*
 * Shares one screen capture per monitor among any number of listeners and relays its frames
 * through its own BitmapCaptureReady event. Acquire starts the capture on demand and stamps the
 * last-use time. A background loop started in the constructor checks every 500 ms and disposes the
 * capture once 2 s pass without an Acquire. Listeners then get no frames until someone calls
 * Acquire again. The lock orders Acquire against that shutdown.
 */
using System;
using System.Threading.Tasks;

namespace Simhub.Plugins.Motion.Settings
{
    public class SharedCaptureManager
    {
        private readonly object _lock = new object();
        private SimHub.ScreenCapture.BitmapCaptureTarget _activeCapture;

        private readonly TimeSpan _idleTimeout = TimeSpan.FromMilliseconds(2000);
        private DateTime _lastUse;

        private readonly string _deviceName;

        public event EventHandler<SimHub.ScreenCapture.BitmapCaptureReadyEventArgs> BitmapCaptureReady;

        public SharedCaptureManager(string deviceName)
        {
            _deviceName = deviceName;
            StartIdleMonitor();
        }

        /// <summary>
        /// Only Acquire updates _lastUse, so a caller must call it again to keep frames coming past
        /// the idle timeout.
        /// </summary>
        public SimHub.ScreenCapture.BitmapCaptureTarget Acquire()
        {
            lock (_lock)
            {
                _lastUse = DateTime.UtcNow;

                if (_activeCapture == null)
                {
                    _activeCapture = SimHub.ScreenCapture.ScreenCaptureFactory.Instance.CreateBitmapCapture(_deviceName, 100, null, true);
                    // Subscribed once per capture instance, and removed in the idle monitor before
                    // disposal.
                    _activeCapture.BitmapCaptureReady += _activeCapture_BitmapCaptureReady;
                }

                return _activeCapture;
            }
        }

        /// <summary>
        /// Relays each frame inside the target's GetBitmapLock, so subscribers read e.Bitmap while
        /// that lock is held.
        /// </summary>
        private void _activeCapture_BitmapCaptureReady(object sender, SimHub.ScreenCapture.BitmapCaptureReadyEventArgs e)
        {
            (sender as SimHub.ScreenCapture.BitmapCaptureTarget).GetBitmapLock(
                () =>
                {
                    // relay
                    BitmapCaptureReady?.Invoke(this, e);
                });
        }

        /// <summary>
        /// The loop never exits, so each manager keeps one polling task for the life of the
        /// process. Example: after an Acquire at 0 s, the first check past 2 s, around 2.5 s,
        /// disposes the capture.
        /// </summary>
        private void StartIdleMonitor()
        {
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    // check idle state every 500ms
                    await Task.Delay(500);

                    lock (_lock)
                    {
                        if (_activeCapture != null && (DateTime.UtcNow - _lastUse) > _idleTimeout)
                        {
                            // Unsubscribing before Dispose stops the disposed target from relaying
                            // further frames.
                            _activeCapture.BitmapCaptureReady -= _activeCapture_BitmapCaptureReady;
                            _activeCapture.Dispose();
                            _activeCapture = null;
                        }
                    }
                }
            });
        }
    }
}
