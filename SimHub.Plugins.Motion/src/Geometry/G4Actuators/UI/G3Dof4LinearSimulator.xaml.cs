/*
 * Code-behind for a simulator view built on SimulatorBase, so it inherits the Geometry3Dof4Linear
 * property; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using HelixToolkit.Wpf;
using System.Windows.Media.Media3D;

namespace SimHub.Plugins.Motion.Geometry.G4Actuators.UI
{
    /// <summary>
    /// Logique d'interaction pour G3Dof4LinearSimulator.xaml
    /// </summary>
    public partial class G3Dof4LinearSimulator :SimulatorBase
    {
        public G3Dof4LinearSimulator()
        {
            InitializeComponent();
        }
    }
}
