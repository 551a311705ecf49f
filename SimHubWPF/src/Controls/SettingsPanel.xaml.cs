using System.Windows;
using System.Windows.Controls;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// The settings panel, an entry of the main menu after the plugins: one row a plugin activation (enabled,
    /// shown in the main menu), the non-certified plugins switch, the kiosk password and the grouped settings.
    /// Its DataContext is a SettingsPanelModel.
    /// </summary>
    public partial class SettingsPanel : UserControl
    {
        public SettingsPanel()
        {
            InitializeComponent();
        }

        /// <summary>Asks for the kiosk password (the current one first, when set) and keeps the new one.</summary>
        private async void KioskPassword_Click(object sender, RoutedEventArgs e)
        {
            var model = (SettingsPanelModel)DataContext;
            var dialog = new KioskPasswordDialog(model.KioskPassword);
            if (await dialog.ShowDialogWindowAsync(this) == System.Windows.Forms.DialogResult.OK)
            {
                model.KioskPassword = dialog.NewPassword;
            }
        }
    }
}
