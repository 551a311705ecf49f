/*
 * Lets the user pick or clear the monitor held in a bound MonitorChoice object, raising
 * MonitorChanged after each change so the owner can react. Both actions change that object in
 * place rather than replacing the Monitor property, so the dependency property itself reports no
 * change.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Logique d'interaction pour MonitorChoiceControl.xaml
    /// </summary>
    public partial class MonitorChoiceControl : UserControl
    {
        public static readonly DependencyProperty MonitorProperty =
            DependencyProperty.Register("Monitor", typeof(MonitorChoice),
                typeof(MonitorChoiceControl), new PropertyMetadata(null));

        public MonitorChoiceControl()
        {
            this.InitializeComponent();
        }

        public MonitorChoice Monitor
        {
            get => (MonitorChoice)GetValue(MonitorProperty);
            set => SetValue(MonitorProperty, value);
        }

        private void clear_Click(object sender, RoutedEventArgs e)
        {
            // Monitor must already be set; it is cleared in place and the event is raised without
            // any check.
            this.Monitor.Clear();
            this.MonitorChanged?.Invoke(this, new RoutedEventArgs());
        }
        public event RoutedEventHandler MonitorChanged;

        private void pickMonitor_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new EditorControls.ScreenPickerDialog()
            {
                SelectedMonitor = this.Monitor.Monitor
            };

            // The callback runs after the picker closes; only an OK result stores the choice and
            // raises MonitorChanged, so cancelling leaves the monitor as it was.
            dlg.ShowDialogWindow(this, () =>
            {
                if (dlg.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    this.Monitor.SetMonitor(dlg.SelectedMonitor);
                    this.MonitorChanged?.Invoke(this, new RoutedEventArgs());
                }
            });
        }
    }
}
