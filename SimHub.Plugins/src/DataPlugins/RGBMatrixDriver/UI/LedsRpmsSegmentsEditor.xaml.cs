/*
 * Code-behind for an editor control that only loads its XAML layout and has no logic of its own.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI
{
    /// <summary>
    /// Logique d'interaction pour LedsRpmsSegmentsEditor.xaml
    /// </summary>
    public partial class LedsRpmsSegmentsEditor : UserControl
    {
        public LedsRpmsSegmentsEditor()
        {
            InitializeComponent();
        }
    }
}
