/*
 * Code-behind for the actuator ordering editor, bound to an ActuatorOrderingSettings instance
 * through the Settings dependency property. Opening a role combo box refreshes the roles on offer.
 * The primary button checks the output configuration first, then opens the identification dialog,
 * and marks the configuration as done only when that dialog returns OK.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.UI;
using System;
using System.Windows;

namespace SimHub.Plugins.Motion.Outputs.ActuatorOrdering.UI
{
    public partial class ActuatorOrderingEditor : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Registered without metadata, so the default is null. Both handlers dereference Settings,
        /// so it must be bound first.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register("Settings",
            typeof(ActuatorOrderingSettings), typeof(ActuatorOrderingEditor));
        public ActuatorOrderingEditor()
        {
            InitializeComponent();
        }

        public ActuatorOrderingSettings Settings
        {
            get { return (ActuatorOrderingSettings)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // Recomputed each time a dropdown opens, so the list reflects assignments made since
            // it last opened.
            Settings.UpdateAvailableRoles();
        }

        private async void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
        {
            // A true result stops here, before any dialog is shown.
            if (await Settings.OutputSettings.Output.CheckAndShowConfigurationErrors(this, true, false))
                return;
            var dialog = new ActuatorOrderingIdentificationDialog(); ;
            dialog.Settings = Settings;
            // Being async void, any exception thrown while awaiting goes to the dispatcher, not to
            // a caller.
            if (await dialog.ShowDialogWindowAsync(this, new SHDialogContentBase.WindowOptions
            {
                DialogOptions = DialogOptions.None,
                WindowStartWidth = 1450
            }) == System.Windows.Forms.DialogResult.OK)
            {
                // Cancelling or closing the dialog any other way leaves ConfigurationDone as it
                // was.
                Settings.ConfigurationDone = true;
            }
        }
    }
}
