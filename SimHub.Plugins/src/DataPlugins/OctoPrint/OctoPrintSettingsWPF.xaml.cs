using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.OctoPrint
{
    /// <summary>
    /// The plugin's screen: edits the account the poll thread reads; settings are saved when unloaded.
    /// </summary>
    public partial class OctoPrintSettingsWPF : UserControl
    {
        public OctoPrintSettingsWPF(OctoPrintPlugin plugin)
        {
            InitializeComponent();
            DataContext = plugin.Account;
            Unloaded += (s, e) => plugin.SaveSettings();
        }
    }
}
