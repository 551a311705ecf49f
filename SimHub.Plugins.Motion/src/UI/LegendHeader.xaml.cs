/*
 * Backs a legend header bound to the plugin settings, with buttons to hide the legend, leave
 * dry-run mode, and open the COR Estimator receiver dialog. Every action goes through the bound
 * MotionPluginSettings, which must be set before any button is clicked.
 */
namespace SimHub.Plugins.Motion.UI
{
    using Simhub.Plugins.Motion.Settings;
    using SimHub.Plugins.Motion.MotionCompensation.OpenXR;
    using SimHub.Plugins.Styles;
    using SimHub.Plugins.UI;
    using System.Windows;

    public partial class LegendHeader : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty MotionPluginSettingsProperty =
            DependencyProperty.Register(nameof(MotionPluginSettings), typeof(MotionPluginSettings), typeof(LegendHeader), new PropertyMetadata(null));

        public LegendHeader()
        {
            InitializeComponent();
        }

        //-------------< Data Bounded Properties >--------------//
        public MotionPluginSettings MotionPluginSettings
        {
            get { return (MotionPluginSettings)GetValue(MotionPluginSettingsProperty); }
            set { SetValue(MotionPluginSettingsProperty, value); }
        }

        //-------------< Callbacks and event handlers >------------------//
        protected void HideLegend_Click(object sender, RoutedEventArgs e)
        {
            MotionPluginSettings.ShowLegend = false;
        }

        private async void DisableDryRun_Click(object sender, RoutedEventArgs e)
        {
            // The device is disabled and that call is awaited, and only then is dry-run mode
            // switched off.
            await MotionPluginSettings.CurrentDevice.Disable(this);
            MotionPluginSettings.CurrentDevice.EnableDryRunMode = false;
        }

        private async void ConnectToEstimator_Click(object sender, RoutedEventArgs e)
        {
            // The receiver dialog needs an enabled platform. When the platform is disabled, the
            // user only gets a message and no dialog opens.
            if (!MotionPluginSettings.CurrentDevice.IsEnabled)
            {
                await SHMessageBox.Show("Please enable the motion platfrom before using the COR Estimator receiver", "COR Estimator", System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                // The dialog is given the current device's OpenXR motion compensation object to
                // work with.
                var dialog = new OpenXRCorEstimatorReceiverDialog()
                {
                    OpenXR = MotionPluginSettings.CurrentDevice.OpenXRMC
                };

                await dialog.ShowDialogWindowAsync(this);
            }
        }
    }
}
