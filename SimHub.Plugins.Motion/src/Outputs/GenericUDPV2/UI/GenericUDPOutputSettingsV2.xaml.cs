/*
 * WPF settings panel bound to a GenericUDPOutputV2 through the Output dependency property. Its
 * buttons open the protocol editor dialog and the logging window. The logging checkbox needs a
 * confirmation before it can be turned on.
 */
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.GenericUDPV2.UI
{
    /// <summary>
    /// Interaction logic for GenericUDPOutputSettingsV2.xaml
    /// </summary>
    public partial class GenericUDPOutputSettingsV2 : UserControl
    {

        /// <summary>
        /// The default is null, and the click handlers dereference Output without checking it, so
        /// it must be bound before any click.
        /// </summary>
        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register(nameof(Output), typeof(GenericUDPOutputV2), typeof(GenericUDPOutputSettingsV2), new PropertyMetadata(null));

        public GenericUDPOutputSettingsV2()
        {
            InitializeComponent();
        }

        public GenericUDPOutputV2 Output
        {
            get { return (GenericUDPOutputV2)GetValue(OutputProperty); }
            set { SetValue(OutputProperty, value); }
        }

        private async void EditProtocol_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives this panel's Output reference, so it edits the same output
            // object.
            await new GenericUDPOutputSettingsProtocol() { Output = Output }.ShowDialogWindowAsync(this);
        }

        private async void SHToggleCheckbox_Click(object sender, RoutedEventArgs e)
        {
            if (Output.Settings != null)
            {
                if ((sender is System.Windows.Controls.CheckBox cb) && (cb.IsChecked.GetValueOrDefault()))
                {
                    // The prompt is queued on the dispatcher and runs after this handler returns.
                    // Meanwhile the box is unchecked at once and the event is marked handled, so
                    // it ends up checked only if the user presses OK. Unchecking never prompts.
                    Dispatcher.InvokeAsync(new Func<Task>(async () => {
                        if (await SHMessageBox.Show("Do you really want to enable serial logging ?\r\n\r\nLogging can generate heavy files, and eventually slow down execution.\r\n\r\nIt's only recommended for troubleshooting.",
                            "Enable logging", System.Windows.MessageBoxButton.OKCancel,
                            System.Windows.MessageBoxImage.Warning)!=System.Windows.Forms.DialogResult.OK)
                        {
                            cb.IsChecked = false;
                        }
                        else
                            cb.IsChecked = true;
                    }));
                    cb.IsChecked = false;
                    e.Handled = true;
}
            }
        }

        private void logwindow_click(object sender, RoutedEventArgs e)
        {
            // If Settings is null, the null-conditional call makes this click do nothing.
            Output.Settings?.ShowLoggingWindow();
        }
    }
}
