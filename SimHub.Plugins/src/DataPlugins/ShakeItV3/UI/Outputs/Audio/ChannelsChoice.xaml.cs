using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Outputs.Audio
{
    /// <summary>
    /// Logique d'interaction pour ChannelsChoice.xaml
    /// </summary>
    public partial class ChannelsChoice : UserControl
    {
        /// <summary>
        /// Layout and bindings live entirely in the XAML; there is no code-behind logic.
        /// </summary>
        public ChannelsChoice()
        {
            InitializeComponent();
        }
    }
}
