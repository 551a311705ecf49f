/*
 * Code-behind for the Geometry3Dof4Linear settings panel: it registers a Geometry dependency
 * property, default null, through which a caller hands the panel the geometry instance it edits.
 */
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using TaltaZa;

namespace SimHub.Plugins.Motion.Geometry.G4Actuators.UI;

public partial class Geometry3Dof4LinearSettings : UserControl
{
    public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register(nameof(Geometry),
        typeof(Geometry3Dof4Linear), typeof(Geometry3Dof4LinearSettings), new PropertyMetadata(null));

    public Geometry3Dof4LinearSettings() => InitializeComponent();

    public Geometry3Dof4Linear Geometry
    {
        get => (Geometry3Dof4Linear)GetValue(GeometryProperty);
        set => SetValue(GeometryProperty, value);
    }
}
