/*
 * Code-behind for the home page widget that lets the mouse wheel change its sliders.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI
{
    /// <summary>
    /// Interaction logic for ShakeItHomePageWidget.xaml
    /// </summary>
    public partial class ShakeItHomePageWidget : UserControl
    {

        public ShakeItHomePageWidget()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Removing the handler before adding it keeps a single subscription when the slider is
        /// loaded more than once.
        /// </summary>
        private void Slider_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as Slider).PreviewMouseWheel -= Slider_PreviewMouseWheel;
            (sender as Slider).PreviewMouseWheel += Slider_PreviewMouseWheel;
        }

        /// <summary>
        /// Each 120-unit wheel notch moves the value by one SmallChange. For example, with
        /// SmallChange 1, Delta -240 lowers it by 2 before Clamp(0, 100) is applied.
        /// </summary>
        private void Slider_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            (sender as Slider).Value = ((sender as Slider).Value + (sender as Slider).SmallChange * e.Delta / 120.0).Clamp(0.0, 100.0);
        }

    }
}
