/*
 * Code-behind for the ShakeIt settings page. It sets the sound output tab header, adds mouse-wheel
 * stepping to its sliders, and switches tabs when the effects profile reports that no output is
 * active.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using SimHub.Plugins.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI
{
    /// <summary>
    /// Interaction logic for ShakeItV3Settings.xaml
    /// </summary>
    public partial class ShakeItV3Settings : UserControl
    {
        public ShakeItV3Settings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Write-only. It forwards the text to the tbSoundOutput tab header.
        /// </summary>
        public String ChannelsControlTitle
        {
            set
            {
                tbSoundOutput.Header = value;
            }
        }

        /// <summary>
        /// Unsubscribing first keeps repeated Loaded events from attaching the wheel handler twice.
        /// </summary>
        private void Slider_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as Slider).PreviewMouseWheel -= Slider_PreviewMouseWheel;
            (sender as Slider).PreviewMouseWheel += Slider_PreviewMouseWheel;
        }

        /// <summary>
        /// One 120-unit notch equals one SmallChange step, and the result passes through Clamp(0,
        /// 100).
        /// </summary>
        private void Slider_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            (sender as Slider).Value = ((sender as Slider).Value + (sender as Slider).SmallChange * e.Delta / 120.0).Clamp(0.0, 100.0);
        }

        private void ShakeItV3SettingsEffectsProfile_NoActiveOutputClick(object sender, EventArgs e)
        {
            // Selects the second tab in tabcontrol.
            tabcontrol.SelectedIndex = 1;
        }
    }
}
