// Stand-in for MahApps.Metro's TextBoxHelper (outside WPF control library, not served): the
// Watermark attached property, shown as the text box's tool tip while the box is empty.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public static class TextBoxHelper
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached(
            "Watermark", typeof(string), typeof(TextBoxHelper), new PropertyMetadata(null, OnWatermarkChanged));

        public static string GetWatermark(DependencyObject element) => (string)element.GetValue(WatermarkProperty);

        public static void SetWatermark(DependencyObject element, string value) => element.SetValue(WatermarkProperty, value);

        private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox box)
            {
                box.TextChanged -= ShowWatermark;
                box.TextChanged += ShowWatermark;
                ShowWatermark(box, null);
            }
        }

        private static void ShowWatermark(object sender, TextChangedEventArgs e)
        {
            var box = (TextBox)sender;
            box.ToolTip = string.IsNullOrEmpty(box.Text) ? GetWatermark(box) : null;
        }
    }
}
