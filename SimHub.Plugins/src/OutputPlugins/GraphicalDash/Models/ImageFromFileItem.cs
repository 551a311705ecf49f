/*
 * Dashboard item that shows an image read from a disk file. ImageData loads the file lazily and
 * keeps the result until the path changes or the file's write time moves. UpdateData polls the
 * file about once a second and clears the remembered path, so the next ImageData read reloads it.
 * Property-change notifications tell the view to read ImageData again. GetWebData copies the file
 * to a temp folder under a new GUID name, and it returns a matching URL only when the loaded image
 * object differs from the last one sent.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    [DesignerIcon("/SimHub.Plugins;component/Resources/comp_image.png")]
    public class ImageFromFileItem : DrawableItem, IWeb
    {
        private string _imagePath;
        private string _lastImagePathValue;
        [JsonIgnore, WebIgnore]
        private string _lastImagePath
        {
            get => _lastImagePathValue;
            set
            {
                // ImageData changes are raised only on a real change, so the null written by
                // UpdateData prompts a reload.
                if (string.Equals(_lastImagePathValue, value, StringComparison.Ordinal))
                    return;
                _lastImagePathValue = value;
                OnPropertyChanged(nameof(ImageData));
                OnPropertyChanged(nameof(_lastImagePath));
            }
        }
        [JsonIgnore, WebIgnore]
        private DateTime _lastUpdate;
        [JsonIgnore, WebIgnore]
        private ImageSource image;
        [JsonIgnore, WebIgnore]
        private DateTime _lastFileUpdate;

        [Category("Image")]
        public string ImagePath
        {
            get => _imagePath;
            set
            {
                if (string.Equals(_imagePath, value, StringComparison.Ordinal))
                    return;

                _imagePath = value;

                OnPropertyChanged(nameof(Width));
                OnPropertyChanged(nameof(Height));
                OnPropertyChanged(nameof(ImageData));
                OnPropertyChanged(nameof(ImagePath));
            }
        }

        [Browsable(false), JsonIgnore, WebIgnore]
        public ImageSource ImageData
        {
            get
            {
                // A null _lastImagePath, as set by UpdateData, never equals a non-null path, so it
                // forces a reload here.
                if (_lastImagePath != ImagePath)
                {
                    try
                    {
                        image = File.Exists(ImagePath) ? DashboardImage.LoadImage(File.ReadAllBytes(ImagePath)) : null;
                        // A missing file, or any read or decode error, gives a null image. The
                        // path is still recorded, so the failure isn't retried on every read. A
                        // missing file is stamped MinValue, so it reloads once it appears.
                        _lastFileUpdate = File.Exists(ImagePath) ? File.GetLastWriteTime(ImagePath) : DateTime.MinValue;
                    }
                    catch { image = null; }
                    _lastImagePath = ImagePath;
                    _lastUpdate = DateTime.Now;
                }
                return image;
            }
            set
            {
                if (Equals(image, value)) return;
                OnPropertyChanged(nameof(ImageData));
            }
        }

        public override void UpdateData(GameData data, Action<IBindable> postAction)
        {
            base.UpdateData(data, postAction);
            // The file's timestamp is checked at most once per second, and each reload in
            // ImageData also restarts this timer.
            if ((DateTime.Now - _lastUpdate).TotalSeconds > 1)
            {
                _lastUpdate = DateTime.Now;
                try
                {
                    if (File.Exists(ImagePath) && _lastFileUpdate != File.GetLastWriteTime(ImagePath))
                    {
                        _lastImagePath = null;
                        ImageData = null;
                    }
                }
                catch { }
            }
        }

        private ImageSource oldWebImage;

        public object GetWebData(object previous, bool visible)
        {
            // This is a reference comparison, so a new URL is sent only after ImageData has
            // reloaded; otherwise null means nothing changed.
            if (oldWebImage != ImageData)
            {
                oldWebImage = ImageData;
                if (oldWebImage == null) return null;
                var currImg = Guid.NewGuid();
                File.Copy(ImagePath, "temp/" + currImg);
                return "/imagetemp/" + currImg;
            }
            return null;
        }

        public void IncomingData(string data)
        {
            return;
        }

        public override string ComponentTypeName => "Image from file";
    }
}
