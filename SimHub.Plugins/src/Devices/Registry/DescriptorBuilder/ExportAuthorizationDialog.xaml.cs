/*
 * Dialog that makes the user tick an authorization box before export; OK starts disabled and then
 * follows the box's checked state. ConfirmAsync shows it after the missing-settings dialog when
 * the descriptor has no default settings, and returns true only when every dialog shown ends with
 * OK.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public partial class ExportAuthorizationDialog : SHDialogContentBase
    {
        public ExportAuthorizationDialog()
        {
            InitializeComponent();
            ShowOk = true;
            ShowCancel = true;
            IsOkEnabled = false;
        }

        private void AuthorizationCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            // Comparing with true treats an indeterminate (null) check state as unchecked.
            IsOkEnabled = AuthorizationCheckBox.IsChecked == true;
        }

        internal static async Task<bool> ConfirmAsync(DependencyObject owner, bool hasDefaultSettings)
        {
            if (!hasDefaultSettings && !await MissingDefaultSettingsDialog.ConfirmAsync(owner))
                return false;

            var dialog = new ExportAuthorizationDialog();
            return await dialog.ShowDialogWindowAsync(owner) == DialogResult.OK;
        }
    }
}
