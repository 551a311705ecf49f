/*
 * Metro-styled window that scales its content by the main window's scale factor and empties WPF's
 * internal queue of pending automation events. On load, the content gets a uniform ScaleTransform
 * taken from the main window, and GetScale reports that same factor, falling back to 1.0. The
 * automation queue is drained through reflection each time the window gains focus and again as it
 * begins closing. Automation peers for this window are created as FakeWindowsPeer.
 */
using System.Reflection;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using MahApps.Metro.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Interop;

namespace SimHub.Plugins.UI.Scaling
{
    /// <summary>
    /// Because of weird issue in .Net 4 with automation peers/clients, we need to inject code so that these memory leak doesn't happen.
    /// https://developercommunity.visualstudio.com/content/problem/72054/memory-leak-in-wpf-class-system-windows-contextlay.html
    /// </summary>
    public class ScaledMetroWindow : MetroWindow, IScaledWindow
    {
        /// <summary>
        /// Reaches non-public framework members by name through reflection, so a missing type or
        /// member yields a null lookup and the following call throws.
        /// </summary>
        public static void RemoveAutomationClients(Window w)
        {
            // The layout manager is fetched for the window's dispatcher, not for the window
            // itself.
            var contextLayoutManager = Assembly.GetAssembly(typeof(ContentElement)).GetType("System.Windows.ContextLayoutManager")
                .GetMethod("From", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { w.Dispatcher });

            var automationEvents = contextLayoutManager.GetType().GetProperty("AutomationEvents", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(contextLayoutManager, null);
            var eventsCountField = automationEvents.GetType().GetField("_count", BindingFlags.Instance | BindingFlags.NonPublic);
            var eventsHeadField = automationEvents.GetType().GetField("_head", BindingFlags.Instance | BindingFlags.NonPublic);
            var eventsRemoveMethod = automationEvents.GetType().GetMethod("Remove", BindingFlags.Instance | BindingFlags.NonPublic);

            // Removes the current head entry one at a time until the _count field reads zero; on
            // an empty queue nothing is invoked.
            while ((int)eventsCountField.GetValue(automationEvents) > 0)
            {
                var head = eventsHeadField.GetValue(automationEvents);
                eventsRemoveMethod.Invoke(automationEvents, new object[] { head });
            }
        }

        /// <summary>
        /// Drains the queue before base handling, so it runs even if a Closing handler later
        /// cancels the close.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            RemoveAutomationClients(this);
            base.OnClosing(e);
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FakeWindowsPeer(this);
        }

        public ScaledMetroWindow()
        {
            // FindResource throws if the CustomSimhub style cannot be resolved.
            Style = (Style)FindResource("CustomSimhub");
            this.Loaded += ScaledMetroWindow_Loaded;
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            RemoveAutomationClients(this);
        }

        #region Implementation of IScaledWindow

        public double GetScale()
        {
            // Defers to the application's main window and returns 1.0 when that window is missing
            // or is not an IScaledWindow.
            return (System.Windows.Application.Current.MainWindow as IScaledWindow)?.GetScale() ?? 1.0;
        }

        #endregion

        #region Scaling

        private void ScaledMetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            IScaledWindow parentWindow = System.Windows.Application.Current.MainWindow as IScaledWindow;
            if (parentWindow != null)
            {
                // For example, a scale of 1.5 gives a 1.5x transform on both axes; as a
                // LayoutTransform it enlarges the measured layout size, not only the rendering.
                var scale = parentWindow.GetScale();
                (Content as FrameworkElement).LayoutTransform = new ScaleTransform(scale, scale);
            }
        }

        #endregion
    }
}
