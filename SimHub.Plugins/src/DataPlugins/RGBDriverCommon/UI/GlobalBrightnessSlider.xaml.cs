/*
 * Code-behind for a 0–100 brightness slider that also responds to the mouse wheel.
 */
using System.Windows.Controls;
using System.Windows.Input;

using SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings;

using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.UI
{
    /// <summary>
    /// Logique d'interaction pour GlobalBrightnessSlider.xaml
    /// </summary>
    public partial class GlobalBrightnessSlider : UserControl
    {
        public GlobalBrightnessSlider()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Removing before adding keeps exactly one handler attached even when Loaded fires more
        /// than once, for example after re-templating.
        /// </summary>
        private void Slider_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            (sender as Slider).PreviewMouseWheel -= Slider_PreviewMouseWheel;
            (sender as Slider).PreviewMouseWheel += Slider_PreviewMouseWheel;
        }

        /// <summary>
        /// One wheel notch has a Delta of 120, which moves the value by one SmallChange. With
        /// SmallChange 1, a value of 99.5 and one notch up, the result of 100.5 is clamped to 100.
        /// </summary>
        private void Slider_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            (sender as Slider).Value = ((sender as Slider).Value + (sender as Slider).SmallChange * e.Delta / 120d).Clamp(0, 100); ;
        }
    }
}
