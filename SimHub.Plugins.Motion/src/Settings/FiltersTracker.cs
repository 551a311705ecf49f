/*
 * Collects crash-detection events, shows them newest-first in a capped list, drives a fading
 * "recent event" indicator, and can attach a screenshot to each event. Enqueue puts events on a
 * concurrent queue, and UpdateUIData, called repeatedly by its owner, moves them into EventsList
 * and recomputes the indicator from the time of the last event. With screenshots on, a background
 * task borrows the shared capture manager for the primary monitor. It waits up to 2 s for a frame
 * that is not black, then saves it and sets the event's thumbnail and file path. Reset clears the
 * list and deletes those files.
 */
using Newtonsoft.Json;
using SimHub;
using SimHub.Motion;
using SimHub.ScreenCapture;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using TaltaZa.MonitorExtendedInfos;
using Point = System.Windows.Point;

namespace Simhub.Plugins.Motion.Settings
{
    public class FiltersTracker : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool enableCrashScreenshots;
        public bool EnableCrashScreenshots
        {
            get => enableCrashScreenshots;
            set
            {
                if (this.enableCrashScreenshots == value)
                {
                    return;
                }
                enableCrashScreenshots = value;
                OnPropertyChanged(nameof(EnableCrashScreenshots));
            }
        }

        [JsonIgnore]
        public ObservableCollection<FilterEvent> EventsList { get; } = new ObservableCollection<FilterEvent>();
        /// <summary>
        /// Enqueue only adds to this queue, and only FlushPendingEventsToUI and Reset touch
        /// EventsList.
        /// </summary>
        private readonly ConcurrentQueue<FilterEvent> _events = new ConcurrentQueue<FilterEvent>();

        /// <summary>
        /// MinValue makes the first elapsed time huge, so the indicator starts at 0.
        /// </summary>
        private DateTime _lastEventTime = DateTime.MinValue;

        /// <summary>
        /// Seconds the indicator stays at 1 after an event, before fading over FadeTime seconds.
        /// </summary>
        private const double HoldTime = 0.1;
        private const double FadeTime = 0.5;

        private int totalEventsCount;
        [JsonIgnore]
        public int TotalEventsCount
        {
            get => totalEventsCount;
            private set
            {
                if (totalEventsCount == value)
                {
                    return;
                }
                totalEventsCount = value;
                OnPropertyChanged(nameof(TotalEventsCount));
            }
        }

        private double recentEventIndicator;
        public double RecentEventIndicator
        {
            get => recentEventIndicator;
            private set
            {
                if (recentEventIndicator == value)
                {
                    return;
                }
                recentEventIndicator = value;
                // HasRecentEvent is derived from this value, so it is notified along with it.
                OnPropertyChanged(nameof(HasRecentEvent));
                OnPropertyChanged(nameof(RecentEventIndicator));
            }
        }

        [JsonIgnore]
        public bool HasRecentEvent => RecentEventIndicator > 0.05;


        public void UpdateUIData()
        {
            // The indicator goes first, then pending events are moved into the list.
            UpdateIndicator();

            FlushPendingEventsToUI();
        }

        void FlushPendingEventsToUI()
        {
            while (_events.TryDequeue(out var evt))
            {
                // Inserting at index 0 keeps the newest event at the top of the list.
                EventsList.Insert(0, evt);
                TotalEventsCount++;
            }

            // Backpressure UI
            while (EventsList.Count > 100)
            {
                // The end of the list holds the oldest events, so those are dropped until 100
                // remain.
                EventsList.RemoveAt(EventsList.Count - 1);
            }
        }

        private void UpdateIndicator()
        {
            // Example: 0.35 s after an event, t = (0.35 - 0.1) / 0.5 = 0.5, SmoothStep gives 0.5
            // and the indicator is 0.5. After 0.6 s it is 0.
            double elapsed = (DateTime.UtcNow - _lastEventTime).TotalSeconds;

            double indicatorValue;

            if (elapsed < HoldTime)
            {
                indicatorValue = 1.0;
            }
            else if (elapsed < HoldTime + FadeTime)
            {
                double t = (elapsed - HoldTime) / FadeTime;
                double smoothed = SmoothStep(t);
                indicatorValue = 1.0 - smoothed;
            }
            else
            {
                indicatorValue = 0.0;
            }

            RecentEventIndicator = indicatorValue;
        }

