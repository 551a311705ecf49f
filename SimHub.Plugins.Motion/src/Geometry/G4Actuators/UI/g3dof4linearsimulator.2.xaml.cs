/*
 * Code-behind that only loads its XAML markup; the Geometry3Dof4Linear it displays is held by the
 * SimulatorBase dependency property.
 */
namespace SimHub.Plugins.Motion.Geometry.G4Actuators.UI
{
  using System.Windows;
  using System.Windows.Media;
  using System.Windows.Media.Media3D;
  using HelixToolkit.Wpf;

  /// <summary>
  /// Logique d'interaction pour G3Dof4LinearSimulator.xaml
  /// </summary>
  public partial class G3Dof4LinearSimulator : SimulatorBase
  {
    public G3Dof4LinearSimulator()
    {
      this.InitializeComponent();
    }
  }
}
