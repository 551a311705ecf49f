using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
    /// <summary>
    /// The serial dash plugin's screen; its DataContext is the plugin.
    /// </summary>
    public partial class SettingsControlWPF : UserControl
    {
        public SettingsControlWPF()
        {
            InitializeComponent();
        }
    }
}
