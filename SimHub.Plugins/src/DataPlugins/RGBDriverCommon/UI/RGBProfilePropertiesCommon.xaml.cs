/*
 * Code-behind that only loads the control's XAML layout, and adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.UI
{
    /// <summary>
    /// Logique d'interaction pour RGBProfilePropertiesCommon.xaml
    /// </summary>
    public partial class RGBProfilePropertiesCommon : UserControl
    {
        public RGBProfilePropertiesCommon()
        {
            InitializeComponent();
        }
    }
}
