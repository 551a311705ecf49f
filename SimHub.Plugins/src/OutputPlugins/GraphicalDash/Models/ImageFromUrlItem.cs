/*
 * Dashboard item that shows an image fetched from a URL and re-fetches it periodically. The first
 * read of ImageData loads the image synchronously under a lock. After that, CheckChanges (called
 * from UpdateData and the ImageData getter) starts a background refresh once the interval has
 * passed or the URL has changed. An Interlocked flag lets only one refresh run at a time. The raw
 * bytes are kept so GetWebData can write them to a temp file.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models {
    [DesignerIcon("/SimHub.Plugins;component/Resources/comp_image.png")]
    public class ImageFromUrlItem : DrawableItem, IWeb {
        private string _imageUrl;

        [JsonIgnore]
        [WebIgnore]
        private DateTime _lastUpdate;
        /// <summary>
        /// Volatile so the fast check in EnsureInitialImageLoaded can read it outside the lock.
        /// </summary>
        private volatile bool initialLoadCompleted;
        private readonly object initialLoadSync = new object();
        /// <summary>
        /// Holds 0 or 1. It is set by CompareExchange in CheckChanges and cleared in
        /// RefreshImageAsync's finally block.
        /// </summary>
        private int refreshInProgress;
       
        /// <summary>
        /// Raw data of the current image, written to disk by GetWebData.
        /// </summary>
        private byte[] bytes;
        [JsonIgnore]
        [WebIgnore]
        private ImageSource image;
        /// <summary>
        /// Last image handed out by GetWebData, compared by reference.
        /// </summary>
        private ImageSource oldWebImage;

        [Category("Image")]
        public string ImageUrl {
            get {
                return _imageUrl;
            }
            set {
                if (string.Equals(_imageUrl, value, StringComparison.Ordinal)) {
                    return;
                }

                _imageUrl = value;
                NotifyChange(() => Width);
                NotifyChange(() => Height);
                NotifyChange(() => ImageData);
                // Clearing the flag makes the next ImageData read block for a fresh load of the
                // new URL.
                OnImageUrlChanged();
                NotifyChange(() => ImageUrl);
            }
        }
        public void OnImageUrlChanged() {
            lock (initialLoadSync) {
                initialLoadCompleted = false;
            }
        }
        /// <summary>
        /// CheckChanges treats values below 1 as 1 second.
        /// </summary>
        private int _ImageRefreshSeconds = 60;

        [Category("Image")]
        public int ImageRefreshIntervalSeconds {
            get {
                return _ImageRefreshSeconds;
            }
            set {
                if (_ImageRefreshSeconds == value) {
                    return;
                }

                _ImageRefreshSeconds = value;
                NotifyChange(() => Width);
                NotifyChange(() => Height);
                NotifyChange(() => ImageData);
                NotifyChange(() => ImageRefreshIntervalSeconds);
            }
        }

        [JsonIgnore]
        [WebIgnore]
        private string _lastImageUrl {
            get {
                return lastImageUrlValue;
            }
            set {
                if (string.Equals(lastImageUrlValue, value, StringComparison.Ordinal)) {
                    return;
                }

                lastImageUrlValue = value;
                NotifyChange(() => ImageData);
                NotifyChange(() => _lastImageUrl);
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        [WebIgnore]
        public ImageSource ImageData {
            get {
                EnsureInitialImageLoaded();
                CheckChanges();
                return image;
            }
            set {
                // Only raises a change notification for bindings; no value is stored. If the image
                // is null, Equals(null, null) returns early and nothing is raised.
                if (Equals(image, value)) {
                    return;
                }

                NotifyChange(() => ImageData);
            }
        }

        private async Task LoadImageAsync() {
            // The URL is snapshotted so a change made during the await can be detected afterwards.
            var imageUrl = ImageUrl;
            try {
                if (!string.IsNullOrEmpty(imageUrl)) {
                    var data = Owner != null
                        ? await Owner.UrlImageCache.GetAsync(imageUrl, ImageRefreshIntervalSeconds).ConfigureAwait(false)
                        : await UrlImageCache.DownloadAsync(imageUrl).ConfigureAwait(false);

                    // The URL changed while loading, so the result is discarded. _lastImageUrl
                    // stays old, and CheckChanges then sees a mismatch and fetches again.
                    if (!string.Equals(imageUrl, ImageUrl, StringComparison.Ordinal)) {
                        return;
                    }

                    bytes = data.Bytes;
                    image = data.Image;
                }
                else {
                    bytes = null;
                    image = null;
                }

                _lastImageUrl = imageUrl;
                _lastUpdate = DateTime.Now;
            }
            catch {
                if (string.Equals(imageUrl, ImageUrl, StringComparison.Ordinal)) {
                    bytes = null;
                    image = null;
                    _lastImageUrl = imageUrl;
                    _lastUpdate = DateTime.Now;
                }
            }
        }

        private void EnsureInitialImageLoaded() {
            if (initialLoadCompleted) {
                return;
            }

            lock (initialLoadSync) {
                if (!initialLoadCompleted) {
                    // Blocks the caller until the load finishes. The awaits inside use
                    // ConfigureAwait(false), so their continuations don't need this thread's
                    // context.
                    LoadImageAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    // Set even after a failed load, because LoadImageAsync catches its own errors.
                    initialLoadCompleted = true;
                }
            }
        }

        private async Task RefreshImageAsync() {
            try {
                await LoadImageAsync().ConfigureAwait(false);
                // Assigning null triggers the ImageData notification so bindings re-read the new
                // image.
                ImageData = null;
            }
            catch {
            }
            finally {
                // Always releases the flag so a later CheckChanges can start another refresh.
                Interlocked.Exchange(ref refreshInProgress, 0);
            }
        }

        public override void UpdateData(GameData data, Action<IBindable> postAction) {
            base.UpdateData(data, postAction);
            CheckChanges();
        }

        private void CheckChanges() {
            // No background refresh runs until the first synchronous load has completed.
            if (!initialLoadCompleted) {
                return;
            }

            // For example, with an interval of 60 and a last update 61 s ago, a refresh starts.
            // With an interval of 0, Math.Max raises it to 1 second.
            if ((DateTime.Now - _lastUpdate).TotalSeconds > Math.Max(1, ImageRefreshIntervalSeconds) || _lastImageUrl != ImageUrl) {
                // The timestamp is reset before the flag check, so while a refresh is already
                // running this attempt is skipped and waits another interval.
                _lastUpdate = DateTime.Now;
                if (Interlocked.CompareExchange(ref refreshInProgress, 1, 0) == 0) {
                    _ = RefreshImageAsync();
                }
            }
        }

        public object GetWebData(object previous, bool visible) {
            // Returns a new /imagetemp/ path, with a new GUID file, only when the image object has
            // changed. Otherwise it returns null.
            if (oldWebImage != ImageData) {
                if (ImageData!=null) {
                    oldWebImage = ImageData;
                    var guid = Guid.NewGuid();
                    File.WriteAllBytes("temp/" + guid, bytes);
                    return "/imagetemp/" + guid;
                }
            }
            return null;
        }

        private string lastImageUrlValue;

        /// <summary>
        /// Incoming web data is ignored.
        /// </summary>
        public void IncomingData(string data) {
        }

        public override string ComponentTypeName => "Image from Url";
    }
}
