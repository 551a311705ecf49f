using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// A text of the dashboard: its text (usually bound to a formula), font, colour, alignment and shadow; a
    /// behaviour (042) can drive its text and colours instead.
    /// </summary>
    public class TextItem : DrawableItem, ITextItem
    {
        /// <summary>
        /// Hidden from the property grid; "Text" names the component type.
        /// </summary>
        [Browsable(false)]
        public override string ComponentTypeName => "Text";

        /// <summary>
        /// The text a new item shows before it is bound.
        /// </summary>
        private string _text = "Text";

        [Category("Text")]
        public virtual string Text
        {
            get => _text;
            set
            {
                // Assigning the current value raises no change notification. All setters below
                // follow this rule.
                if (Equals(_text, value))
                    return;
                _text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        private Color _textColor = Colors.White;

        [Category("Text")]
        public virtual Color TextColor
        {
            get => _textColor;
            set
            {
                // Colors compare by their channels, so the same colour set again by a behaviour
                // raises nothing.
                if (Equals(_textColor, value))
                    return;
                _textColor = value;
                OnPropertyChanged(nameof(TextColor));
            }
        }

        private double _fontSize = 20;

        [Category("Text")]
        public virtual double FontSize
        {
            get => _fontSize;
            set
            {
                // Doubles compare exactly: 20 and 20.0 are equal, 20 and 20.0001 are not.
                if (Equals(_fontSize, value))
                    return;
                _fontSize = value;
                OnPropertyChanged(nameof(FontSize));
            }
        }

        /// <summary>
        /// Null leaves the font family unset.
        /// </summary>
        private string _fontFamily = null;

        [Category("Text")]
        public virtual string FontFamily
        {
            get => _fontFamily;
            set
            {
                if (Equals(_fontFamily, value))
                    return;
                _fontFamily = value;
                OnPropertyChanged(nameof(FontFamily));
            }
        }

        private FontWeight _fontWeight = FontWeights.Normal;

        [Category("Text")]
        public virtual FontWeight FontWeight
        {
            get => _fontWeight;
            set
            {
                if (Equals(_fontWeight, value))
                    return;
                _fontWeight = value;
                OnPropertyChanged(nameof(FontWeight));
            }
        }

        private FontStyle _fontStyle = FontStyles.Normal;

        [Category("Text")]
        public virtual FontStyle FontStyle
        {
            get => _fontStyle;
            set
            {
                if (Equals(_fontStyle, value))
                    return;
                _fontStyle = value;
                OnPropertyChanged(nameof(FontStyle));
            }
        }

        private HorizontalAlignment _horizontalAlignment = HorizontalAlignment.Left;

        [Category("Text")]
        public virtual HorizontalAlignment HorizontalAlignment
        {
            get => _horizontalAlignment;
            set
            {
                if (Equals(_horizontalAlignment, value))
                    return;
                _horizontalAlignment = value;
                OnPropertyChanged(nameof(HorizontalAlignment));
            }
        }

        private VerticalAlignment _verticalAlignment = VerticalAlignment.Top;

        [Category("Text")]
        public virtual VerticalAlignment VerticalAlignment
        {
            get => _verticalAlignment;
            set
            {
                if (Equals(_verticalAlignment, value))
                    return;
                _verticalAlignment = value;
                OnPropertyChanged(nameof(VerticalAlignment));
            }
        }

        /// <summary>
        /// An empty mask means no sample text is given.
        /// </summary>
        private string _textMask = "";

        /// <summary>
        /// A sample of the widest text expected (e.g. "000.0"), so the item keeps its layout as the value changes.
        /// </summary>
        [Category("Text")]
        public virtual string TextMask
        {
            get => _textMask;
            set
            {
                if (Equals(_textMask, value))
                    return;
                _textMask = value;
                OnPropertyChanged(nameof(TextMask));
            }
        }

        private bool _showShadow = false;

        [Category("Shadow")]
        public virtual bool ShowShadow
        {
            get => _showShadow;
            set
            {
                if (Equals(_showShadow, value))
                    return;
                _showShadow = value;
                OnPropertyChanged(nameof(ShowShadow));
            }
        }

        private Color _shadowColor = Colors.Black;

        [Category("Shadow")]
        public virtual Color ShadowColor
        {
            get => _shadowColor;
            set
            {
                if (Equals(_shadowColor, value))
                    return;
                _shadowColor = value;
                OnPropertyChanged(nameof(ShadowColor));
            }
        }

        /// <summary>
        /// Shadow defaults are depth 2, direction 315, blur 3 and opacity 1. They apply only while
        /// ShowShadow is true.
        /// </summary>
        private double _shadowDepth = 2;

        [Category("Shadow")]
        public virtual double ShadowDepth
        {
            get => _shadowDepth;
            set
            {
                if (Equals(_shadowDepth, value))
                    return;
                _shadowDepth = value;
                OnPropertyChanged(nameof(ShadowDepth));
            }
        }

        private double _shadowDirection = 315;

        [Category("Shadow")]
        public virtual double ShadowDirection
        {
            get => _shadowDirection;
            set
            {
                if (Equals(_shadowDirection, value))
                    return;
                _shadowDirection = value;
                OnPropertyChanged(nameof(ShadowDirection));
            }
        }

        private double _shadowBlur = 3;

        [Category("Shadow")]
        public virtual double ShadowBlur
        {
            get => _shadowBlur;
            set
            {
                if (Equals(_shadowBlur, value))
                    return;
                _shadowBlur = value;
                OnPropertyChanged(nameof(ShadowBlur));
            }
        }

        private double _shadowOpacity = 1;

        [Category("Shadow")]
        public virtual double ShadowOpacity
        {
            get => _shadowOpacity;
            set
            {
                if (Equals(_shadowOpacity, value))
                    return;
                _shadowOpacity = value;
                OnPropertyChanged(nameof(ShadowOpacity));
            }
        }

        /// <summary>
        /// Editor-only control: it is not saved, not shown in the grid and not used by the web
        /// side. Each read builds a new control bound to this item.
        /// </summary>
        [JsonIgnore, Browsable(false), WebIgnore]
        public override FrameworkElement ExtraEditControl => new UI.Extra.TextItemExtraEditControl { TextItem = this };

        /// <summary>
        /// Behaviours go through the properties, so the equal-value check and the change
        /// notification still apply.
        /// </summary>
        public void SetText(string value) => Text = value;

        public void SetTextColor(Color color) => TextColor = color;
    }
}
