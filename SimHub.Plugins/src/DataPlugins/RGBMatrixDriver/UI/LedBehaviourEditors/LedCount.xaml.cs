/*
 * Code-behind for a WPF user control that only loads its XAML layout; it declares no properties or
 * behaviour.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI.LedBehaviourEditors
{
    /// <summary>
    /// Logique d'interaction pour LedCount.xaml
    /// </summary>
    public partial class LedCount : UserControl
    {
        public LedCount()
        {
            InitializeComponent();
        }
    }
}
