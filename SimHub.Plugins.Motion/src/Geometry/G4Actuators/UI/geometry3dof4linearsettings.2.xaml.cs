/*
 * Code-behind for a settings view: it loads its XAML and exposes a Geometry dependency property
 * through which the markup can bind to the Geometry3Dof4Linear being edited. No default is
 * registered, so Geometry stays null until assigned.
 */
namespace SimHub.Plugins.Motion.Geometry.G4Actuators.UI
{
  using System.Windows.Controls;

  /// <summary>
  /// Logique d'interaction pour Geometry3Dof4LinearSettings.xaml
  /// </summary>
  public partial class Geometry3Dof4LinearSettings : UserControl
  {
    public Geometry3Dof4LinearSettings()
    {
      this.InitializeComponent();
    }

    public Geometry3Dof4Linear Geometry
    {
      get { return (Geometry3Dof4Linear)GetValue(GeometryProperty); }
      set { SetValue(GeometryProperty, value); }
    }

    public static readonly System.Windows.DependencyProperty GeometryProperty =
        System.Windows.DependencyProperty.Register("Geometry", typeof(Geometry3Dof4Linear), typeof(Geometry3Dof4LinearSettings));

  }
}
