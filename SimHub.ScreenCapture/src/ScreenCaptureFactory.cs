/*
 * Hands out capture targets from one lazily created process-wide instance, built under
 * double-checked locking. Each target is tied to the MonitorCapture for its device name, found
 * ignoring case or created once and kept, so all targets on one monitor share a single capture
 * thread and duplication.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.ScreenCapture
{
    public class ScreenCaptureFactory : IDisposable
    {
        private static object lockObj = new object();
        private static ScreenCaptureFactory _instance;
        public static ScreenCaptureFactory Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (lockObj)
                    {
                        if (_instance == null)
                            _instance = new ScreenCaptureFactory();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Guarded by locking the list itself; entries are only ever added here, never removed.
        /// </summary>
        private List<MonitorCapture> _monitorCaptures = new List<MonitorCapture>();

        public JpegCaptureTarget CreateJpegCapture(string deviceName, int maxFPS)
        {
            return new JpegCaptureTarget(RegisterCapture(deviceName), maxFPS);
        }

        public BitmapCaptureTarget CreateBitmapCapture(string deviceName, int maxFPS)
        {
            // No area, and scaled rather than full resolution.
            return new BitmapCaptureTarget(RegisterCapture(deviceName), maxFPS, null, false);
        }

        public BitmapCaptureTarget CreateBitmapCapture(string deviceName, int maxFPS, BitmapCaptureTargetArea area, bool fullRes = false)
        {
            return new BitmapCaptureTarget(RegisterCapture(deviceName), maxFPS, area, fullRes);
        }

        private MonitorCapture RegisterCapture(string deviceName)
        {
            lock (_monitorCaptures)
            {
                // Names that differ only in case map to the same MonitorCapture.
                var capture = _monitorCaptures.FirstOrDefault(i => i.DeviceName.Equals(deviceName, StringComparison.InvariantCultureIgnoreCase));
                if (capture == null)
                {
                    capture = new MonitorCapture(this, deviceName);
                    _monitorCaptures.Add(capture);
                }
                return capture;
            }
        }

        public void Dispose()
        {

        }

    }
}
