/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout; no properties,
 * fields or handlers are declared here.
 */
using System.Linq.Expressions;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI.LedBehaviourEditors
{
    /// <summary>
    /// Logique d'interaction pour LedDualStateBlinking.xaml
    /// </summary>
    public partial class LedDualStateBlinking : UserControl
    {
           public LedDualStateBlinking()
            {
                InitializeComponent();
        }
    }
}
