/*
 * Code-behind for an LED module editor that exposes three RGB LED driver dependency properties
 * (buttons, encoders and LEDs) plus module settings, all with null defaults. The OEM unlock
 * element is collapsed when the control is built. The unlock handler clears the settings' OEM lock
 * flag, and the serial-number combo box rebuilds its item list each time it opens.
 */
using SimHub.Plugins.DataPlugins.RGBDriver;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.Styles;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Logique d'interaction pour LedbuttonsModule.xaml
    /// </summary>
    public partial class LedbuttonsModule : UserControl
    {
        public static readonly DependencyProperty ButtonsEditorProperty =
            DependencyProperty.Register("ButtonsEditor", typeof(RGBLedsDriver),
                typeof(LedbuttonsModule), new PropertyMetadata(null));

        public static readonly DependencyProperty EncodersEditorProperty =
            DependencyProperty.Register("EncodersEditor", typeof(RGBLedsDriver),
                typeof(LedbuttonsModule), new PropertyMetadata(null));

        public static readonly DependencyProperty LedsEditorProperty =
            DependencyProperty.Register("LedsEditor", typeof(RGBLedsDriver),
                typeof(LedbuttonsModule), new PropertyMetadata(null));

        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register("Settings", typeof(LedModuleSettings),
                typeof(LedbuttonsModule), new PropertyMetadata(null));
        public LedbuttonsModule()
        {
            InitializeComponent();
            // Collapsed in code whatever the XAML declares; nothing in this file makes it visible
            // again.
            this.OEMUnlock.Visibility = Visibility.Collapsed;
        }

        public RGBLedsDriver ButtonsEditor
        {
            get => (RGBLedsDriver)GetValue(ButtonsEditorProperty);
            set => SetValue(ButtonsEditorProperty, value);
        }
        public RGBLedsDriver EncodersEditor
        {
            get => (RGBLedsDriver)GetValue(EncodersEditorProperty);
            set => SetValue(EncodersEditorProperty, value);
        }

        public RGBLedsDriver LedsEditor
        {
            get => (RGBLedsDriver)GetValue(LedsEditorProperty);
            set => SetValue(LedsEditorProperty, value);
        }
        public LedModuleSettings Settings
        {
            get => (LedModuleSettings)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            var cb = sender as ComboBox;
            // Copies the settings' serial numbers into a fresh list on every opening, so the
            // drop-down shows the current set; Settings must be non-null at this point.
            var lstSerial = Settings.SerialNumbers.ToList();
            // The empty entry at index 0 lets the user pick no serial number. For example, serials
            // {A, B} become {"", A, B}.
            lstSerial.Insert(0, "");
            cb.ItemsSource = lstSerial;
        }

        private void UnLockOEM_Click(object sender, RoutedEventArgs e)
        {
            // Only clears the flag; any visible effect depends on whatever observes
            // LockOEMSettings.
            Settings.LockOEMSettings = false;
        }
    }
}
