/*
 * Code-behind for a user control with no logic beyond loading its XAML layout.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI.Group
{
    public partial class FormulaBrightnessGroup : UserControl
    {
        public FormulaBrightnessGroup()
        {
            InitializeComponent();
        }
    }
}
