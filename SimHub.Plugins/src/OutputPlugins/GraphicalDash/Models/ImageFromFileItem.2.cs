/*
 * Displays an image read from a local file path and reloads it when the path or the file's write
 * time changes. The ImageData getter loads the file lazily and caches it, keyed by the path it was
 * loaded from. UpdateData polls the file about once a second and clears that key so the next read
 * reloads. GetWebData publishes each newly loaded image by copying the file into a temp folder.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    [DesignerIcon("/SimHub.Plugins;component/Resources/comp_image.png")]
    public class ImageFromFileItem : DrawableItem, IWeb
    {
        private string _imagePath;
        /// <summary>
        /// Holds the path the cached image came from; ImageData reloads whenever this differs from
        /// ImagePath.
        /// </summary>
        private string _lastImagePathValue;
        [JsonIgnore, WebIgnore]
        private DateTime _lastUpdate;

        [JsonIgnore, WebIgnore]
        private ImageSource image;
        /// <summary>
        /// Write time of the file when it was loaded, or DateTime.MinValue when it was missing;
        /// UpdateData compares it with the current write time.
        /// </summary>
        [JsonIgnore, WebIgnore]
        private DateTime _lastFileUpdate;

        [Category("Image")]
        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                if (String.Equals(_imagePath, value))
                    return;
                
                _imagePath = value;
                // Width, Height and ImageData are notified too, so bound views re-read them for
                // the new file.
                UpdateAppearance("Width");
                UpdateAppearance("Height");
                UpdateAppearance("ImageData");
                UpdateAppearance("ImagePath");
            }
        }
        
        /// <summary>
        /// Setting this also notifies ImageData, so clearing it to null makes views re-read the
        /// image and forces a reload on that read.
        /// </summary>
        [JsonIgnore, WebIgnore]
        private string _lastImagePath
        {
            get { return _lastImagePathValue; }
            set
            {
                if (String.Equals(_lastImagePathValue, value))
                    return;
                
                _lastImagePathValue = value;
                
                UpdateAppearance("ImageData");
                UpdateAppearance("_lastImagePath");
            }
        }

        [Browsable(false)]
        [JsonIgnore, WebIgnore]
        public ImageSource ImageData
        {
            get
            {
                // Reload only when the path changed since the last load, e.g. after UpdateData set
                // _lastImagePath to null; otherwise the cached image is returned.
                if (_lastImagePath != ImagePath)
                {
                    try
                    {
                        image = File.Exists(ImagePath)
                            ? DashboardImage.LoadImage(File.ReadAllBytes(ImagePath))
                            : null;
                        _lastFileUpdate = File.Exists(ImagePath) ? File.GetLastWriteTime(ImagePath) : DateTime.MinValue;
                    }
                    catch
                    {
                        // A read or decode failure leaves no image; the path is still recorded
                        // below so the failure is not retried on every read.
                        image = null;
                    }

                    _lastImagePath = ImagePath;
                    _lastUpdate = DateTime.Now;
                }

                return image;
            }
            set
            {
                // Assigning only raises an ImageData notification, and only when the value differs
                // from the cached image.
                if (object.Equals(image, value))
                    return;

                UpdateAppearance("ImageData");
            }
        }

        public override void UpdateData(GameReaderCommon.GameData data, Action<IBindable> postAction)
        {
            base.UpdateData(data, postAction);

            // The file is checked at most about once a second: 1.2 seconds after the last load or
            // check the test runs, 0.8 seconds after it is skipped.
            if ((DateTime.Now - _lastUpdate).TotalSeconds > 1)
            {
                _lastUpdate = DateTime.Now;

                try
                {
                    // A missing file is ignored here, so a deleted file keeps its last image; a
                    // changed write time forces the next ImageData read to reload.
                    if (File.Exists(ImagePath) && _lastFileUpdate != File.GetLastWriteTime(ImagePath))
                    {
                        _lastImagePath = null;
                        ImageData = null;
                    }
                }
                catch
                {
                }
            }
        }

        private ImageSource oldWebImage;

        public object GetWebData(object previous, bool visible)
        {
            // Publishes only when the image object changed since the last call; reading ImageData
            // here can itself load the file.
            if (oldWebImage != ImageData)
            {
                oldWebImage = ImageData;
                if (oldWebImage == null) return null;
                var guid = Guid.NewGuid();
                // The file is copied under a new GUID name into temp, and the returned relative
                // path refers to that copy.
                File.Copy(ImagePath, @"temp/" + guid);
                return @"/imagetemp/" + guid;
            }

            return null;
        }

        public void IncomingData(string data)
        {
        }

        public override string ComponentTypeName
        {
            get { return "Image from file"; }
        }
    }
}
