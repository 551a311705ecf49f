/*
 * Code-behind for a user control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI.Group
{
    public partial class CustomConditionalGroup : UserControl
    {
        public CustomConditionalGroup()
        {
            InitializeComponent();
        }
    }
}
