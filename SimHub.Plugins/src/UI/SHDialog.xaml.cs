/*
 * Hosts an ISHDialogContent inside a dialog frame and turns its button clicks into calls on that
 * content. Apply and Reset pass straight through, OK and Cancel first ask the content to accept,
 * and Yes and No set the result without asking. Whenever an outcome is accepted, the matching
 * DialogResult is stored on the content and Close runs, which closes the owning IDialogHost and
 * then notifies the content. A null content counts as acceptance in the OK and Cancel paths.
 */
using SimHub.Plugins.Styles;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace SimHub.Plugins.UI
{

    /// <summary>
    /// Interaction logic for SHDialog.xaml
    /// </summary>
    public partial class SHDialog : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(nameof(DialogContent), typeof(ISHDialogContent), typeof(SHDialog), new PropertyMetadata(null));
        /// <summary>
        /// Set by the first Close so that repeated calls return early, and ForceClose and Closed
        /// each run only once.
        /// </summary>
        private bool closed;

        public SHDialog()
        {
            InitializeComponent();
        }

        public ISHDialogContent DialogContent {
            get { return (ISHDialogContent)GetValue(DialogContentProperty); }
            set { SetValue(DialogContentProperty, value); }
        }

        private void ButtonApply_Click(object sender, RoutedEventArgs e)
        {
            DialogContent?.Apply();
        }

        /// <summary>
        /// Synchronous OK path that consults only Ok, not OkAsync; it returns true when the dialog
        /// closed and false when the content refused, leaving the dialog open.
        /// </summary>
        public bool SimulateOk()
        {
            if (this.DialogContent?.Ok() ?? true)
            {
                if (DialogContent != null)
                {
                    DialogContent.DialogResult = DialogResult.OK;
                }
                Close();
                return true;
            }
            return false;
        }

        public async System.Threading.Tasks.Task<bool> SimulateOkAsync()
        {
            // Both checks must pass in order, OkAsync first and then Ok, and a false from either
            // leaves the dialog open and returns false. With a null content both default to true,
            // so the dialog simply closes.
            if (await (this.DialogContent?.OkAsync() ?? System.Threading.Tasks.Task.FromResult(true)))
            {
                if (this.DialogContent?.Ok() ?? true)
                {
                    if (DialogContent != null)
                    {
                        DialogContent.DialogResult = DialogResult.OK;
                    }

                    Close();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Pass close as false when the caller closes the host itself. The result is still recorded
        /// as Cancel, and true tells the caller that the cancel was accepted.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SimulateCancelAsync(bool close = true)
        {
            if (await (DialogContent?.CancelAsync() ?? System.Threading.Tasks.Task.FromResult(true)))
            {
                if (DialogContent?.Cancel() ?? true)
                {
                    if (DialogContent != null)
                    {
                        DialogContent.DialogResult = DialogResult.Cancel;
                    }

                    if (close)
                    {
                        Close();
                    }
                    return true;
                }
            }
            return false;
        }

        private async void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            await SimulateOkAsync();
        }

        private async void ButtonCancel_click(object sender, RoutedEventArgs e)
        {
            await SimulateCancelAsync();
        }

        public void Close()
        {
            if (closed)
            {
                return;
            }

            // The flag is set before ForceClose so that any call made while the host shuts down
            // returns early. The content is told it closed only after the host has closed.
            closed = true;
            DialogHost.ForceClose();
            DialogContent?.Closed();
        }

        public IDialogHost DialogHost { get; set; }

        private void ButtonReset_Click(object sender, RoutedEventArgs e)
        {
            DialogContent.Reset();
        }

        /// <summary>
        /// Yes and No skip the content's Ok and Cancel checks and always close.
        /// </summary>
        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            if (DialogContent != null)
            {
                DialogContent.DialogResult = DialogResult.Yes;
            }

            Close();
        }

        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            if (DialogContent != null)
            {
                DialogContent.DialogResult = DialogResult.No;
            }

            Close();
        }
    }
}
