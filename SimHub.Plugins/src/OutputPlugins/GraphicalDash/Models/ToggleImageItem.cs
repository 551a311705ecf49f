/*
 * Base dash component that shows one of two images depending on a boolean, with the off image
 * optionally kept underneath the on image. Image paths are stored as strings and resolved through
 * GetImage whenever the data properties are read. Setting a path or a sizing option raises Width
 * and Height notifications, because with AutoSize on the requested size comes from the image
 * dimensions times AutoSizeScale. ShowOffImage combines Value and StackImagesWhenOn for the view.
 */
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.EditorControls;
using System.ComponentModel;
using System.Windows.Media;
using System.Xml.Serialization;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    [DesignerIcon(@"/SimHub.Plugins;component/Resources/comp_image_toggle.png")]
    public class ToggleImageItem : DrawableItem
    {
        private string onImage;
        private string offImage;
        private bool value;
        private bool stackImagesWhenOn = true;
        private bool autoSize;
        private double autoSizeScale = 1.0;

        /// <summary>
        /// Specifies the image URI for the on image.
        /// </summary>
        [Category("Toggle Image")]
        [Editor(typeof(ImageEditor), typeof(ImageEditor))]
        public string OnImage
        {
            get => this.onImage;
            set
            {
                // Because the comparison is ordinal, only an exact change of the path string
                // raises notifications. Size and image data, which depend on this path, are
                // announced before the path itself.
                if (string.Equals(this.onImage, value, System.StringComparison.Ordinal))
                    return;
                this.onImage = value;
                this.OnPropertyChanged(nameof(Width));
                this.OnPropertyChanged(nameof(Height));
                this.OnPropertyChanged(nameof(OnImageData));
                this.OnPropertyChanged(nameof(OnImage));
            }
        }

        /// <summary>
        /// Specifies the image URI for the off image.
        /// </summary>
        [Category("Toggle Image")]
        [Editor(typeof(ImageEditor), typeof(ImageEditor))]
        public string OffImage
        {
            get => this.offImage;
            set
            {
                if (string.Equals(this.offImage, value, System.StringComparison.Ordinal))
                    return;
                this.offImage = value;
                this.OnPropertyChanged(nameof(Width));
                this.OnPropertyChanged(nameof(Height));
                this.OnPropertyChanged(nameof(OffImageData));
                this.OnPropertyChanged(nameof(OffImage));
            }
        }

        /// <summary>
        /// Resolved again on each read from the current path; a null result from GetImage yields
        /// null here instead of throwing.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public ImageSource OnImageData => this.GetImage(this.OnImage)?.Image;

        [Browsable(false)]
        [JsonIgnore]
        public ImageSource OffImageData => this.GetImage(this.OffImage)?.Image;

        /// <summary>
        /// True if toggle value is true (select on image)
        /// </summary>
        [Category("Toggle Image")]
        public virtual bool Value
        {
            get => this.value; set
            {
                if (this.value == value)
                    return;
                this.value = value;
                // ShowOffImage depends on Value, so it is announced together with it.
                this.OnPropertyChanged(nameof(ShowOffImage));
                this.OnPropertyChanged(nameof(Value));
            }
        }
        /// <summary>
        /// will stack off and on image when value is true
        /// </summary>
        [Category("Toggle Image")]
        public bool StackImagesWhenOn { get => this.stackImagesWhenOn; set
            {
                if (this.stackImagesWhenOn == value)
                    return;
                this.stackImagesWhenOn = value;
                this.OnPropertyChanged(nameof(ShowOffImage));
                this.OnPropertyChanged(nameof(StackImagesWhenOn));
            }
        }

        public override string ComponentTypeName => "Toggle Image";

        public override double GetRequestedHeight()
        {
            // The on image wins when its height is known, and the off image is used only when the
            // on image gives none. For example, a 40-high on image with AutoSizeScale 1.5 requests
            // 60. When AutoSize is off or neither image reports a height, -1 is returned.
            if (this.GetImage(this.OnImage)?.GetSize()?.Height is double onSize && this.AutoSize)
            {
                return onSize * this.AutoSizeScale;
            }
            else if (this.GetImage(this.OffImage)?.GetSize()?.Height is double offSize && this.AutoSize)
            {
                return offSize * this.AutoSizeScale;
            }
            return -1;
        }

        public override double GetRequestedWidth()
        {
            // Uses the same order as GetRequestedHeight: the on image's width first, then the off
            // image's width, and -1 when AutoSize is off or no width is available.
            if (this.GetImage(this.OnImage)?.GetSize()?.Width is double onSize && this.AutoSize)
            {
                return onSize * this.AutoSizeScale;
            }
            else if (this.GetImage(this.OffImage)?.GetSize()?.Width is double offSize && this.AutoSize)
            {
                return offSize * this.AutoSizeScale;
            }
            return -1;
        }

        /// <summary>
        /// Toggling this changes whether GetRequestedWidth and GetRequestedHeight return
        /// image-based sizes, hence the Width and Height notifications.
        /// </summary>
        public bool AutoSize { get => this.autoSize; set
            {
                if (this.autoSize == value)
                    return;
                this.autoSize = value;
                this.OnPropertyChanged(nameof(Width));
                this.OnPropertyChanged(nameof(Height));
                this.OnPropertyChanged(nameof(AutoSize));
            }
        }

        public double AutoSizeScale { get => this.autoSizeScale; set
            {
                if (this.autoSizeScale == value)
                    return;
                this.autoSizeScale = value;
                this.OnPropertyChanged(nameof(Width));
                this.OnPropertyChanged(nameof(Height));
                this.OnPropertyChanged(nameof(AutoSizeScale));
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        public bool ShowOffImage => !this.Value || this.StackImagesWhenOn;


        /// <summary>
        /// Fixed at true for every instance, including subclasses, and hidden from the property
        /// grid.
        /// </summary>
        [Browsable(false)]
        public readonly bool IsToggleImage = true;
    }
}
