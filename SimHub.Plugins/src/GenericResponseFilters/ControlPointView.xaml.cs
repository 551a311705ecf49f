/*
 * Code-behind for the control point view; the constructor only loads the XAML-defined layout
 * through InitializeComponent, with no further logic.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.ShakeItV3.Utilities;

namespace SimHub.Plugins.GenericResponseFilters
{
    /// <summary>
    /// Logique d'interaction pour ControlPointView.xaml
    /// </summary>
    public partial class ControlPointView : UserControl
    {
        public ControlPointView()
        {
            InitializeComponent();
        }
    }
}
