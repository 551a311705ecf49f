/*
 * Code-behind for a simulator view of the two-front, one-rear layout, inheriting from
 * SimulatorBase. Its only work is to load the markup, so the view's content and behavior come from
 * the XAML and the base class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using Model3DGroup = System.Windows.Media.Media3D.Model3DGroup;
using Point3D = System.Windows.Media.Media3D.Point3D;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using GeometryModel3D = System.Windows.Media.Media3D.GeometryModel3D;
using Color3 = OxyPlot.OxyColor;
using HelixToolkit.Wpf;
using System.Windows.Media.Media3D;

namespace SimHub.Plugins.Motion.Geometry.G4Actuators.UI
{
    /// <summary>
    /// Logique d'interaction pour G3Dof4Linear2F1RSimulator.xaml
    /// </summary>
    public partial class G3Dof4Linear2F1RSimulator : SimulatorBase
    {
        public G3Dof4Linear2F1RSimulator()
        {
            // Builds the visual tree declared in the XAML.
            InitializeComponent();
        }
    }
}
