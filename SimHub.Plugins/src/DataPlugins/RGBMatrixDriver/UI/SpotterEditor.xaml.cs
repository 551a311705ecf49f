/*
 * Code-behind for the SpotterEditor control; it only loads the layout defined in its XAML.
 */
using System.Windows.Controls;
using Icon = MahApps.Metro.IconPacks.PackIconMaterial;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI
{
    /// <summary>
    /// Logique d'interaction pour SpotterEditor.xaml
    /// </summary>
    public partial class SpotterEditor : UserControl
    {
        public SpotterEditor()
        {
            InitializeComponent();
        }
    }
}
