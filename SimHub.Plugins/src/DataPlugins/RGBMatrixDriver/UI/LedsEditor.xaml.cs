/*
 * A user control that only loads its markup-defined layout and does nothing else.
 */
using System.Windows;
using System.Windows.Controls;


namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI
{
    public partial class LedsEditor : System.Windows.Controls.UserControl
    {
        public LedsEditor()
        {
            InitializeComponent();
        }
    }
}
