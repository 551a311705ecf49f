/*
 * A button that opens its OpenURL value when clicked and takes its default style from a theme
 * style keyed by its own type. The constructor wires the click handler, so every instance gets
 * this behaviour without any XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    public class SHLinkButtonInline : Button
    {
        public static readonly DependencyProperty OpenURLProperty =
            DependencyProperty.Register("OpenURL", typeof(string), typeof(SHLinkButtonInline), new PropertyMetadata());

        public string OpenURL
        {
            get => (string)GetValue(OpenURLProperty);
            set => SetValue(OpenURLProperty, value);
        }
        static SHLinkButtonInline()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SHLinkButtonInline),
                new FrameworkPropertyMetadata(typeof(SHLinkButtonInline)));
        }

        public SHLinkButtonInline()
        {
            this.Click += SHLinkButtonInline_Click;
        }

        private void SHLinkButtonInline_Click(object sender, RoutedEventArgs e)
        {
            // Null, empty or whitespace values skip the call. Any exception from Process.Start is
            // caught and dropped, so a value that cannot be opened leaves the click with no
            // visible effect.
            if (!string.IsNullOrWhiteSpace(OpenURL))
                try
                {
                    System.Diagnostics.Process.Start(OpenURL);
                }
                catch
                {
                }
        }
    }
}
