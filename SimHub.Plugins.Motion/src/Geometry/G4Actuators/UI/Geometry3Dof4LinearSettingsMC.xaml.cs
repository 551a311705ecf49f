using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.G4Actuators.UI
{
    public partial class Geometry3Dof4LinearSettingsMC : UserControl
    {
        public Geometry3Dof4LinearSettingsMC()
        {
            InitializeComponent();
        }

        #region DependencyProperties

        /// <summary>
        /// Defaults to null with no change callback; the XAML binds the seat height editor to its
        /// motion compensation settings.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty =
            DependencyProperty.Register(
                nameof(Geometry),
                typeof(Geometry3Dof4Linear),
                typeof(Geometry3Dof4LinearSettingsMC),
                new PropertyMetadata(null));

        public Geometry3Dof4Linear Geometry
        {
            get => (Geometry3Dof4Linear)GetValue(GeometryProperty);
            set => SetValue(GeometryProperty, value);
        }
        #endregion
    }
}