        /// <summary>
        /// Maps 0 to 0, 0.5 to 0.5 and 1 to 1, with zero slope at both ends, so the fade starts and
        /// ends gently.
        /// </summary>
        private static double SmoothStep(double x)
        {
            // classique ease ( ease-in-out )
            return x * x * (3 - 2 * x);
        }

        internal void AddCrashDetection(string status)
        {
            // Both detection kinds go through the same Enqueue path.
            Enqueue(status);
        }

        internal void AddAngularCrashDetection(string status)
        {
            Enqueue(status);
        }

        // function to verify if the image contain 'black' pixel, which is not relevent for a screenshot when a crash is detected
        public static bool IsBitmapMostlyBlack(
            Bitmap bmp
        )
        {
            if (bmp == null)
            {
                // A missing bitmap counts as black, so the caller discards it like an empty frame.
                return true;
            }
            // Fractions of width and height. On 1920x1080 they sample (192,108), (960,108),
            // (1728,540), (192,972) and (960,540). Since each fraction is below 1, the coordinates
            // stay inside any non-empty bitmap.
            var samplePoints = new[]
            {
            (0.10, 0.10),(0.50, 0.10),(0.90, 0.50),
            (0.10, 0.90),(0.50, 0.50)
            };

            // A frame counts as black only if every channel at all five points is 5 or less.
            int maxChannel = 5;

            foreach (var (rx, ry) in samplePoints)
            {
                int x = (int)(bmp.Width * rx);
                int y = (int)(bmp.Height * ry);

                var c = bmp.GetPixel(x, y);

                // Si au moins un pixel dépasse le seuil -> screenshot valide
                if (c.R > maxChannel ||
                    c.G > maxChannel ||
                    c.B > maxChannel)
                {
                    return false;
                }
            }

            return true;
        }

