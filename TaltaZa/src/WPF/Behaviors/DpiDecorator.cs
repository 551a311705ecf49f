/*
 * Cancels display DPI scaling for its content: once loaded, it applies the inverse of the
 * presentation source's device transform as a layout transform.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TaltaZa.WPF.Behaviors
{
    public class DpiDecorator : Decorator
    {
        public DpiDecorator()
        {
            Loaded += OnDpiLoaded;
        }

        private void OnDpiLoaded(object sender, RoutedEventArgs e)
        {
            Matrix dpimatrix = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            // At 150% scaling M11 is 1.5, giving a scale of 0.667, so one layout unit maps to one
            // physical pixel.
            ScaleTransform dpiTransform = new ScaleTransform(1 / dpimatrix.M11, 1 / dpimatrix.M22);
            if (dpiTransform.CanFreeze)
                dpiTransform.Freeze();
            LayoutTransform = dpiTransform;
        }
    }
}
