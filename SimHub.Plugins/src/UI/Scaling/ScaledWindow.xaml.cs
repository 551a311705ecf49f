/*
 * Plain WPF window that reports the main window's scale factor and, once loaded, applies it as a
 * uniform layout transform on its content.
 */
using System.Windows;
using System.Windows.Media;

namespace SimHub.Plugins.UI.Scaling
{
    public class ScaledWindow : Window, IScaledWindow
    {
        #region Implementation of IScaledWindow

        public ScaledWindow()
        {
            Loaded += ScaledMetroWindow_Loaded;
        }

        public double GetScale()
        {
            // Falls back to 1.0 when there is no main window or it does not implement
            // IScaledWindow.
            return (System.Windows.Application.Current.MainWindow as IScaledWindow)?.GetScale() ?? 1.0;
        }

        #endregion

        #region Scaling

        private void ScaledMetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            IScaledWindow parentWindow = System.Windows.Application.Current.MainWindow as IScaledWindow;
            // Without an IScaledWindow main window, the content keeps its default transform.
            if (parentWindow != null)
            {
                var scale = parentWindow.GetScale();
                (Content as FrameworkElement).LayoutTransform = new ScaleTransform(scale, scale);
            }
        }

        #endregion
    }
}
