/*
 * Provides the user control for the linear four-corner geometry settings, bound to a geometry
 * through a dependency property. Its configure button awaits the geometry's configuration dialog
 * and then rebuilds the embedded preview so that it reflects the settings as they stand
 * afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SimHub.Plugins.Motion.Geometry.Common.FourDofs;
using SimHub.Plugins.Styles;

namespace SimHub.Plugins.Motion.Geometry.FourDofs.UI
{
    /// <summary>
    /// Logique d'interaction pour LinearFourDofsettingsUI.xaml
    /// </summary>
    public partial class LinearFourDofsettingsUI : UserControl
    {
        #region Attachments binding
        /// <summary>
        /// Null by default; Configure_Click requires it to be set before it runs.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register(
                                                               "Geometry",
                                                               typeof(IFourDofsGeometry),
                                                               typeof(LinearFourDofsettingsUI),
                                                               new PropertyMetadata(null));

        public IFourDofsGeometry Geometry
        {
            get => (IFourDofsGeometry)GetValue(GeometryProperty);
            set => SetValue(GeometryProperty, value);
        }
        #endregion
        public LinearFourDofsettingsUI()
        {
            
            InitializeComponent();
        }
        private void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
        {
        }

        private async void Configure_Click(object sender, RoutedEventArgs e)
        {
            await Geometry.ShowConfigurationDialog(this);
            // Clears the old viewer so that exactly one preview remains after each configuration.
            SimView.Children.Clear();
            // The as cast leaves the viewer's Geometry null when SettingsBase does not implement
            // IFourDofsettings.
            SimView.Children.Add(new FourDofsViewer() { ShowViewCube = false, Geometry = Geometry.SettingsBase as IFourDofsettings });
        }

        private void SHButtonSecondary_Click(object sender, RoutedEventArgs e)
        {
        }


    }
}
