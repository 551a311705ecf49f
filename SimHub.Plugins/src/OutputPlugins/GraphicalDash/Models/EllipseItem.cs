/*
 * Dashboard ellipse element that adds a fill colour, an outline colour, an outline thickness and
 * an optional background image path to the shared drawable settings. Each setter ignores unchanged
 * values and raises its own notification. Changing the image path also raises
 * EllipseBackgroundImageData, whose getter resolves the path into an ImageSource on every read.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    [DesignerIcon(@"/SimHub.Plugins;component/Resources/comp_ellipse.png")]
    public class EllipseItem : DrawableItem
    {
        /// <summary>
        /// Defaults: a transparent fill and a white outline 5 units thick, so a new ellipse shows
        /// only its outline.
        /// </summary>
        private Color _FillColor = Colors.Transparent;
        private Color _EllipseColor = Colors.White;
        private double _EllipseThickness = 5;
        private string _EllipseBackgroundImage;

        [Browsable(false)]
        public override string ComponentTypeName
        {
            get
            {
                return "Ellipse";
            }
        }

        [Category("Ellipse")]
        public Color FillColor
        { 
            get
            {
                return _FillColor;
            }
            set
            {
                if (Color.Equals(_FillColor, value))
                {
                    return;
                }
                _FillColor = value;                
                RaisePropertyChanged(nameof(FillColor));
            }
        }

        [Category("Ellipse")]
        public Color EllipseColor
        { 
            get
            {
                return _EllipseColor;
            }
            set
            {
                if (Color.Equals(_EllipseColor, value))
                {
                    return;
                }
                _EllipseColor = value;                
                RaisePropertyChanged(nameof(EllipseColor));
            }
        }

        [Category("Ellipse")]
        public double EllipseThickness
        { 
            get
            {
                return _EllipseThickness;
            }
            set
            {
                if (_EllipseThickness == value)
                {
                    return;
                }
                _EllipseThickness = value;                
                RaisePropertyChanged(nameof(EllipseThickness));
            }
        }

        [Category("Ellipse")]
        [Editor(typeof(SimHub.Plugins.OutputPlugins.EditorControls.ImageEditor), typeof(SimHub.Plugins.OutputPlugins.EditorControls.ImageEditor))]
        public string EllipseBackgroundImage
        {
            get
            {
                return _EllipseBackgroundImage;
            }
            set
            {
                // The comparison is ordinal, so paths differing only in letter case count as a
                // change.
                if (string.Equals(_EllipseBackgroundImage, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _EllipseBackgroundImage = value;                
                // Raised first so bindings to the resolved image re-read the new path.
                RaisePropertyChanged(nameof(EllipseBackgroundImageData));
                RaisePropertyChanged(nameof(EllipseBackgroundImage));
            }
        }


        [Browsable(false)]
        [JsonIgnore]
        public System.Windows.Media.ImageSource EllipseBackgroundImageData
        {
            get
            {
                // Resolves the stored path through GetImage; null when the lookup yields nothing.
                var imageSource = this.GetImage(EllipseBackgroundImage);
                return imageSource?.Image;
            }
        }
    }
}
