using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Outputs.Audio
{
    /// <summary>
    /// Logique d'interaction pour PropertyChoice.xaml
    /// </summary>
    public partial class PropertyChoice : UserControl
    {
        /// <summary>
        /// Layout and bindings live entirely in the XAML; there is no code-behind logic.
        /// </summary>
        public PropertyChoice()
        {
            InitializeComponent();
        }
    }
}
