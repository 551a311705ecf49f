/*
 * Code-behind for a static-wind editor view that only loads its XAML layout.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects
{
    /// <summary>Interaction logic for StaticWind.xaml</summary>
    public partial class StaticWind : UserControl
    {
        public StaticWind()
        {
            InitializeComponent();
        }
    }
}
