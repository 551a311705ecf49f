/*
 * Code-behind for a WPF user control that only loads its XAML layout and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI.Group
{
    /// <summary>
    /// Logique d'interaction pour PatternGroup.xaml
    /// </summary>
    public partial class PatternGroup : UserControl
    {
        public PatternGroup()
        {
            InitializeComponent();
        }
    }
}
