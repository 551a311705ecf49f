/*
 * Shows a short-lived message panel over a dashboard editor view. A message fades the panel in
 * with a title, a value and an optional progress bar, and a null message fades it out.
 * MessageChanged queues all of its work on the control's dispatcher, so callers on other threads
 * can use it, and daOverlay carries the fade state from one call to the next. Nothing happens
 * unless the EditorModel's dashboard is not an overlay.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Windows.Controls
{
    /// <summary>
    /// Interaction logic for DashControlsMessagesOverlay.xaml
    /// </summary>
    public partial class DashControlsMessagesOverlay : UserControl
    {
        /// <summary>
        /// Dependency property so the hosting XAML can bind the editor model whose dashboard
        /// settings decide whether messages show.
        /// </summary>
        public static readonly DependencyProperty EditorModelProperty =
            DependencyProperty.Register(
                "EditorModel",
                typeof(EditorModel),
                typeof(DashControlsMessagesOverlay),
                new PropertyMetadata(null)
            );

        public EditorModel EditorModel
        {
            get { return (EditorModel)GetValue(EditorModelProperty); }
            set { SetValue(EditorModelProperty, value); }
        }

        /// <summary>
        /// Holds the last fade animation started. A completed fade-out sets it back to null, so the
        /// next fade-in starts from the panel's Opacity.
        /// </summary>
        private DoubleAnimation daOverlay;

        public DashControlsMessagesOverlay()
        {
            InitializeComponent();
            // The panel starts hidden and fully transparent until the first message arrives.
            MessageOverlay.Opacity = 0;
            MessageOverlay.Visibility = Visibility.Hidden;
        }

        public void MessageChanged(PluginMessageEventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // A null message asks to hide the panel and skips the settings check. A real
                // message needs both the global on-dash messaging setting and the dashboard's own
                // flag.
                if(e == null || (GraphicalDashPlugin.GetSettings().EnableOnDashMessaging && EditorModel?.Dashboard.EnableOnDashboardMessaging == true))
                {
                    // With no EditorModel this compares null with false, which is false, so
                    // nothing happens.
                    if (EditorModel?.Dashboard?.IsOverlay == false)
                    {
                        MessageOverlay.Visibility = Visibility.Visible;

                        if (e != null)
                        {
                            // Equal min and max are excluded so the division never divides by
                            // zero. Example: min 0, max 200 and current 50 give 50 / 200 * 100 =
                            // 25 percent.
                            if (e.CurrentValue != null && e.MaxValue != null && e.MinValue != null && (double)e.MaxValue != (double)e.MinValue)
                            {
                                pbmessage.Value = ((double)e.CurrentValue - (double)e.MinValue) / ((double)e.MaxValue - (double)e.MinValue) * 100;
                                pbmessage.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                pbmessage.Visibility = Visibility.Hidden;
                            }
                            lblMessageTitle.Content = e?.MessageTitle;
                            lblMessageValue.Content = e?.Value;

                            var doubleAnimation = new DoubleAnimation();
                            doubleAnimation.From = (double?)daOverlay?.GetValue(UserControl.OpacityProperty) ?? MessageOverlay.Opacity;
                            // Clears any running opacity animation before the new fade-in starts.
                            MessageOverlay.BeginAnimation(Control.OpacityProperty, null);

                            doubleAnimation.To = 1;
                            doubleAnimation.Duration = new Duration(System.TimeSpan.FromSeconds(0.2));
                            MessageOverlay.BeginAnimation(Control.OpacityProperty, doubleAnimation);

                            daOverlay = doubleAnimation;
                        }
                        else
                        {
                            var doubleAnimation = new DoubleAnimation();
                            doubleAnimation.Completed += (s, args) =>
                            {
                                daOverlay = null;
                            };
                            doubleAnimation.From = (double?)daOverlay?.GetValue(UserControl.OpacityProperty) ?? MessageOverlay.Opacity;
                            // The fade-out only lowers opacity, and Visibility stays Visible.
                            doubleAnimation.To = 0;
                            doubleAnimation.Duration = new Duration(System.TimeSpan.FromSeconds(0.2));
                            MessageOverlay.BeginAnimation(Control.OpacityProperty, doubleAnimation);

                            daOverlay = doubleAnimation;
                        }
                    }
                }
            });
        }
    }
}
