/*
 * Dashboard image element that shows a picture chosen by path and can size itself from that
 * picture. With AutoSize on, GetRequestedWidth and GetRequestedHeight return the image's size
 * times AutoSizeScale, and the base Width and Height getters then use these sizes instead of the
 * stored ones. Changing the image, AutoSize or the scale raises Width and Height so bound views
 * re-read the size.
 */
using System.Windows.Media;
using System.ComponentModel;
using Newtonsoft.Json;
using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    [DesignerIcon(@"/SimHub.Plugins;component/Resources/comp_image.png")]
    public class ImageItem : DrawableItem
    {
        /// <summary>
        /// Multiplier applied to the image's own size when AutoSize is on; 1 keeps the natural
        /// size.
        /// </summary>
        private double autoSizeScale = 1;

        private string _Image;
        private bool _AutoSize;

        /// <summary>
        /// Get/Set the image path
        /// </summary>
        [Category("Image")]
        [Editor(typeof(SimHub.Plugins.OutputPlugins.EditorControls.ImageEditor), typeof(SimHub.Plugins.OutputPlugins.EditorControls.ImageEditor))]
        public string Image
        {
            get
            {
                return _Image;
            }
            set
            {
                if (string.Equals(_Image, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _Image = value;
                // Width and Height are raised because with AutoSize on they come from the new
                // image's size.
                RaisePropertyChanged(nameof(Width));
                RaisePropertyChanged(nameof(Height));
                RaisePropertyChanged(nameof(ImageData));
                RaisePropertyChanged(nameof(Image));
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        [WebIgnore]
        public ImageSource ImageData
        {
            get
            {
                var imageSource = this.GetImage(Image);
                return imageSource?.Image;
            }
        }

        public override string ComponentTypeName
        {
            get
            {
                return "Image";
            }
        }

        public override double GetRequestedHeight()
        {            
            // The image is resolved again on every call, and GetSize may return null, in which
            // case no size is requested.
            var imageSource = this.GetImage(Image);            
            var sourceSize = imageSource?.GetSize();
            // Example: a 200×80 image with scale 1.5 requests a height of 120 (and a width of 300
            // in GetRequestedWidth).
            if (sourceSize != null && AutoSize)
            {
                return sourceSize.Value.Height * AutoSizeScale;
            }

            // -1 tells the base getter to keep the stored height.
            return -1;
        }

        public override double GetRequestedWidth()
        {
            var imageSource = this.GetImage(Image);
            var sourceSize = imageSource?.GetSize();
            if (sourceSize != null && AutoSize)
            {
                return sourceSize.Value.Width* AutoSizeScale;
            }

            return -1;
        }

        public bool AutoSize 
        {
            get
            {
                return _AutoSize;
            }
            set
            {
                if (_AutoSize == value)
                {
                    return;
                }
                _AutoSize = value;
                // Turning AutoSize on or off switches Width and Height between the image size and
                // the stored values, so both are re-raised.
                RaisePropertyChanged(nameof(Width));
                RaisePropertyChanged(nameof(Height));
                RaisePropertyChanged(nameof(AutoSize));
            }
        }

        public double AutoSizeScale
        {
            get
            {
                return autoSizeScale;
            }
            set
            {
                if (autoSizeScale == value)
                {
                    return;
                }
                autoSizeScale = value;
                RaisePropertyChanged(nameof(Width));
                RaisePropertyChanged(nameof(Height));
                RaisePropertyChanged(nameof(AutoSizeScale));
            }
        }
    }
}
