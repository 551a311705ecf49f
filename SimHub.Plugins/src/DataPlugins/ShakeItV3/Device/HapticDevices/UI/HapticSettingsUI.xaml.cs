/*
 * Code-behind for a settings panel bound to a HapticSettingsBase. The panel refills a combo box
 * with serial numbers each time its list opens.
 */
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using UserControl = System.Windows.Controls.UserControl;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices.UI
{
    /// <summary>
    /// Logique d'interaction pour HapticSettingsUI.xaml
    /// </summary>
    public partial class HapticSettingsUI : UserControl
    {
        /// <summary>
        /// Registered with HapticSettingsUI as owner so the XAML can bind it; the wrapper property
        /// below only reads and writes this slot.
        /// </summary>
        public static readonly DependencyProperty SimagicHapticSettingsProperty
            = DependencyProperty.Register(nameof(SimagicHapticSettings), typeof(HapticSettingsBase), typeof(HapticSettingsUI));

        public HapticSettingsBase SimagicHapticSettings
        {
            get => (HapticSettingsBase)GetValue(SimagicHapticSettingsProperty);
            set => SetValue(SimagicHapticSettingsProperty, value);
        }

        public HapticSettingsUI()
        {
            InitializeComponent();
        }

        private void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The list is rebuilt from GetSerialNumbers on every opening, so devices connected since
        /// the last opening appear. The handler must be attached to a ComboBox, and
        /// SimagicHapticSettings must be set before the list opens.
        /// </summary>
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            var cb = sender as ComboBox;
            var serialNumbers = new List<string>();

            foreach (var item in SimagicHapticSettings.GetSerialNumbers())
            {
                serialNumbers.Add(item);
            }

            cb.ItemsSource = serialNumbers;

        }
    }
}
