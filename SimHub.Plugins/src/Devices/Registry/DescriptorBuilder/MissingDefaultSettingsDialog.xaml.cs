/*
 * Dialog that warns a descriptor has no default settings, with OK and Cancel. ConfirmAsync shows
 * it for the given owner and returns true only if it closes with OK; any other result returns
 * false.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public partial class MissingDefaultSettingsDialog : SHDialogContentBase
    {
        public MissingDefaultSettingsDialog()
        {
            InitializeComponent();
            ShowOk = true;
            ShowCancel = true;
        }

        internal static async Task<bool> ConfirmAsync(DependencyObject owner)
        {
            var dialog = new MissingDefaultSettingsDialog();
            return await dialog.ShowDialogWindowAsync(owner) == DialogResult.OK;
        }
    }
}
