/*
 * A content control whose Text property, the XAML content property with an empty-string default,
 * holds the inline text. Its appearance comes from the default style keyed to SHInlineInfo.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SimHub.Plugins.Styles
{
    [ContentProperty("Text")]
    public class SHInlineInfo : ContentControl
    {
        public static readonly DependencyProperty TextProperty;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        static SHInlineInfo()
        {
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SHSection), new PropertyMetadata(""));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SHInlineInfo), new FrameworkPropertyMetadata(typeof(SHInlineInfo)));
        }
    }
}
