/*
 * Settings panel for a standard protocol connection, holding its settings in a bindable dependency
 * property. When the serial-number combo box opens, it rebuilds the list from the current settings
 * each time.
 */
namespace SimHub.Plugins.OutputPlugins.CommonDevices.UI
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Linq;

    using SimHub.Plugins;
    using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
    using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;

    /// <summary>
    /// Logique d'interaction pour StandardProtocolConnectionSettingsUI.xaml
    /// </summary>
    public partial class StandardProtocolConnectionSettingsUI : UserControl
    {
        public StandardProtocolConnectionSettingsUI()
        {
            InitializeComponent();
        }

        public StandardProtocolConnectionSettings Settings
        {
            get { return (StandardProtocolConnectionSettings)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        /// <summary>
        /// Registered with a null default, so Settings is null until something assigns it.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register("Settings", typeof(StandardProtocolConnectionSettings), typeof(StandardProtocolConnectionSettingsUI), new PropertyMetadata(null));

        /// <summary>
        /// Reloads on every open, so newly found serial numbers appear without rebuilding the
        /// control.
        /// </summary>
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // The handler relies on being attached to a ComboBox.
            var comboBox = sender as ComboBox;
            // A null Settings or a null SerialNumbers gives a list holding only the inserted empty
            // entry.
            var names = Settings?.SerialNumbers?.ToList() ?? new List<string>();
            // An empty entry goes first, so the first choice in the list is no specific serial
            // number.
            names.Insert(0, "");
            comboBox.ItemsSource = names;
        }
    }
}