        static string CrashCaptureFolder
        {
            get
            {
                // For now : simple SimHub temp folder, we should have another one for every effects, it will be a lot cleaner.
                string folder = Path.Combine("Temp");

                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        void Enqueue(string status)
        {
            // UTC time drives the indicator, while the event itself keeps local time for display.
            _lastEventTime = DateTime.UtcNow;

            var evt = new FilterEvent(status, DateTime.Now);

            // The event is queued before any capture starts, so it appears even when no screenshot
            // follows.
            _events.Enqueue(evt);

            if (!EnableCrashScreenshots)
            {
                return;
            }

            // ASAP on a ui thread visibility
            // screen capture is not mandatory for the user, we put it on a more 'delayed' job but still with high prio
            // we do not wait for the end of the work to keep a good responsivness for the UI
            _ = Task.Run(async () =>
            {
                var targetMonitor = MonitorHelper.AttachedMonitors.FirstOrDefault(i => i.IsPrimary);

                // Managers are shared per monitor name through GlobalCapturePool, so overlapping
                // events reuse one capture.
                SharedCaptureManager manager = GlobalCapturePool.Get(targetMonitor.DeviceName);

                // right before using it
                manager.Acquire();

                bool captured = false;
                int attempts = 0;

                // Declared before it is assigned so the lambda can refer to itself when it
                // unsubscribes.
                EventHandler<BitmapCaptureReadyEventArgs> handler = null;

                handler = (s, e) =>
                {
                    try
                    {
                        attempts++;

                        if (IsBitmapMostlyBlack(e.Bitmap))
                        {
                            MotionLogging.Current.Debug($"Motion: Capture attempt {attempts} ignored (black frame)");
                            // After the fourth black frame the handler stops listening instead of
                            // waiting out the full window.
                            if (attempts >= 4)
                            {
                                manager.BitmapCaptureReady -= handler;
                                MotionLogging.Current.Warn($"Motion: Capture aborted after {attempts} black frames");
                            }
                            return;
                        }

                        // Guards against a frame that arrives after a valid one was already
                        // handled.
                        if (captured)
                        {
                            return;
                        }

                        captured = true;
                        manager.BitmapCaptureReady -= handler;
                        MotionLogging.Current.Info($"Motion : Crash capture ready in {(DateTime.Now - evt.EventTime).TotalMilliseconds} ms ");

                        var bmp = e.Bitmap;

                        // The thumbnail is at most 256 px on its longer side. BitmapToPng encodes
                        // it as JPEG bytes, which become a frozen WPF image.
                        using (var thumb = Downscale(bmp, 256))
                        {
                            var thumbBytes = BitmapToPng(thumb);
                            // The setter runs on the capture thread, so PropertyChanged is raised
                            // there too.
                            evt.Thumbnail = ByteArrayToImage(thumbBytes);
                        }

                        // The GUID "N" format gives 32 hex digits, so file names do not collide
                        // between events.
                        string fileName = $"MotionCapture_{Guid.NewGuid():N}.png";
                        string fullPath = Path.Combine(
                            CrashCaptureFolder,
                            fileName
                        );
                        bmp.Save(fullPath, System.Drawing.Imaging.ImageFormat.Png);
                        // Stored as an absolute path, so later opening or deleting it does not
                        // depend on the working directory.
                        evt.FullImagePath = new FileInfo(fullPath).FullName;
                    }
                    catch (Exception ex)
                    {
                        SimHub.Logging.Current.Error("Failed to process crash screenshot: " + ex);
                    }
                };

                manager.BitmapCaptureReady += handler;

                // After 2 s the handler is removed whether or not a usable frame came. This
                // matches the manager's 2 s idle timeout after Acquire.
                await Task.Delay(2000);
                manager.BitmapCaptureReady -= handler;
            });
        }

        internal void Reset()
        {
            // if we have a lot of events, they'll keep screenshot, which
            // will flood our folder, just delete all every time we hit reset

            var toDelete = EventsList.ToList();

            EventsList.Clear();
            TotalEventsCount = 0;

            foreach (var item in toDelete)
            {
                try
                {
                    // Only files of events still in EventsList are deleted. A failed delete is
                    // swallowed and the loop continues with the next file.
                    if (!string.IsNullOrEmpty(item.FullImagePath) && File.Exists(item.FullImagePath))
                        File.Delete(item.FullImagePath);
                }
                catch
                {
                    // ignore, its not essential
                }
            }
        }

        public static Bitmap Downscale(Bitmap src, int maxSize)
        {
            // Example: a 1920x1080 source with maxSize 256 gives scale 256/1920 ≈ 0.133 and a
            // 256x144 result. A source smaller than maxSize gets a scale above 1 and is enlarged.
            // The caller owns and disposes the returned bitmap.
            double scale = Math.Min(
                maxSize / (double)src.Width,
                maxSize / (double)src.Height
            );

            int newW = (int)(src.Width * scale);
            int newH = (int)(src.Height * scale);

            var dst = new Bitmap(newW, newH);

            using (var g = Graphics.FromImage(dst))
            {
                // The fast, low-quality settings favor speed over quality, which suits a small
                // thumbnail.
                g.InterpolationMode =
                    System.Drawing.Drawing2D.InterpolationMode.Low;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;

                g.DrawImage(src, 0, 0, newW, newH);
            }

            return dst;
        }

        public static byte[] BitmapToPng(Bitmap bmp)
        {
            using (var ms = new MemoryStream())
            {
                // The bytes are written in JPEG format.
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        public static BitmapImage ByteArrayToImage(byte[] data)
        {
            var bmp = new BitmapImage();

            using (var ms = new MemoryStream(data))
            {
                bmp.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the MemoryStream can be
                // disposed right after.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = ms;
                bmp.EndInit();
            }

            // Freezing makes the image read-only, so it can be used from threads other than the
            // one that built it.
            bmp.Freeze();
            return bmp;
        }

        internal void KeepProtectionAlive()
        {
            // Refreshing the last-event time without adding an event keeps the indicator at full.
            this._lastEventTime = DateTime.UtcNow;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
