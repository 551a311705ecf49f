/*
 * Gives DefaultButtonColor a square variant with its own default style key, so a separate theme
 * template applies to it. It also adds a bindable CornerRadius that defaults to 10 on all corners.
 */
using System.Windows;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public class DefaultButtonColorSquare : DefaultButtonColor
    {
        static DefaultButtonColorSquare()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DefaultButtonColorSquare), new
               FrameworkPropertyMetadata(typeof(DefaultButtonColorSquare)));
        }

        public static readonly DependencyProperty CornerRadiusProperty =
           DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(DefaultButtonColorSquare), new PropertyMetadata(new CornerRadius(10.0)));


        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}
