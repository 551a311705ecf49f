/*
 * Base user control for the simulator views, holding one Geometry3Dof4Linear dependency property
 * that derived views and their XAML bindings share.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.G4Actuators.UI
{
    public class SimulatorBase : UserControl
    {
        public SimulatorBase()
        {
        }

        #region DependencyProperties

        /// <summary>
        /// Defaults to null and has no change callback, so assigning it only updates the stored
        /// value and any bindings.
        /// </summary>
        public static readonly DependencyProperty Geometry3Dof4LinearProperty =
            DependencyProperty.Register(
                nameof(Geometry3Dof4Linear),
                typeof(Geometry3Dof4Linear),
                typeof(SimulatorBase),
                new PropertyMetadata(null));

        public Geometry3Dof4Linear Geometry3Dof4Linear
        {
            get => (Geometry3Dof4Linear)GetValue(Geometry3Dof4LinearProperty);
            set => SetValue(Geometry3Dof4LinearProperty, value);
        }
        #endregion
    }
}
