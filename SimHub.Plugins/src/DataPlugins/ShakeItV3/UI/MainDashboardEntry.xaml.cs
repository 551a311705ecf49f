/*
 * Dashboard entry control whose sliders respond to the mouse wheel in SmallChange steps, with the
 * result passed through Clamp(0, 100).
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using MahApps.Metro.IconPacks;
using System.Windows.Automation;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using System.Runtime.CompilerServices;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using System.Windows.Media.Animation;
using SimHub.Plugins.Styles;
using TaltaZa.Extensions;
using System.Windows.Media.Converters;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI
{
    /// <summary>
    /// Interaction logic for EffectsDashboardEntry.xaml
    /// </summary>
    public partial class EffectsDashboardEntry : UserControl
    {


        public EffectsDashboardEntry()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loaded can fire again when the slider re-enters the visual tree, so the handler is
        /// removed before being added to keep exactly one subscription.
        /// </summary>
        private void Slider_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as Slider).PreviewMouseWheel -= Slider_PreviewMouseWheel;
            (sender as Slider).PreviewMouseWheel += Slider_PreviewMouseWheel;
        }

        /// <summary>
        /// A standard wheel notch reports a Delta of 120, giving one SmallChange per notch: with
        /// SmallChange 1, a value of 50 and a Delta of -240, the slider goes to 48.
        /// </summary>
        private void Slider_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            (sender as Slider).Value = ((sender as Slider).Value + ((sender as Slider).SmallChange * e.Delta / 120.0)).Clamp(0, 100);
        }
    }
}
