/*
 * Dialog content for an LED module's brightness limiter and balance. The caller sets Settings
 * before the dialog is shown, and the constructor sets the title and turns on ShowOk.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Logica di interazione per LedButtonsModuleBrightnessLimitDialog.xaml
    /// </summary>
    public partial class LedButtonsModuleBrightnessLimitDialog : SHDialogContentBase
    {
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register("Settings", typeof(LedModuleSettings), typeof(LedButtonsModuleBrightnessLimitDialog), new PropertyMetadata(null));

        public LedModuleSettings Settings
        {
            get { return (LedModuleSettings)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        public LedButtonsModuleBrightnessLimitDialog()
        {
            InitializeComponent();
            // These are set after InitializeComponent, so they replace any values the XAML gives
            // ShowOk and Title.
            this.ShowOk = true;
            this.Title = "Brightness limiter and balance";
        }
    }
}
