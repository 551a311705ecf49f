/*
 * Code-behind for a simulator view of the one-front, two-rear layout; it only loads its XAML.
 */
using System.Windows;

namespace SimHub.Plugins.Motion.Geometry.G4Actuators.UI
{
    /// <summary>
    /// Logique d'interaction pour G3Dof4Linear1F2RSimulator.xaml
    /// </summary>
    public partial class G3Dof4Linear1F2RSimulator : SimulatorBase
    {
        public G3Dof4Linear1F2RSimulator()
        {
            InitializeComponent();
        }
    }
}
