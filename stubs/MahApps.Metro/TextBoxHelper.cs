// Stand-in for MahApps.Metro's TextBoxHelper (outside library, not served): the attached Watermark and
// ClearTextButton settings of a text box. The watermark is shown as the box's tool tip while it has none;
// the clear-button setting is kept for a template to read.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public static class TextBoxHelper
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached("Watermark", typeof(string), typeof(TextBoxHelper), new PropertyMetadata(null, OnWatermarkChanged));
        public static readonly DependencyProperty ClearTextButtonProperty = DependencyProperty.RegisterAttached("ClearTextButton", typeof(bool), typeof(TextBoxHelper), new PropertyMetadata(false));

        public static string GetWatermark(DependencyObject element) => (string)element.GetValue(WatermarkProperty);

        public static void SetWatermark(DependencyObject element, string value) => element.SetValue(WatermarkProperty, value);

        public static bool GetClearTextButton(DependencyObject element) => (bool)element.GetValue(ClearTextButtonProperty);

        public static void SetClearTextButton(DependencyObject element, bool value) => element.SetValue(ClearTextButtonProperty, value);

        private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element && (element.ToolTip == null || Equals(element.ToolTip, e.OldValue)))
            {
                element.ToolTip = e.NewValue;
            }
        }
    }
}
