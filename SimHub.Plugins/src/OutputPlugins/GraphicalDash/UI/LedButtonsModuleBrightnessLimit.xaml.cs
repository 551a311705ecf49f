/*
 * A user control that holds an LED module's settings and, from its edit button, opens the
 * brightness limiter dialog over those settings.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Logica di interazione per LedButtonsModuleBrightnessLimit.xaml
    /// </summary>
    public partial class LedButtonsModuleBrightnessLimit : UserControl
    {
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register("Settings", typeof(LedModuleSettings), typeof(LedButtonsModuleBrightnessLimit), new PropertyMetadata(null));
        public LedModuleSettings Settings
        {
            get => (LedModuleSettings)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }

        public LedButtonsModuleBrightnessLimit()
        {
            InitializeComponent();
        }

        private async void EditLimits_Click(object sender, RoutedEventArgs e)
        {
            // The dialog gets this control's Settings value once, when it opens; later changes to
            // this control's Settings are not passed to it.
            var dialog = new LedButtonsModuleBrightnessLimitDialog()
            {
                Settings = this.Settings,
            };
            await dialog.ShowDialogWindowAsync(this);
        }
    }
}
