/*
 * Code-behind for a settings panel whose data context is a sequence of per-display settings. Its
 * buttons open a help page or start an editor executable by relative path, and any failure to
 * start is silently ignored.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.Nextion
{
    /// <summary>
    /// Logique d'interaction pour NextionSettingsControlWPF.xaml
    /// </summary>
    public partial class NextionSettingsControlWPF : UserControl
    {
        public NextionSettingsControlWPF()
        {
            InitializeComponent();
        }

        public NextionSettingsControlWPF(IEnumerable<NextionDisplaySettings> items)
        {
            InitializeComponent();
            // The parameterless constructor leaves DataContext unset; this one binds the caller's
            // items directly.
            DataContext = items;
        }

        private void btnOpenWeb_click(object sender, RoutedEventArgs e)
        {
            try { Process.Start("https://docs.example/wiki/Nextion---End-of-support"); } catch { }
        }

        private void SHLinkButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnEditor_click(object sender, RoutedEventArgs e)
        {
            try { Process.Start(@"_Addons\SimHubNextionEditor\SimHubNextionEditor.exe"); } catch { }
        }
    }
}
