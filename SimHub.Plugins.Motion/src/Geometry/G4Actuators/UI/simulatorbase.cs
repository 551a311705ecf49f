/*
 * Base UserControl for simulator views. It holds the Geometry3Dof4Linear to display in a
 * dependency property that derived XAML can bind to; with no registered default, the property is
 * null until set.
 */
namespace SimHub.Plugins.Motion.Geometry.G4Actuators.UI
{
  using System.Windows.Controls;

  public class SimulatorBase : UserControl
  {
    public SimulatorBase()
    {
    }

    public Geometry3Dof4Linear Geometry3Dof4Linear
    {
      get { return (Geometry3Dof4Linear)GetValue(Geometry3Dof4LinearProperty); }
      set { SetValue(Geometry3Dof4LinearProperty, value); }
    }

    public static readonly System.Windows.DependencyProperty Geometry3Dof4LinearProperty =
        System.Windows.DependencyProperty.Register("Geometry3Dof4Linear", typeof(Geometry3Dof4Linear), typeof(SimulatorBase));
  }
}
