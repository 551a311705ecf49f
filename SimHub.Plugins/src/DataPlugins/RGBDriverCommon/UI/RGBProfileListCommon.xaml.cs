/*
 * Code-behind that only loads the control's XAML layout, with no logic of its own.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.UI
{
    /// <summary>
    /// Logique d'interaction pour RGBProfileListCommon.xaml
    /// </summary>
    public partial class RGBProfileListCommon : UserControl
    {
        public RGBProfileListCommon()
        {
            InitializeComponent();
        }
    }
}
