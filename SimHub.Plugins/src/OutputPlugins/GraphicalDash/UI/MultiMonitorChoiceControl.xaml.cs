using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Picker for several monitors (a MultiMonitorChoice), beside MonitorChoiceControl: each pick adds one
    /// monitor to the list, Clear empties it; MonitorChanged tells listeners after either.
    /// </summary>
    public partial class MultiMonitorChoiceControl : UserControl
    {
        public static readonly DependencyProperty MonitorsProperty =
            DependencyProperty.Register("Monitors", typeof(MultiMonitorChoice),
                typeof(MultiMonitorChoiceControl), new PropertyMetadata(null));

        public MultiMonitorChoiceControl()
        {
            this.InitializeComponent();
        }

        public MultiMonitorChoice Monitors
        {
            get => (MultiMonitorChoice)GetValue(MonitorsProperty);
            set => SetValue(MonitorsProperty, value);
        }

        public event RoutedEventHandler MonitorChanged;

        private void clear_Click(object sender, RoutedEventArgs e)
        {
            // Monitors must be set before either button is used. The list is changed in place, so
            // the property itself gives no notice and MonitorChanged is how listeners learn of it.
            this.Monitors.MonitorChoices.Clear();
            this.MonitorChanged?.Invoke(this, new RoutedEventArgs());
        }

        private void addMonitor_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new EditorControls.ScreenPickerDialog();

            // The callback runs when the dialog closes. Only OK adds a monitor; a cancel leaves
            // the list alone and raises nothing.
            dlg.ShowDialogWindow(this, () =>
            {
                if (dlg.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    var choice = new MonitorChoice();
                    choice.SetMonitor(dlg.SelectedMonitor);
                    this.Monitors.MonitorChoices.Add(choice);
                    this.MonitorChanged?.Invoke(this, new RoutedEventArgs());
                }
            });
        }
    }
}
