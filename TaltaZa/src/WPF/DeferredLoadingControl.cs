using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace TaltaZa.WPF
{
    /// <summary>
    /// Builds its content only when it is first shown, after the surrounding page has rendered,
    /// so a settings page that is never opened costs nothing.
    /// </summary>
    public class DeferredLoadingControl : ContentControl
    {
        private Func<object> contentFactory;

        public DeferredLoadingControl(Func<object> contentFactory)
        {
            this.contentFactory = contentFactory;
            Loaded += DeferredLoadingControl_Loaded;
        }

        private void DeferredLoadingControl_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= DeferredLoadingControl_Loaded;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                var factory = contentFactory;
                contentFactory = null;
                if (factory != null)
                {
                    Content = factory();
                }
            }));
        }
    }
}
