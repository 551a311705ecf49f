using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// The settings panel's model: the plugin activations, the choice to run non-certified plugins, the kiosk
    /// password and the grouped settings screens. A plugin switched on starts at once; every change is saved
    /// with the program's settings, and MenuChanged lets the main window give a started plugin its entry.
    /// </summary>
    public class SettingsPanelModel
    {
        private readonly ProgramStart start;

        public SettingsPanelModel(ProgramStart start)
        {
            this.start = start;
            start.PluginActivations.ForEach(i => i.PropertyChanged += Activation_PropertyChanged);
        }

        public event EventHandler MenuChanged;

        public List<PluginActivation> PluginActivations => start.PluginActivations;

        public bool AllowNonCertifiedPlugins
        {
            get => start.Settings.AllowNonCertifiedPlugins;
            set
            {
                start.Settings.AllowNonCertifiedPlugins = value;
                start.PluginActivations.ForEach(i => i.AllowNonCertified = value);
                start.SaveSettings();
            }
        }

        public string KioskPassword
        {
            get => start.Settings.KioskPassword;
            set
            {
                start.Settings.KioskPassword = value;
                start.SaveSettings();
            }
        }

        /// <summary>The screens of the grouped settings plugins that the main menu doesn't show (ListBoxSimhubSettings).</summary>
        public ObservableCollection<GroupedSettingsModel> GroupedSettings { get; } = new ObservableCollection<GroupedSettingsModel>();

        private void Activation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var activation = (PluginActivation)sender;
            if (e.PropertyName != nameof(PluginActivation.IsEnabled) && e.PropertyName != nameof(PluginActivation.ShowInMainMenu))
            {
                return;
            }
            if (e.PropertyName == nameof(PluginActivation.IsEnabled) && activation.IsEnabled && activation.Allowed && activation.Type != null)
            {
                start.PluginManager.EnablePlugin(activation.Type);
            }
            start.SaveSettings();
            MenuChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
