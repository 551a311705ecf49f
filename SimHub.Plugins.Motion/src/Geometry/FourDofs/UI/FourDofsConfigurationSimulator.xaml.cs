/*
 * WPF user control for the four-actuator pose preview. Its only behaviour is a reset button that
 * returns the pose input of the bound settings to its reset state. The settings come through a
 * dependency property, so XAML binding or the caller supplies them, and the handler acts on
 * whichever instance is bound when clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using SimHub.Plugins.Motion.Geometry.Common.FourDofs;
using SimHub.Plugins.Motion.Geometry.Common.Actuators.Linear;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Core.Maths;
using SimHub.Plugins.UI;
using SimHub.Plugins.Motion.Geometry.Common;
using TaltaZa;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.MotionCompensation;
using SimHub.Plugins.Motion.Setup.Review;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Geometry.FourDofs.UI
{
    /// <summary>
    /// Logique d'interaction pour FourDofsConfigurationSimulator.xaml
    /// </summary>
    public partial class FourDofsConfigurationSimulator : UserControl
    {
        #region Attachments binding
        /// <summary>
        /// Settings the preview acts on. The default is null, so it must be set before the reset
        /// button is used.
        /// </summary>
        public static readonly DependencyProperty FourDofsettingsProperty = DependencyProperty.Register(
                                                               "FourDofsettings",
                                                               typeof(IFourDofsettings),
                                                               typeof(FourDofsConfigurationSimulator),
                                                               new PropertyMetadata(null));

        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue, because XAML bindings write the
        /// dependency property directly and would bypass any extra logic placed here.
        /// </summary>
        public IFourDofsettings FourDofsettings
        {
            get => (IFourDofsettings)GetValue(FourDofsettingsProperty);
            set => SetValue(FourDofsettingsProperty, value);
        }
        #endregion
        public FourDofsConfigurationSimulator()
        {
            // Loads the XAML markup, which wires the reset button to resetPose_click.
            InitializeComponent();
        }

        /// <summary>
        /// Rebinding FourDofsettings to another instance changes which pose a later click resets.
        /// </summary>
        private void resetPose_click(object sender, RoutedEventArgs e)
        {
            // Throws NullReferenceException if FourDofsettings has not been set.
            FourDofsettings.SixDofInput.ResetPose();
        }
    }
}
