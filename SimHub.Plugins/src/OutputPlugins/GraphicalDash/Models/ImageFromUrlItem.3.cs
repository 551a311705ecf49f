/*
 * Displays an image downloaded from a URL and downloads it again on a timer or when the URL
 * changes. CheckChanges, reached from the URL setter, UpdateData and every ImageData read, starts
 * at most one background task at a time under refreshLock. That task runs LoadImage, which fetches
 * the bytes synchronously and decodes them, then raises an ImageData notification. GetWebData
 * writes the kept bytes to a temp file for web clients.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    [DesignerIcon("/SimHub.Plugins;component/Resources/comp_image.png")]
    public class ImageFromUrlItem : DrawableItem, IWeb
    {
        private string _imageUrl;
        [Category("Image")]
        public string ImageUrl
        {
            get { return _imageUrl; }
            set
            {
                if (string.Equals(_imageUrl, value))
                    return;

                _imageUrl = value;
                UpdateAppearance("Width");
                UpdateAppearance("Height");
                UpdateAppearance("ImageData");
                // Changing the URL makes _lastImageUrl differ from it, so this call starts a
                // download right away.
                OnImageUrlChanged();
                UpdateAppearance("ImageUrl");

            }

        }

        public void OnImageUrlChanged()
        {
            CheckChanges();
        }

        /// <summary>
        /// Seconds between downloads of the same URL; CheckChanges treats values below 1 as 1.
        /// </summary>
        private int _imageRefreshIntervalSeconds = 60;

        [Category("Image")]
        public int ImageRefreshIntervalSeconds
        {
            get { return _imageRefreshIntervalSeconds; }
            set
            {
                if (_imageRefreshIntervalSeconds == value)
                    return;

                _imageRefreshIntervalSeconds = value;
                UpdateAppearance("Width");
                UpdateAppearance("Height");
                UpdateAppearance("ImageData");
                UpdateAppearance("ImageRefreshIntervalSeconds");
            }
        }

        [JsonIgnore, WebIgnore]
        private DateTime _lastUpdate;    

        /// <summary>
        /// URL of the last download started; when it differs from ImageUrl a refresh is triggered
        /// regardless of the interval.
        /// </summary>
        private string _lastImageUrlValue;
        
        [JsonIgnore, WebIgnore]
        private string _lastImageUrl
        {
            get { return _lastImageUrlValue; }
            set
            {
                if (string.Equals(_lastImageUrlValue, value))
                    return;

                _lastImageUrlValue = value;
                UpdateAppearance("ImageData");
                UpdateAppearance("_lastImageUrl");
            }
        }
        
        private Task refreshTask;
        private readonly object refreshLock = new object();
        /// <summary>
        /// Raw bytes of the last download, kept so GetWebData can write them out without
        /// downloading again.
        /// </summary>
        private byte[] bytes;
        [JsonIgnore, WebIgnore]
        private ImageSource image;
        private ImageSource oldWebImage;

        [Browsable(false)]
        [JsonIgnore, WebIgnore]
        public ImageSource ImageData
        {
            get {
                // Reading the image may start a background refresh; the value returned is whatever
                // the last finished download produced.
                CheckChanges();
                return image;
            }
            set
            {
                if (object.Equals(image, value))
                    return;

                UpdateAppearance("ImageData");
            }
        }

        private void LoadImage()
        {
            // The timestamp and URL are recorded before downloading, so a failed or slow download
            // is not restarted until the interval passes again.
            _lastUpdate = DateTime.Now;
            _lastImageUrl = ImageUrl;
            
            try
            {
                // A null or empty URL clears the image without making a request.
                if (!string.IsNullOrEmpty(ImageUrl))
                {
                    using (WebClient wc = new WebClient())
                    {
                        bytes = wc.DownloadData(ImageUrl);
                        image = DashboardImage.LoadImage(bytes);
                    }
                }
                else
                {
                    image = null;
                }
            }
            catch
            {
                // Network or decode errors leave no image; if the request itself fails, bytes keep
                // their earlier content.
                image = null;
            }
        }

        public override void UpdateData(GameReaderCommon.GameData data, Action<IBindable> postAction)
        {
            base.UpdateData(data, postAction);
            
            CheckChanges();
        }

        private void CheckChanges()
        {
            // E.g. with ImageRefreshIntervalSeconds at 60 a refresh starts once 60 seconds have
            // passed; with 0 or a negative value, after 1 second.
            if ((DateTime.Now - _lastUpdate).TotalSeconds > Math.Max(1,ImageRefreshIntervalSeconds) || _lastImageUrl != ImageUrl)
            {
                _lastUpdate = DateTime.Now;
                // If a download is still running this call does nothing more; _lastUpdate was
                // already reset, so a timer refresh waits another interval, while a changed URL is
                // retried on the next call.
                lock (refreshLock) if (refreshTask == null)
                {
                    refreshTask = Task.Run(() =>
                    {
                        try
                        {
                            LoadImage();
                            // Assigning null here only raises the ImageData notification so views
                            // read the newly loaded image.
                            ImageData = null;
                        }
                        catch
                        {
                        }
                        finally
                        {
                            // Clearing the task under the lock lets the next CheckChanges start a
                            // new download, even after an exception.
                            lock (refreshLock) refreshTask = null;
                        }
                    });
                }
            }
        }

        public object GetWebData(object previous, bool visible)
        {
            // Only a new, non-null image is published, each written under a fresh GUID file name
            // in temp.
            if (oldWebImage != ImageData && ImageData!=null)
            {
                oldWebImage = ImageData;
                var guid = Guid.NewGuid();
                File.WriteAllBytes(@"temp/" + guid, bytes);
                return @"/imagetemp/" + guid;
            }

            return null;
        }

        public void IncomingData(string data)
        {
        }

        public override string ComponentTypeName
        {
            get { return "Image from Url"; }
        }
    }
}
