using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    /// <summary>
    /// Tab control restyled through its own default style key, with a settable header font size.
    /// </summary>
    public class SHTabControl : TabControl
    {
        static SHTabControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SHTabControl), new FrameworkPropertyMetadata(typeof(SHTabControl)));
        }

        public static readonly DependencyProperty HeaderFontSizeProperty =
            DependencyProperty.Register(nameof(HeaderFontSize), typeof(double), typeof(SHTabControl), new PropertyMetadata(SystemFonts.MessageFontSize));

        public double HeaderFontSize
        {
            get => (double)GetValue(HeaderFontSizeProperty);
            set => SetValue(HeaderFontSizeProperty, value);
        }
    }

    /// <summary>
    /// Tab of an SHTabControl; its look comes from the default style keyed to this type.
    /// </summary>
    public class SHTabItem : TabItem
    {
        static SHTabItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SHTabItem), new FrameworkPropertyMetadata(typeof(SHTabItem)));
        }
    }
}
