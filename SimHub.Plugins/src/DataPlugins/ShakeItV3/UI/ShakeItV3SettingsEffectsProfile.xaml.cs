/*
 * Code-behind for the effects profile control. It exposes the ShakeIt settings as a bindable
 * property, adds mouse-wheel stepping to its sliders, and turns a primary-button click into the
 * NoActiveOutputClick event for the containing page.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI
{
    /// <summary>
    /// Interaction logic for ShakeItV3SettingsEffectsProfile.xaml
    /// </summary>
    public partial class ShakeItV3SettingsEffectsProfile : UserControl
    {
        public ShakeItV3SettingsEffectsProfile()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unsubscribing before subscribing prevents double handling when the slider is loaded
        /// again.
        /// </summary>
        private void Slider_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as Slider).PreviewMouseWheel -= Slider_PreviewMouseWheel;
            (sender as Slider).PreviewMouseWheel += Slider_PreviewMouseWheel;
        }

        /// <summary>
        /// Delta is divided by 120, so one notch moves one SmallChange; the sum goes through
        /// Clamp(0, 100).
        /// </summary>
        private void Slider_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            (sender as Slider).Value = ((sender as Slider).Value + (sender as Slider).SmallChange * e.Delta / 120.0).Clamp(0.0, 100.0);
        }

        /// <summary>
        /// Registered with no metadata, so it stays null until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty ShakeItSettingsProperty = DependencyProperty.Register("ShakeItSettings", typeof(ShakeItSettings), typeof(ShakeItV3SettingsEffectsProfile));
        public ShakeItSettings ShakeItSettings
        {
            get { return (ShakeItSettings)GetValue(ShakeItSettingsProperty); }
            set { SetValue(ShakeItSettingsProperty, value); }
        }

        private void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
        {
            // Re-raised with this control as sender, so subscribers see the profile control rather
            // than the button.
            NoActiveOutputClick?.Invoke(this, e);
        }

        public event EventHandler NoActiveOutputClick;
    }
}
