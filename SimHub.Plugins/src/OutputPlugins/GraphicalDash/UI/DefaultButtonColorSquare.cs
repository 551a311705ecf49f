/*
 * A rounded-rectangle variant of the color button. It inherits the picker behaviour, adds a
 * CornerRadius property that defaults to 10 on every corner, and registers its own default style
 * key so the theme can give it a separate template.
 */
using System.Windows;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public class DefaultButtonColorSquare : DefaultButtonColor
    {
        public static readonly DependencyProperty CornerRadiusProperty;

        static DefaultButtonColorSquare()
        {
            CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(DefaultButtonColorSquare), new PropertyMetadata(new CornerRadius(10)));

            // That template still needs an element named mainEllipse, since the base class
            // attaches the click handler by that name.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DefaultButtonColorSquare), new FrameworkPropertyMetadata(typeof(DefaultButtonColorSquare)));
        }

        public CornerRadius CornerRadius
        {
            get
            {
                return (CornerRadius)GetValue(CornerRadiusProperty);
            }

            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }
    }
}
