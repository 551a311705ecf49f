/*
 * A header user control with three buttons. Two hand a fixed web address to Process.Start, and the
 * third awaits the global licence manager with this control passed in. It also exposes the motion
 * plugin settings as a dependency property so its markup can bind to them.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Simhub.Plugins.Motion.Settings;
using SimHub.Licensing;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Interaction logic for TrialHeader.xaml
    /// </summary>
    public partial class TrialHeader : UserControl
    {
        public TrialHeader()
        {
            InitializeComponent();           
        }

        /// <summary>
        /// The default is null; bindings in the markup see no settings until a parent assigns them.
        /// </summary>
        public static readonly DependencyProperty MotionPluginSettingsProperty = DependencyProperty.Register("MotionPluginSettings", typeof(MotionPluginSettings), typeof(TrialHeader), new PropertyMetadata(null));
        public MotionPluginSettings MotionPluginSettings
        {
            get { return (MotionPluginSettings)GetValue(MotionPluginSettingsProperty); }
            set { SetValue(MotionPluginSettingsProperty, value); }
        }
        private void SHLinkButton_Click_1(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.vendor.example/motion-addon/");
        }

        /// <summary>
        /// An event handler must be async void, so WPF gets control back at the await, and an
        /// exception from the licence manager call has no caller to catch it.
        /// </summary>
        private async void btnLoadLicense_Click(object sender, RoutedEventArgs e)
        {
            await GlobalLicenseManager.ShowLicenceManager(this);
        }

        private void btnbuyLicense_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.vendor.example/motion-addon-licence/");
        }
    }
}
