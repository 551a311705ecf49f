/*
 * Code-behind for a user control that only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI.Group
{
    public partial class CurrentGameGroup : UserControl
    {
        public CurrentGameGroup()
        {
            InitializeComponent();
        }
    }
}
