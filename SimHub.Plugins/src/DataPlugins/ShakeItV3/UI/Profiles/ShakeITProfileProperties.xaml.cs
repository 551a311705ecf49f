using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Profiles
{
    /// <summary>
    /// Logique d'interaction pour ShakeITProfileProperties.xaml
    /// </summary>
    public partial class ShakeITProfileProperties : UserControl
    {
        /// <summary>
        /// Layout and bindings live entirely in the XAML; there is no code-behind logic.
        /// </summary>
        public ShakeITProfileProperties()
        {
            InitializeComponent();
        }
    }
}
