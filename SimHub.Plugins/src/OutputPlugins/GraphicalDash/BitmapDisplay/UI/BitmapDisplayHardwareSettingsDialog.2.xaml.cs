/*
 * Code-behind for the screen settings dialog. It offers frame-rate limits from 60 down to 1, and
 * whenever the Settings property changes it drops every choice above that settings object's
 * MaximumSupportedFramerate.
 */
using SimHub.Plugins.UI;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.UI
{
    /// <summary>
    /// Interaction logic for BitmapDisplayHardwareSettingsDialog.xaml
    /// </summary>
    public partial class BitmapDisplayHardwareSettingsDialog
    {
        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register("Settings", typeof(BitmapDisplaySettings), typeof(BitmapDisplayHardwareSettingsDialog), new PropertyMetadata(null, Settingschanged));

        public BitmapDisplayHardwareSettingsDialog()
        {
            InitializeComponent();

            ShowOk = true;
            // A mutable List, so Settingschanged can remove entries in place; removed values are
            // not added back if later settings allow a higher rate.
            cbUsbd480Limit.ItemsSource = new[] { 60, 50, 40, 30, 20, 10, 5, 1 }.ToList();
            Title = "Screen settings";
        }

        public BitmapDisplaySettings Settings
        {
            get => (BitmapDisplaySettings)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }

        private static void Settingschanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // With a maximum of 30, the list keeps 30, 20, 10, 5 and 1.
            var control = d as BitmapDisplayHardwareSettingsDialog;
            (control.cbUsbd480Limit.ItemsSource as List<int>).RemoveAll((int i) => i > control.Settings.MaximumSupportedFramerate);
        }
    }
}
