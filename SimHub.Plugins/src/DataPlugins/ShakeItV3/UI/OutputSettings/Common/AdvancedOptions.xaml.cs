using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Common
{
    /// <summary>
    /// Logique d'interaction pour AdvancedOptions.xaml
    /// </summary>
    public partial class AdvancedOptions : SHDialogContentBase
    {
        /// <summary>
        /// Advanced options dialog that offers only an OK button.
        /// </summary>
        public AdvancedOptions()
        {
            this.InitializeComponent();
            this.ShowOk = true;
        }

        /// <summary>
        /// The dialog shows the options of the given output manager.
        /// </summary>
        public AdvancedOptions(IOutputManager outputManager) : this()
        {
            this.DataContext = outputManager;
        }
    }
}
