/*
 * Code-behind for one display's settings item. The handlers cast DataContext to
 * NextionDisplaySettings to refresh it, open a mapping editor for its template, or open its LED
 * layout editor. Two buttons re-apply all settings through the plugin's shared instance.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.Nextion
{
    /// <summary>
    /// Logique d'interaction pour NextionSettingsItemWPF.xaml
    /// </summary>
    public partial class NextionSettingsItemWPF : UserControl
    {
        public NextionSettingsItemWPF()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Relies on DataContext being a NextionDisplaySettings; the `as` cast gives null
        /// otherwise.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as NextionDisplaySettings).Refresh();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            NextionPlugin.Instance.ApplySettings();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

            Editor.EditorWindow ww = new Editor.EditorWindow();

            // Both files are read from the NextionTemplate folder under the template's name. For
            // example, TemplateName "X" loads NextionTemplate\X.hmistruct and
            // NextionTemplate\X.hmijmap.
            var mapping = NextionCommon.Mapping.NextionMapping.FromFiles($@"NextionTemplate\{(DataContext as NextionDisplaySettings).TemplateName}.hmistruct", $@"NextionTemplate\{(DataContext as NextionDisplaySettings).TemplateName}.hmijmap");
            ww.DataContext = mapping;
            ww.Show();
        }

        private void editLedsLayout(object sender, RoutedEventArgs e)
        {
            (DataContext as NextionDisplaySettings).RGBDriver.ShowEditorWindow(this, $"Nextion #{(DataContext as NextionDisplaySettings).Index}");
        }

        private void SHToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // The toggle's new state only takes effect once settings are re-applied, as with the
            // Apply button.
            NextionPlugin.Instance.ApplySettings();
        }

        private void SHLinkButtonSmall_Click(object sender, RoutedEventArgs e)
        {
            try { Process.Start("https://docs.example/wiki/Nextion-Missing-mapping-file"); } catch { }
        }
    }
}
