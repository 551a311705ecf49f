/*
 * Code-behind for the four-actuator 3D preview control. It stores the Geometry3Dof4Linear instance
 * in a dependency property, so the value Get3DView sets can be used by bindings on the control.
 */
using GameReaderCommon;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace SimHub.Plugins.Motion.Geometry.G4Actuators.UI
{
    /// <summary>
    /// Logique d'interaction pour G3Dof4LinearSimulator.xaml
    /// </summary>
    public partial class G3Dof4LinearSimulator
    {
        /// <summary>
        /// Registered without metadata, so the value stays null until a geometry is assigned.
        /// </summary>
        public static readonly DependencyProperty Geometry3Dof4LinearProperty =
            DependencyProperty.Register(nameof(Geometry3Dof4Linear), typeof(Geometry3Dof4Linear), typeof(G3Dof4LinearSimulator));

        public G3Dof4LinearSimulator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wrapper that reads and writes the dependency property, so code and bindings share one
        /// stored value.
        /// </summary>
        public Geometry3Dof4Linear Geometry3Dof4Linear
        {
            get => (Geometry3Dof4Linear)GetValue(Geometry3Dof4LinearProperty);
            set => SetValue(Geometry3Dof4LinearProperty, value);
        }
    }
}
